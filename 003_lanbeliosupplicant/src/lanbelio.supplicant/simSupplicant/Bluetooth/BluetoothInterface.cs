using System;
using System.Text;
using System.Net.Sockets;
using System.Windows.Forms;
using SCLib;
using static lanbelio.supplicant.simSupplicant.SIM;
using InTheHand.Net;
using InTheHand.Net.Sockets;
using InTheHand.Net.Bluetooth;
using InTheHand.Windows.Forms;

namespace lanbelio.supplicant.simSupplicant.bluetooth
{
    public class BluetoothInterface : SimInterface
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(BluetoothInterface));

        private BluetoothDeviceInfo btDevice;
        private BluetoothClient client;
        private BluetoothEndPoint bep;
        
		private NetworkStream stream;

		public BluetoothInterface()
		{
		}

        public BluetoothInterface(String deviceAddress)
        {
            BluetoothAddress address = BluetoothAddress.Parse(deviceAddress);
            btDevice = new BluetoothDeviceInfo(address);
        }

		public static string SelectInterface()
		{
            SelectBluetoothDeviceDialog form = new SelectBluetoothDeviceDialog();
            DialogResult result = form.ShowDialog();
            if (result != DialogResult.OK)
                return null;

			return form.SelectedDevice.DeviceAddress.ToString();
		}

		public override void SetInterfaceName(string deviceAddress)
		{
			BluetoothAddress address = BluetoothAddress.Parse(deviceAddress);
			btDevice = new BluetoothDeviceInfo(address);
		}

        public override bool Connect()
        {
            
            
            bep = new BluetoothEndPoint(btDevice.DeviceAddress, BluetoothService.SimAccess);
            client = new BluetoothClient();

            try
            {
                client.Connect(bep);
                stream = client.GetStream();
            }
            catch (Exception e)
            {
                log.Error("Bluetooth connection timed out, check that bluetooth is turned on");
                client.Close();
                return false;
            }
           
            if (!this.Connect_Request())
            {
                log.Info("Error connecting to SAP server");
                client.Close();
                return false;
            }
            
            return true;
        }

        public String GetInterfaceName()
        {
            return btDevice.DeviceAddress.ToString();
        }
        
        private bool Connect_Request()
        {
            byte[] messageConnect = {0x00, 0x01, 0x00, 0x00,
                                     0x00, 0x00, 0x00, 0x02,
                                     0x10, 0x00, 0x00, 0x00};
                        
            stream.Write(messageConnect, 0, messageConnect.Length);
            
            byte[] messageResp = new byte[128];
            int respLength = stream.Read(messageResp, 0, messageResp.Length);
            Array.Resize<byte>(ref messageResp, respLength);

            bool authenticated = false;
            if (messageResp[0] == 0x01)
                if (respLength > 8 && messageResp[8] == 0x00)
                    authenticated = true;
            
            
            // Some dirty code for the mysterious status message sent by the UATS GSM stack
            messageResp = new byte[128];
            respLength = stream.Read(messageResp, 0, messageResp.Length);
            Array.Resize<byte>(ref messageResp, respLength);

            return authenticated;
        }

        public override ApduResponse TransmitAPDU(CardCommand apdu)
        {
            

            byte[] commandAPDU = apdu.GenerateBytes();
            byte[] sapMessage = new byte[((8 + commandAPDU.Length - 1) / 4 + 1) * 4];

            sapMessage[0] = 0x05;   // Msg ID
            sapMessage[1] = 0x01;   // Num Parameters
            sapMessage[4] = 0x04;
            
            byte[] param = BitConverter.GetBytes((short)commandAPDU.Length);
            sapMessage[6] = param[1];
            sapMessage[7] = param[0];
            Array.Copy(commandAPDU, 0, sapMessage, 8, commandAPDU.Length);

            stream.Write(sapMessage, 0, sapMessage.Length);
            

            // Room for the longest response APDU, which may come in several reads
            byte[] data = new byte[16 + 258 + 2];
            int num = stream.Read(data, 0, data.Length), read = num;
            while (read > 0 && num >= 16 && data[0] == 0x06 && num < 16 + (data[14] << 8 | data[15]))
                num += read = stream.Read(data, num, data.Length - num);
            Array.Resize<byte>(ref data, num);

            // Verify that TRANSFER_APDU_RESP received
            if (data[0] != 0x06)
                response = new ApduResponse(new byte[] {data[0], data[1]});
           
            // Verify that RESULT OK
            else if (data[8] != 0x00)
                response = new ApduResponse(new byte[] {data[0], data[8]});         
            else
            {
                // Convert length from big endian to native format
                param = new byte[] {data[15], data[14]};
                ushort length = BitConverter.ToUInt16(param, 0);

                byte[] buffer = new byte[length];
                Array.Copy(data, 16, buffer, 0, length);

                response = new ApduResponse(buffer);
            }


            return this.response;

        }
        
		public override bool RunGSMAlgorithm(byte[] rand)
		{
            response = TransmitAPDU(ApduCommands.RunGSMAlgorithm(rand));
            
            if (response.error) 
                return false;
            return true;
		}
		
		public override bool Disconnect()
		{
            byte[] messageDisconnect = new byte[4];
            messageDisconnect[0] = 0x02;

            stream.Write(messageDisconnect, 0, messageDisconnect.Length);
            stream.Close();
			
			return true;
		}

        public static bool IsAvailable()
        {
            BluetoothRadio[] radios = BluetoothRadio.AllRadios;

            if (radios.Length == 0)
                return false;
            else
                return true;
            
        }

        public override bool IsReady()
        {
            return BluetoothInterface.IsAvailable();
            
        }
    }
}
