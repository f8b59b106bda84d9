/*
 * Builds the SIM card command objects the SIM code sends: PIN verification, file selection, record
 * and binary reads, the GSM algorithm run and the follow-up get-response. Every command uses the
 * class byte CLA and an instruction byte from the instruction enum, and each method only packs its
 * arguments into a new CardCommand without sending anything.
 */
using System;
using SCLib;
using lanbelio.supplicant.simSupplicant;

namespace lanbelio.supplicant.simSupplicant {
    public class ApduCommands {
    
        /// <summary>
        /// Instruction byte for each command; only some of them are used by the builders below.
        /// </summary>
        public enum instruction:byte {
            select        = 0xA4,
            status        = 0xF2,

            readBinary    = 0xB0,
            updateBinary  = 0xD6,

            readRecord    = 0xB2,
            updateRecord  = 0xDC,

            seek          = 0xA2,
            increase      = 0x32,

            verifyCHV     = 0x20,
            changeCHV     = 0x24,
            disableCHV    = 0x26,
            enableCHV     = 0x28,
            unblockCHV    = 0x2C,

            invalidate    = 0x04,
            rehabilitate  = 0x44,

            runGSMAlgorithm = 0x88,

            sleep         = 0xFA,
            getResponse   = 0xC0
        }

        private const byte CLA = 0xA0;

        /*
         * Verify CHV-APDU
         * 
         * For details see GSM 11.11, chapter 9.2.3.
         */
        public static CardCommand VerifyCHV(int chvNum, char[] pinCode) {
            //data
            byte[] pinData = new byte[8];
            // Each PIN character becomes its character code, and unused positions up to eight are
            // filled with 255 (0xFF). For example, "1234" gives 0x31 0x32 0x33 0x34 followed by
            // four 0xFF bytes. A PIN longer than eight characters runs past the array and throws.
            for (int i = 0; i < pinCode.Length; i++) {
                pinData[i] = Convert.ToByte(pinCode[i]);
            }
            for (int i = pinCode.Length; i <= 7; i++) {
                pinData[i] = 255;
            }
		
            CardCommand cmd = new CardCommand(CLA, (byte) instruction.verifyCHV, 0x00, (byte) chvNum, pinData, 0x08);
            return cmd;
        } 

        /*
         * Read record with a given record mode
         */
        public static CardCommand ReadRecord(int recNo, SIM.recordMode mode) {
            // The casts keep only the low byte, so a record number above 255 wraps around.
            CardCommand cmd = new CardCommand(CLA, (byte) instruction.readRecord, (byte) recNo, (byte) mode, 0x08);
            return cmd;
        }

        /*
         * Select an elementary file (EF) using the file id
         */
        public static CardCommand Select(SIM.ElementaryFile file) {
            // The 16-bit file id is split high byte first into two data bytes; an id of 0x1234
            // gives {0x12, 0x34}.
            byte[] data = {(byte) ((ushort) file >> 8), (byte) file};
            CardCommand cmd = new CardCommand(CLA, (byte) instruction.select, 0x00, 0x00, data, 0x02);
            return cmd;
        }

        /// <summary>
        /// Same encoding as the elementary-file overload, for dedicated files.
        /// </summary>
        public static CardCommand Select(SIM.DedicatedFile file) {
            byte[] data = {(byte) ((ushort) file >> 8), (byte) file};
            CardCommand cmd = new CardCommand(CLA, (byte) instruction.select, 0x00, 0x00, data, 0x02);
            return cmd;
        }

        /*
         * read binary-APDU
         * 
         * for details see GSM 11.11, ch. 9.2.5
         */    
        public static CardCommand ReadBinary(byte offsetHigh, byte offsetLow, int length) {
            CardCommand cmd = new CardCommand(CLA, (byte) instruction.readBinary, offsetHigh, offsetLow, length);
            return cmd;
        }

        /*
         * RUN-GSM-ALGORITHM APDU 
         */
        public static CardCommand RunGSMAlgorithm(byte[] rand) {
            // The random challenge goes in unchanged as the command data; GetResponse fetches the
            // result afterwards.
            CardCommand cmd = new CardCommand(CLA, (byte) instruction.runGSMAlgorithm, 0x00, 0x00, rand, 0x10);
            return cmd;
        }

        /*
         * GET-RESPONSE APDU - used after GSM-ALGORITHM
         */
        public static CardCommand GetResponse(byte length) {
            CardCommand cmd = new CardCommand(CLA, (byte) instruction.getResponse, 0x00, 0x00, length);
            return cmd;
        }
    }
}
