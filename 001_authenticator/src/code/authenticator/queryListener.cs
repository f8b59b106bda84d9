using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using log4net;
using log4net.Config;
 
namespace lanbelio.authenticator.core {
	public class QueryListener {

		public int udpPort = 5747;

		private AuthenticationServer authServer;

		public Thread udpThread;

		private static readonly ILog log = LogManager.GetLogger(typeof(QueryListener));

		public QueryListener(AuthenticationServer myAs) {
			authServer = myAs;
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
					byte[] username = new byte[255];

					// Define the IP Address and the port logons will be coming from.  We accept from all.
					IPEndPoint remoteIPEndPoint = new IPEndPoint(localIp, udpPort);
					EndPoint senderRemote = remoteIPEndPoint;
				
					// Returned by UDP
	                                int bytesReceived = soUDP.ReceiveFrom(username, ref senderRemote);
	                                Array.Resize<byte>(ref username, bytesReceived);

					// Query the AuthenticationServer for the username's key
					string usernameString = Encoding.ASCII.GetString(username);
					byte[] key;
					if (!authServer.GetKey(usernameString, out key)) {
						log.Debug("Could not find user, sending blank key");
						key = new byte[1];
					} else log.Debug("Received authentication query for user " + usernameString);

					soUDP.SendTo(key, senderRemote);
				} catch (Exception e) {
					// A bad datagram must not end the loop
					log.Error("Could not handle the query: " + e.Message);
				}
			}
		}
	}
}
