/*
 * Contract for IMSI-keyed SIM authentication work: implementations hold registered keys and hand
 * back challenge values, responses and derived master keys.
 */
namespace eap
{
    /// <summary>
    /// secret-holding intermediary
    /// </summary>
    public interface ISimFunctions
    {
        void RegisterKey(byte[] imsi, byte[] key);
        bool ValidateIMSI(byte[] imsi);
        byte[] GetRANDs(byte[] imsi, int i, out byte[] sres, out byte[] Kc);
        bool CalculateSRES(byte[] rands, out byte[] sres, out byte[] Kc);
        byte[] GetMasterKey(byte[] imsi, byte[] kc, byte[] nonce, short[] verList, short selectedVersion);
    }
}
