/*
 * SIM notification response carrying a client error code, stored through the two-argument
 * attribute constructor and read back as raw bytes with GetData instead of GetValue.
 */
using System.Net.NetworkInformation;

namespace eap
{
    public class EAPResponseNotification : EAPSIMMessage
    {
        public EAPResponseNotification() : base(Code.Response, EAPType.SIM, Subtype.Notification)
        {
        }

        public void SetErrorCode(byte[] ec)
        {
            EAPSIMAttribute attr = new EAPSIMAttribute(EAPSIMAttribute.AttributeType.AT_CLIENT_ERROR_CODE, ec);
            AddAttribute(attr);
        }

        public byte[] GetErrorCode()
        {
            EAPSIMAttribute attr = GetAttribute(EAPSIMAttribute.AttributeType.AT_CLIENT_ERROR_CODE);
            return attr.GetData();
        }
    }
}
