/*
 * Named file identifiers for dedicated and elementary files on a SIM, and record read modes, kept
 * as enums in an otherwise empty class so callers can refer to card files by name.
 */
using System;

namespace lanbelio.supplicant.simSupplicant
{
    public class SIM
    {
        #region DedicatedFile

        /// <summary>
        /// Backed by Int16 so each identifier fits the two bytes used to address a file.
        /// </summary>
        public enum DedicatedFile : Int16
        {
            TELECOM = 0x7F10,
            GSM = 0x7F20
        }
        #endregion

        #region ElementaryFile

        public enum ElementaryFile : Int16
        {
            ICCID = 0x2FE2,
            ADN = 0x6F3A,
            FDN = 0x6F3B,
            SMS = 0x6F3C,
            CCP = 0x6F3D,
            MSISDN = 0x6F40,
            SMSP = 0x6F42,
            SMSS = 0x6F43,
            LND = 0x6F44,
            EXT1 = 0x6F4A,
            EXT2 = 0x6F4B,

            LP = 0x6F05,
            IMSI = 0x6F07,
            Kc = 0x6F20,
            PLMNsel = 0x6F30,
            HPLMN = 0x6F31,
            ACMmax = 0x6F37,
            SST = 0x6F38,
            ACM = 0x6F39,
            GID1 = 0x6F3E,
            GID2 = 0x6F3F,
            PUCT = 0x6F41,
            CBMI = 0x6F45,
            SPN = 0x6F46,
            BCCH = 0x6F74,
            ACC = 0x6F78,
            FPLMN = 0x6F7B,
            LOCI = 0x6F7E,
            AD = 0x6FAD,
            PHASE = 0x6FAE,
        }
        #endregion

        /// <summary>
        /// No code in this document uses this enum.
        /// </summary>
        public enum recordMode : int
        {
            next = 0x02,
            previous = 0x03,
            absolute = 04
        }

        public SIM()
        {
        }
    }
}
