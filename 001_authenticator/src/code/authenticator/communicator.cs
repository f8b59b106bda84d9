using System;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Text;
using log4net;
using log4net.Config;
using eap;

namespace lanbelio.authenticator.core{
	public class Communicator {

		// The port number for the remote device
		public ushort udpPort = 5746;

		public Thread udpThread;

		private EAPHandler eapHandler;
		private SimFunctions simFunctions;

		private static readonly ILog log = LogManager.GetLogger(typeof(Communicator));
		
		public Communicator(AuthenticationServer authServer)         
		{
			simFunctions = new SimFunctions(authServer);
			eapHandler = new EAPHandler(simFunctions);
		}

		public bool Start() {
			try {
				udpThread = new Thread(new ThreadStart(StartReceive));
				udpThread.Start();
				return true;
			} catch (Exception) {
				udpThread.Abort();
				return false;
			}
		}

		private void StartReceive() {
			// Create a socket
			Socket soUDP = new Socket(AddressFamily.InterNetwork, SocketType.Dgram,
				ProtocolType.Udp);

			// Get the local IP Address
			IPHostEntry myIp;

			try {
				myIp = Dns.GetHostEntry(Dns.GetHostName());
			} catch (Exception) {
				log.Error("Local host could not be found");
				soUDP.Close();
				return;
			}

			// The socket is IPv4, so take the first IPv4 address
			IPAddress localIp = Array.Find(myIp.AddressList, a => a.AddressFamily == AddressFamily.InterNetwork);
			IPEndPoint localIPEndPoint = new IPEndPoint(localIp, udpPort);
			
			// Bind our socket to the local port #
			soUDP.Bind(localIPEndPoint);

			while (true) {
				try {
					byte[] eapByteMsg = new byte[255];

					// Define the IP Address and the port logons will be coming from.  We accept from all.
					IPEndPoint remoteIPEndPoint = new IPEndPoint(localIp, udpPort);
					EndPoint senderRemote = remoteIPEndPoint;
				
					// Returned by UDP
	                                int bytesReceived = soUDP.ReceiveFrom(eapByteMsg, ref senderRemote);
	                                Array.Resize<byte>(ref eapByteMsg, bytesReceived);

					EAPMessage myEAPMessage = EAPMessage.ParseBytes(eapByteMsg);

					log.Info("Received " + myEAPMessage);

					EAPMessage response = eapHandler.HandleMessage(myEAPMessage);

					log.Info("Sending " + response);

					soUDP.SendTo(response.GetBytes(), senderRemote);
				} catch (Exception e) {
					// A bad datagram must not end the loop
					log.Error("Could not handle the message: " + e.Message);
				}
			}
		}
	}
}
