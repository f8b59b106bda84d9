/*
 * Splits a raw SIM card response into its two trailing status bytes and the data before them, and
 * turns the status pair into readable text. The error flag is fixed at construction from SW1
 * alone, and ToString looks up a description from SW1 and, for some values, SW2.
 */
using System;

namespace lanbelio.supplicant.simSupplicant
{
    public class ApduResponse
    {
        public byte SW1;		//status Code1
        public byte SW2;		//status Code2
        public byte[] DATA;
        /// <summary>
        /// The full response as received, status bytes included; DATA is a separate copy without
        /// them.
        /// </summary>
        public byte[] responseData;
        /// <summary>
        /// Starts true and is cleared only when SW1 shows success.
        /// </summary>
        public bool error = true;
	
        /// <summary>
        /// Expects at least the two status bytes; a shorter array throws. For example, {0x01, 0x02,
        /// 0x90, 0x00} gives DATA {0x01, 0x02}, SW1 0x90, SW2 0x00 and no error.
        /// </summary>
        public ApduResponse(byte[] resData) {
            responseData = resData;
            SW1 = responseData[responseData.Length-2];
            SW2 = responseData[responseData.Length-1];
            DATA = new byte[responseData.Length-2];
            Array.Copy(responseData, DATA, responseData.Length-2);
            // 0x90 is a normal ending and 0x9F means response data is waiting, so both count as
            // success; every other SW1 leaves error true. The non-short-circuit | gives the same
            // result as || here.
            if (SW1 == 0x90 | SW1 == 0x9f)
            {
                error = false;
            }
         }
         
        public String ToString() {
            // The text is always the bracketed status pair followed by " - " and, where known, a
            // description; SCUtil.FromByte turns each byte into text.
            String result = "(" + SCLib.SCUtil.FromByte(SW1) + ":" + SCLib.SCUtil.FromByte(SW2) + ") - ";
            switch (SW1) {
                case 0x90 : {
                    result += "normal ending of the command";
                    break;
                }
                // Any SW2 other than 0x40 is read as the retry count.
                case 0x92 : {
                    switch (SW2) {
                        case 0x40: {
                            result += "memory problem";
                            break;
                        }
                        default: {
                            result += "update successful but after using an internal retry routine " + SCLib.SCUtil.FromByte(SW2) + " times";
                            break;
                        }
                    }
                    break;
                }
                case 0x94 : {
                    switch (SW2) {
                        case 0x00: {
                            result += "no EF selected";
                            break;
                        }
                        // Some recognised codes, and any unlisted SW1 or SW2, add no description
                        // and leave only the prefix.
                        case 0x01: {
                            break;
                        }
                        case 0x02: {
                            result += "out of range (invalid address)";
                            break;
                        }
                        case 0x03: {
                            break;
                        }
                        case 0x04: {
                            result += "file ID not found";
                            break;
                        }
                        case 0x08: {
                            result += "file is inconsistent with the command";
                            break;
                        }
                    }
                    break;
                }
                case 0x98 : {
                    switch (SW2) {
                        case 0x02: {
                            result += "no CHV initialised";
                            break;
                        }
                        case 0x04: {
                            result += "access condition not fulfilled";
                            break;
                        }
                        case 0x08: {
                            result += "in contradiction with CHV status";
                            break;
                        }
                        case 0x10: {
                            result += "in contradiction with invalidation status";
                            break;
                        }
                        case 0x40: {
                            result += "unsuccessful CHV verification, no attempt left";
                            break;
                        }
                        case 0x50: {
                            result += "increase cannot be performed, Max value reached";
                            break;
                        }
                    }
                    break;
                }
                case 0x91 : {
                    break;
                }
                // SW2 holds the length of the response data that is waiting.
                case 0x9f: {
                    result += "length '" + SCLib.SCUtil.FromByte(SW2) + "' of the reponse data";
                    break;
                }
                case 0x93 : {
                    break;
                }
                case 0x97 : {
                    break;
                }
            }
            return result;
        }
    }
}
