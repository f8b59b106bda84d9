/*
 * Talks to a SIM through a PC/SC smart card reader via the SCLib wrapper, as one implementation of
 * SimInterface. A resource manager context is opened at construction. SetInterfaceName creates a
 * reader bound to that context, Connect opens the card exclusively over T=0 and starts a
 * transaction, and TransmitAPDU sends command bytes and wraps the reply. The reply is also stored
 * in response, which RunGSMAlgorithm reads between its two commands. Disconnect ends the
 * transaction and powers the card down.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SCLib;
using lanbelio.supplicant.applicationSupplicant.core;

namespace lanbelio.supplicant.simSupplicant.smartCard
{
    public class SmartCardInterface : SimInterface
    {
        #region DllImports
        [DllImport("WinScard.dll")]
        public static extern int SCardEstablishContext(
            uint                    dwScope,
            int                     nNotUsed1,
            int                     nNotUsed2,
            ref int                 phContext);

        [DllImport("WinScard.dll")]
        public static extern int SCardReleaseContext(
            int                     phContext);

        [DllImport("WinScard.dll")]
        public static extern int SCardConnect(
            int                     hContext,
            string                  cReaderName,
            uint                    dwShareMode,
            uint                    dwPrefProtocol,
            ref int                 phCard,
            ref int                 ActiveProtocol);

        [DllImport("WinScard.dll")]
        public static extern int SCardDisconnect(
            int                     hCard,
            int                     Disposition);

        [DllImport("WinScard.dll")]
        public static extern int SCardListReaderGroups(
            int                     hContext,
            ref string              cGroups,
            ref int                 nStringSize);

        [DllImport("WinScard.dll")]
        public static extern int SCardListReaders(
            int                     hContext,
            string                  cGroups,
            ref string              cReaderLists,
            ref int                 nReaderCount);

        [DllImport("WinScard.dll")]
        public static extern int SCardFreeMemory(
            int                     hContext,
            string                  cResourceToFree);

        [DllImport("WinScard.dll")]
        public static extern int SCardGetAttrib(
            int                     hContext,
            uint                    dwAttrId,
            ref byte[]              bytRecvAttr,
            ref int                 nRecLen);
        #endregion

        /// <summary>
        /// One system-scope context is shared by every reader created through SetInterfaceName.
        /// </summary>
        private SCResMgr resMgr;
        SCReader reader;

        private string readerName;

        public SmartCardInterface()
        {
            resMgr = new SCResMgr();
            resMgr.EstablishContext(SCardContextScope.SystemScope);
        }

        public SmartCardInterface(string readerName)
            : this()
        {
            SetInterfaceName(readerName);
        }

        public static string SelectInterface()
        {
            string readerName = SCReader.SelectReader();
            return readerName;
        }

        public string GetInterfaceName()
        {
            return readerName;
        }

        /// <summary>
        /// Must run before Connect, since reader is created only here. Each call replaces the
        /// reader with a new one on the same context.
        /// </summary>
        public override void SetInterfaceName(string name)
        {
            this.readerName = name;
            reader = new SCReader(resMgr);
        }

        public override bool Connect()
        {
            // Exclusive access keeps other applications off the card. The transaction begun on
            // success lasts until Disconnect ends it.
            bool success = reader.Connect(this.readerName, SCardAccessMode.Exclusive, SCardProtocolIdentifiers.T0);
            if (success)
                reader.BeginTransaction();
            return success;
        }

        /// <summary>
        /// Under T=0 the card returns no data with the first command. SW2 of its reply gives how
        /// many response bytes are waiting, and that count is passed to the GET RESPONSE command.
        /// The result is left in response for the caller to read.
        /// </summary>
        public override bool RunGSMAlgorithm(byte[] rand)
        {
            response = TransmitAPDU(ApduCommands.RunGSMAlgorithm(rand));
            if (response.error)
                return false;
            response = TransmitAPDU(ApduCommands.GetResponse(response.SW2));
            return !response.error;
        }

        /// <summary>
        /// Always returns true, whatever the reader calls do.
        /// </summary>
        public override bool Disconnect()
        {
            reader.EndTransaction(SCardDisposition.UnpowerCard);
            reader.Disconnect(SCardDisposition.UnpowerCard);
            return true;
        }

        public override ApduResponse TransmitAPDU(CardCommand apdu)
        {
            byte[] reply;

            reader.Transmit(apdu.GenerateBytes(), out reply);

            response = new ApduResponse(reply);
            return response;
        }

        /// <summary>
        /// Opens a separate throwaway context and returns true only when at least one reader is
        /// listed. Zero readers and any exception both give false.
        /// </summary>
        public static bool IsAvailable()
        {
            try
            {
                SCResMgr resMgr = new SCResMgr();
                resMgr.EstablishContext(SCardContextScope.SystemScope);
                resMgr.IsValidContext();
                List<String> readers = new List<string>();
                int rdrCount = resMgr.ListReaders(readers);
                if (rdrCount == 0)
                    return false;
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks that some reader exists, not that the selected reader or card is connected.
        /// </summary>
        public override bool IsReady()
        {
            return IsAvailable();
        }
    }
}
