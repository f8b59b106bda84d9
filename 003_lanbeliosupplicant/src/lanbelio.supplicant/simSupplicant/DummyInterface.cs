using System;
using SCLib;
using static lanbelio.supplicant.simSupplicant.SIM;
using gsm.datasource;
using Utility;


namespace lanbelio.supplicant.simSupplicant
{
    public class DummyInterface : SimInterface
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(DummyInterface));

        byte[] imsi = new byte[15];

        public DummyInterface()
        {   
            Random random = new Random();
            for (int i = 0; i < imsi.Length; i++)
                imsi[i] = (byte)random.Next(0,10);

            log.Debug("IMSI: " + HexEncoding.IMSIConvert(imsi));
        }


        public override void SetInterfaceName(string deviceAddress)
        {

        }

        public override bool Connect()
        {
            return true;
        }

        public override bool IsReady()
        {
            return true;
        }
            
		public override bool RunGSMAlgorithm(byte[] rand)
		{
            response = TransmitAPDU(ApduCommands.RunGSMAlgorithm(rand));
            
            if (response.error) 
                return false;
            return true;
		}

        public override ApduResponse TransmitAPDU(CardCommand apdu)
        {
            byte[] sres = null, Kc = null;

            ApduResponse response = null;

            switch ((ApduCommands.instruction)apdu.INS)
            {
                case ApduCommands.instruction.readBinary:
                    byte[] imsiOut = new byte[11];
                    imsiOut[0] = 0x08;
                    imsiOut[1] = (byte) (imsi[0] << 4 | 1);

                    int count = 1;
                    for (int i = 2; i < imsiOut.Length - 2; i++)
                    {
                        imsiOut[i] = (byte)(imsi[count++] | imsi[count++] << 4);   
                    }

                    imsiOut[imsiOut.Length - 2] = 0x90;
                    imsiOut[imsiOut.Length - 1] = 0x00;

                    response = new ApduResponse(imsiOut);
                    break;
                case ApduCommands.instruction.runGSMAlgorithm:
                    TripletSource ts = new TripletSource();
                    byte[] rand = apdu.GetData();

                    bool status = ts.GetSRES(imsi, rand, ref sres, ref Kc);
                    byte[] outbytes = new byte[16];

                    if (status)
                    {
                        Array.Copy(sres, 0, outbytes, 0, 4);
                        Array.Copy(Kc, 0, outbytes, sres.Length, 8);
                    }
                    // Cannot find matching triplet, generate bum ones
                    else
                    {
                        Random random = new Random();
                        random.NextBytes(outbytes);
                        Array.Resize<byte>(ref outbytes, outbytes.Length + 2);
                    }

                    outbytes[outbytes.Length - 2] = 0x90;
                    outbytes[outbytes.Length - 1] = 0x00;

                    response = new ApduResponse(outbytes);
                    break;
                default:

                    response = new ApduResponse(new byte[] { 0x90, 0x00 });
                    break;
            }

            
            

            return response;
            
        }
		
		public override bool Disconnect()
		{
            return true;
        }
    }
}
