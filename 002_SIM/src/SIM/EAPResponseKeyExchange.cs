/*
 * Response half of the SIM key exchange: carries only the responder's public key as one attribute,
 * written and read with the same true flag.
 */
using System.Net.NetworkInformation;

namespace eap
{
    public class EAPResponseKeyExchange : EAPSIMMessage
    {
        public EAPResponseKeyExchange()
            : base(Code.Response, EAPType.SIM, Subtype.KeyExchange)
        {
        }

        public void SetKey(byte[] dhKe)
        {
            AddAttribute(new EAPSIMAttribute(EAPSIMAttribute.AttributeType.AT_PUBLICKEY, dhKe, true));
        }

        public byte[] GetKey()
        {
            EAPSIMAttribute attr = GetAttribute(EAPSIMAttribute.AttributeType.AT_PUBLICKEY);
            return attr.GetValue(true);
        }
    }
}
