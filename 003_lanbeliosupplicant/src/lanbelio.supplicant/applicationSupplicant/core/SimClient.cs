using System;
using lanbelio.supplicant;
using lanbelio.supplicant.simSupplicant;
using lanbelio.supplicant.simSupplicant.smartCard;
using lanbelio.supplicant.simSupplicant.bluetooth;
using static lanbelio.supplicant.simSupplicant.SIM;
using System.Security.Cryptography;

using System.Windows.Forms;
using gsm.datasource;

using eap;

namespace lanbelio.supplicant.applicationSupplicant.core
{
    public class SimClient : ISimFunctions
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(SimClient));

        private char[] pinCode;
        public bool connected;
        public bool chvVerified = false;
        private SimInterface selectedInterface;
        public String scInterfaceName;
        public String btInterfaceAddress;
        public byte currentInterfaceNumber = 9;
        private Supplicant mySupplicant;


        // Create a Blank SimClient component
        public SimClient(Supplicant mySupplicant)
        {
            this.mySupplicant = mySupplicant;

            pinCode = new char[4];
        }

        // Construct with a given SimInterface
        public SimClient(SimInterface sInterface, Supplicant mySupplicant)
            : this(mySupplicant)
        {
            this.selectedInterface = sInterface;
        }


        /**
         * Sim Functions as required for usage with the EAPSimAuthenticator
         */

        /// <summary>
        /// Key Registration from the EAP Sim Authenticator
        /// </summary>
        /// <param name="imsi">IMSI in bytes</param>
        /// <param name="key">SIM Key in bytes</param>
        public void RegisterKey(byte[] imsi, byte[] key)
        {
            String IMSI = Utility.HexEncoding.IMSIConvert(imsi);
            mySupplicant.AuthenticateUser(IMSI, key);
        }



        //Simclient commands

        /// <summary>
        /// Connects to the 802.1x card reader
        /// </summary>
        /// <returns>True if reader is found, otherwise false</returns>
        public bool Connect()
        {
            if (connected) return true;

            connected = selectedInterface.Connect();

            return connected;
        }

        /// <summary>
        /// Disconnects the card reader
        /// </summary>
        public void Disconnect()
        {
            if (!connected) return;

            selectedInterface.Disconnect();
            connected = chvVerified = false;
        }

        /// <summary>
        /// Verifies the SIM card using the stored pin
        /// </summary>
        /// <returns>true if verified, otherwise false</returns>
        public bool VerifyCHV()
        {
            return VerifyCHV(pinCode);
        }

        /// <summary>
        /// Verifies the SIM Card using the supplied pin
        /// </summary>
        /// <param name="pin">pin to authenticate with</param>
        /// <returns>true if verified, otherwise false</returns>
        public bool VerifyCHV(char[] chv)
        {

            if (!connected) Connect();
            if (!connected) return false;

            if (chvVerified) return true;

            chvVerified = selectedInterface.VerifyCHV(chv);

            log.Debug("Verify CHV - " + selectedInterface.GetResponse().ToString());

            return !selectedInterface.GetResponse().error;
        }

        /// <summary>
        /// Change the PIN that is used for authentication of the SIM card
        /// </summary>
        /// <param name="pin">4 char new pin number</param>
        public bool ChangePinCode(String pin)
        {
            int res;
                       
            if (pin.Length > 8)
                throw new ArgumentException("Pincode too long, expected <8 bytes, got " + pin.Length);

            if (Int32.TryParse(pin, out res) == false)
                return false;

            this.pinCode = pin.ToCharArray();
            return true;
        }

        /// <summary>
        /// gets the current stored pin code
        /// </summary>
        /// <returns>the PIN code</returns>
        public String GetPinCode()
        {
            char[] pin = new char[Math.Max(4, pinCode.Length)];
            for (int i = 0; i < pinCode.Length; i++)
            {
                pin[i] = pinCode[i];
            }

            return new String(pin);
        }

        /// <summary>
        /// Gets the current stored IMSI from the card
        /// </summary>
        /// <param name="imsi">A populated byte array returned to the caller</param>
        /// <returns>True on success, otherwise false</returns>
        public bool GetIMSI(out byte[] imsi)
        {
            imsi = new byte[15];

            selectedInterface.SelectFile(DedicatedFile.GSM);
            selectedInterface.SelectFile(ElementaryFile.IMSI);

            if (selectedInterface.ReadBinary(9))
            {

                log.Debug("Read IMSI - " + selectedInterface.GetResponse().ToString());

                byte[] binaryData = selectedInterface.GetResponse().DATA;

                byte length = (byte)(binaryData[0] + 1);
                byte valid = (byte)(binaryData[1] & 0x08);
                imsi[0] = (byte)((binaryData[1] & 0xF0) >> 4);

                int imsiIndex = 1;
                for (int i = 2; i < length; i++)
                { 
                    imsi[imsiIndex++] = (byte)(binaryData[i] & 0x0F);
                    imsi[imsiIndex++] = (byte)((binaryData[i] & 0xF0) >> 4);

                }

                return true;
            }

            log.Error("Unable to read imsi, cannot read EF " + selectedInterface.GetResponse().ToString());

            return false;
        }

        /// <summary>
        /// Calculates the sres and Kc for sim authentication
        /// </summary>
        /// <param name="randbytes">The RANDs to run, 16 bytes each</param>
        /// <param name="sres">The SRES to calculate</param>
        /// <param name="Kc">The Kc to calculate</param>
        /// <returns>True on success, otherwise false</returns>
        public bool CalculateSRES(byte[] randbytes, out byte[] sres, out byte[] Kc)
        {
            if (!chvVerified)
            {
                Kc = sres = new byte[0];
                return false;
            }

            
            selectedInterface.SelectFile(DedicatedFile.GSM);

            int num = randbytes.Length / 16;
            
            sres = new byte[4 * num];
            Kc = new byte[8 * num];

            byte[] rand_part = new byte[16];
            for (int i = 0; i < num; ++i)
            {
                Array.Copy(randbytes, i * 16, rand_part, 0, 16);

                selectedInterface.RunGSMAlgorithm(rand_part);
                if (selectedInterface.GetResponse().error)
                    return false;

                Array.Copy(selectedInterface.GetResponse().DATA, 0, sres, 4 * i, 4);
                Array.Copy(selectedInterface.GetResponse().DATA, 4, Kc, 8 * i, 8);
            }

            return true;
        }

        public bool ValidateIMSI(byte[] imsi)
        {
            return false;
        }

        public byte[] GetRANDs(byte[] imsi, int i, out byte[] sres, out byte[] Kc)
        {
            Kc = sres = new byte[0];
            return new byte[0];
        }

        public byte[] GetMasterKey(byte[] imsi, byte[] kc, byte[] nonce, short[] verList, short selectedVersion)
        {
            byte[] hashInput = new byte[imsi.Length + kc.Length + nonce.Length + verList.Length * 2 + 2];

            // Append imsi, kc, nonce2
            Array.Copy(imsi, 0, hashInput, 0, imsi.Length);
            Array.Copy(kc, 0, hashInput, imsi.Length, kc.Length);
            Array.Copy(nonce, 0, hashInput, imsi.Length + kc.Length, nonce.Length);

            // Version mode
            byte[] versionBytes = new byte[verList.Length * 2];
            for (int i = 0; i < verList.Length; i++)
            {
                versionBytes[2 * i] = (byte)((verList[i] & 0xFF00) >> 8);
                versionBytes[2 * i + 1] = (byte)(verList[i] & 0xFF);
            }

            // Selected version of EAPSim
            byte[] selectedVersionBytes = new byte[2];
            selectedVersionBytes[0] = (byte)((selectedVersion & 0xFF00) >> 8);
            selectedVersionBytes[1] = (byte)(selectedVersion & 0xFF);
            Array.Copy(versionBytes, 0, hashInput, imsi.Length + kc.Length + nonce.Length, versionBytes.Length);
            Array.Copy(selectedVersionBytes, 0, hashInput, imsi.Length + kc.Length + nonce.Length + versionBytes.Length, 2);

            
            

            // SHA1 that
            SHA1 sha = new SHA1CryptoServiceProvider();
            byte[] masterkey = sha.ComputeHash(hashInput);

            return masterkey;
        }

        
        public void ChangeInterface(byte interfaceNumber)
        {
            if (interfaceNumber.Equals(currentInterfaceNumber)) return;

            this.Disconnect();

            switch (interfaceNumber)
            {
                case 0: // Smart card reader interface
                    selectedInterface = new SmartCardInterface(scInterfaceName);
                    log.Debug("SIM Interface changed to Smart Card Reader - " + scInterfaceName);
                    break;
                case 1: // Bluetooth interface
                    selectedInterface = new BluetoothInterface(btInterfaceAddress);
                    log.Debug("SIM Interface changed to Bluetooth - " + btInterfaceAddress);
                    break;
                case 2: // Dummy SIM Interface
                    selectedInterface = new DummyInterface();
                    log.Debug("SIM Interface changed to DummyInterface");
                    break;
            }

            this.connected = this.chvVerified = false;
            this.currentInterfaceNumber = interfaceNumber;
        }

        public bool IsValidInterface()
        {
            if ((selectedInterface != null) && (selectedInterface.IsReady()))
                return true;
            else
                return false;
        }
          

        public bool GenerateTriplet(int number)
        {
            byte[] imsi;
            if (!chvVerified) 
                return false;

            if (!GetIMSI(out imsi)) 
            {
                log.Debug("Problem retrieving imsi, error");
                return false;
            }


            Random rand = new Random();

            byte[] randbytes = new byte[16];
            TripletSource tSource = new TripletSource();

            for (int i=0; i<number; i++)
            {
                rand.NextBytes(randbytes);
                log.Debug("Generating random triplet for IMSI " + Utility.HexEncoding.IMSIConvert(imsi));

                byte[] sres, Kc;
                if (!CalculateSRES(randbytes, out sres, out Kc)) 
                {
                    log.Debug("Problem calculating sres, error");
                    return false;
                }

                tSource.AddTriplet(imsi, randbytes, sres, Kc);
            }
            
            tSource.Write();
            MessageBox.Show("Triplets written to file:\r\n" + Application.StartupPath + "\\database\\Triplets.xml", "Triplets Generated");

            return true;
        }
        

    }



}
