using System;
using System.Collections;
using System.Net.Sockets;
using System.Security.Cryptography;

using eap;
using log4net;
using log4net.Config;
using gsm;
using gsm.datasource;

namespace lanbelio.authenticator.core {
	/// <summary>
	/// Summary description for AuthenticationServer.
	/// </summary>
	public class AuthenticationServer {
		private ArrayList authenticatedUsers = new ArrayList();

		private static readonly ILog log = LogManager.GetLogger(typeof(main));

		public AuthenticationServer() {
			Communicator com = new Communicator(this);
			QueryListener qlisten = new QueryListener(this);
			BasicConfigurator.Configure();
						                                            
			if (com.Start()) log.Info("UDP Server Running on port " + com.udpPort);
			if (qlisten.Start()) log.Info("QueryListener Running on port " + qlisten.udpPort);
		}

		/// <summary>
		/// Add a user to the database of authenticated users.  Update the key if necessary.
		/// </summary>
		public void AuthenticateUser(string username, byte[] key) {
			foreach (User u in authenticatedUsers) {
				if (u.username.Equals(username)) {
					u.key = key;
					log.Info("Key updated for user " + username);
					return;
				}
			}

			authenticatedUsers.Add(new User(username, key));
			log.Info("User " + username + " added to database");
		}

		/// <summary>
		/// Returns TRUE if the user is found, and sets key to the user's key.
		/// </summary>
		public bool GetKey(string username, out byte[] key) {
			foreach (User u in authenticatedUsers) {
				if (u.username.Equals(username)) {
					key = u.key;
					return true;
				}
			}
			key = null;
			return false;
		}
	}
}
