/*
 * Builds and reads a SIM key-exchange request carrying Diffie-Hellman values as attributes: the
 * sender stores G, P and its public key, and the receiver reads them back through matching getters
 * using the same flag.
 */
using System.Net.NetworkInformation;
using Org.Mentalis.Security.Cryptography;

namespace eap
{
    public class EAPRequestKeyExchange : EAPSIMMessage
    {
        public EAPRequestKeyExchange() : base(Code.Request, EAPType.SIM, Subtype.KeyExchange)
        {
        }

        /// <summary>
        /// Adds G, then P, then the public key, each stored with the flag true, which the getters
        /// pass again to GetValue when reading.
        /// </summary>
        public void SetKeyattributes(byte[] dhKe, DHParameters dhp)
        {
            AddAttribute(new EAPSIMAttribute(EAPSIMAttribute.AttributeType.AT_KEYPARAMG, dhp.G, true));
            AddAttribute(new EAPSIMAttribute(EAPSIMAttribute.AttributeType.AT_KEYPARAMP, dhp.P, true));
            AddAttribute(new EAPSIMAttribute(EAPSIMAttribute.AttributeType.AT_PUBLICKEY, dhKe, true));
        }

        /// <summary>
        /// Only G and P are filled in here; the peer's public key is read separately through
        /// GetKey.
        /// </summary>
        public DHParameters GetKeyParameters()
        {
            DHParameters dhp = new DHParameters();
            EAPSIMAttribute attr = GetAttribute(EAPSIMAttribute.AttributeType.AT_KEYPARAMG);
            dhp.G = attr.GetValue(true);
            attr = GetAttribute(EAPSIMAttribute.AttributeType.AT_KEYPARAMP);
            dhp.P = attr.GetValue(true);
            return dhp;
        }

        public byte[] GetKey()
        {
            EAPSIMAttribute attr = GetAttribute(EAPSIMAttribute.AttributeType.AT_PUBLICKEY);
            return attr.GetValue(true);
        }
    }
}
