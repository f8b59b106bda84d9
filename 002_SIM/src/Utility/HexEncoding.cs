namespace Utility
{
    public class HexEncoding
    {
        /// <summary>
        /// IMSI as text: each byte holds one digit
        /// </summary>
        public static string IMSIConvert(byte[] imsi)
        {
            string digits = "";
            foreach (byte digit in imsi)
                digits += digit.ToString();
            return digits;
        }
    }
}
