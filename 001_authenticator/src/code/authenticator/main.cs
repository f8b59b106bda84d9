using System.Net.Sockets;
using eap;
using log4net;
using log4net.Config;
using gsm;
using gsm.datasource;
using System.Security.Cryptography;

namespace lanbelio.authenticator.core {
	internal class main {
		
		private static void Main() {
			new AuthenticationServer();
		}
	}
}
