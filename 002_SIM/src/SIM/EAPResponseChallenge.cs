using System.Net.NetworkInformation;
using System.Security.Cryptography;

namespace eap
{
    using log4net;

    /// <summary>
    /// EAPResponse with subtype Challenge
    /// 
    /// used to reply to EAPRequest with SUBTYPE_CHALLENGE
    /// </summary>
    public class EAPResponseChallenge : EAPSIMMessage
    {
        private static readonly ILog log = LogManager.GetLogger(typeof (EAPResponseChallenge));

        public EAPResponseChallenge() : base(Code.Response, EAPType.SIM, Subtype.Challenge)
        {
        }

        /// <summary>
        /// add optional attribute AT_RESULT_IND to this message
        /// </summary>
        public void SetResultInd()
        {
            EAPSIMAttribute attr = new EAPSIMAttribute(EAPSIMAttribute.AttributeType.AT_RESULT_IND, new byte[0], false);
            AddAttribute(attr);
        }

        /// <summary>
        /// return true if message has AT_RESULT_IND attribute
        /// </summary>
        /// <returns></returns>
        public bool GetResultInd()
        {
            return GetAttribute(EAPSIMAttribute.AttributeType.AT_RESULT_IND) !=
                   null;
        }

        /// <summary>
        /// add mandatory AT_MAC to this message
        /// </summary>
        /// <param name="mac"></param>
        public void SetMAC(byte[] mac)
        {
            EAPSIMAttribute attr = new EAPSIMAttribute(EAPSIMAttribute.AttributeType.AT_MAC, mac, false);
            AddAttribute(attr);
        }


        /// <summary>
        /// get MAC attribute of this message
        /// </summary>
        /// <returns></returns>
        public byte[] GetMAC()
        {
            EAPSIMAttribute attr = GetAttribute(EAPSIMAttribute.AttributeType.AT_MAC);
            return attr.GetValue(false);
        }

        /// <summary>
        /// caluate MAC of this message and its appended nonce, then check against
        /// its value of found in the AT_MAC attribute
        /// </summary>
        /// <param name="nonce"></param>
        /// <param name="masterKey"></param>
        /// <returns></returns>
        public bool VerifyMAC(byte[] nonce, byte[] masterKey)
        {
            byte[] mac = GetMAC();

            UpdateMAC(new byte[20]);
            byte[] msg = GetBytes();

            // concatenate the NONCE_MT and message
            byte[] data = new byte[(msg.Length + nonce.Length)];
            System.Array.Copy(msg, 0, data, 0, msg.Length);
            System.Array.Copy(nonce, 0, data, msg.Length, nonce.Length);

            // hash
            HMACSHA1 hmac = new HMACSHA1(masterKey);
            byte[] hash = hmac.ComputeHash(data);

            if (mac.Length != hash.Length)
                return false;

            for (int i = 0; i < mac.Length; i++)
            {
                if (mac[i] != hash[i])
                    return false;
            }

            return true;            
        }

        /// <summary>
        /// calculate MAC of this message and its appended nonce, then update
        /// AT_MAC with this value.
        /// </summary>
        /// <param name="nonce"></param>
        /// <param name="masterKey"></param>
        /// <returns></returns>
        public void GenerateMAC(byte[] nonce, byte[] masterKey)
        {
            byte[] mac = new byte[20];
            SetMAC(mac);
            byte[] msg = GetBytes();

            // concatenate the NONCE_MT and message
            byte[] data = new byte[(msg.Length + nonce.Length)];
            System.Array.Copy(msg, 0, data, 0, msg.Length);
            System.Array.Copy(nonce, 0, data, msg.Length, nonce.Length);

            // hash
            HMACSHA1 hmac = new HMACSHA1(masterKey);
            mac = hmac.ComputeHash(data);

            UpdateMAC(mac);            
        }

        public void UpdateMAC(byte[] mac)
        {
            EAPSIMAttribute attr = new EAPSIMAttribute(EAPSIMAttribute.AttributeType.AT_MAC, mac, false);
            UpdateAttribute(attr);
        }
    }
}
