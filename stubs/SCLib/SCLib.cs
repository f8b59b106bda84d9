// Stand-in for SCLib, a smart-card library that no registry serves.
// CardCommand and SCUtil do their real work; SCResMgr and SCReader stand in for a PC/SC
// smart-card reader, a device this machine lacks: they find no reader.
using System;
using System.Collections.Generic;

namespace SCLib
{
    public enum SCardContextScope { SystemScope }

    public enum SCardAccessMode { Exclusive }

    public enum SCardProtocolIdentifiers { T0 }

    public enum SCardDisposition { UnpowerCard }

    /// <summary>
    /// A command APDU: CLA INS P1 P2 P3, then the data
    /// </summary>
    public class CardCommand
    {
        private byte cla;
        private byte p1;
        private byte p2;
        private int p3;
        private byte[] data;

        public byte INS;

        public CardCommand(byte cla, byte ins, byte p1, byte p2, byte[] data, int p3)
        {
            this.cla = cla;
            this.INS = ins;
            this.p1 = p1;
            this.p2 = p2;
            this.data = data;
            this.p3 = p3;
        }

        public CardCommand(byte cla, byte ins, byte p1, byte p2, int p3)
            : this(cla, ins, p1, p2, new byte[0], p3)
        {
        }

        public byte[] GetData()
        {
            return data;
        }

        public byte[] GenerateBytes()
        {
            byte[] bytes = new byte[5 + data.Length];
            bytes[0] = cla;
            bytes[1] = INS;
            bytes[2] = p1;
            bytes[3] = p2;
            bytes[4] = (byte)p3;
            Array.Copy(data, 0, bytes, 5, data.Length);
            return bytes;
        }
    }

    public class SCUtil
    {
        public static string FromByte(byte b)
        {
            return b.ToString("X2");
        }
    }

    public class SCResMgr
    {
        public void EstablishContext(SCardContextScope scope)
        {
        }

        public bool IsValidContext()
        {
            return true;
        }

        public int ListReaders(List<string> readers)
        {
            return 0;
        }
    }

    public class SCReader
    {
        public SCReader(SCResMgr resMgr)
        {
        }

        public static string SelectReader()
        {
            throw new InvalidOperationException("No smart-card reader is present");
        }

        public bool Connect(string readerName, SCardAccessMode mode, SCardProtocolIdentifiers protocol)
        {
            return false;
        }

        public void BeginTransaction()
        {
        }

        public void EndTransaction(SCardDisposition disposition)
        {
        }

        public void Disconnect(SCardDisposition disposition)
        {
        }

        public void Transmit(byte[] command, out byte[] reply)
        {
            throw new InvalidOperationException("No smart-card reader is connected");
        }
    }
}
