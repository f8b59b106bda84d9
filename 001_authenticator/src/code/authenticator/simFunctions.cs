using System;
using System.Security.Cryptography;
using Utility;
using eap;
using gsm.datasource;
using log4net;

namespace lanbelio.authenticator.core {
	/// <summary>
	/// Summary description for SimFunctions.
	/// </summary>
	public class SimFunctions : ISimFunctions {
		private AuthenticationServer authServer;

		private static readonly ILog log = LogManager.GetLogger(typeof(SimFunctions));

		public SimFunctions(AuthenticationServer authServer) {
			this.authServer = authServer;
		}

		#region ISimFunctions Members

		public void RegisterKey(byte[] imsi, byte[] key) {
			authServer.AuthenticateUser(HexEncoding.IMSIConvert(imsi), key);
		}

		public bool ValidateIMSI(byte[] imsi) {
			TripletSource localTripletSource = new TripletSource();
			return localTripletSource.ValidateIMSI(imsi);
		}

		public byte[] GetRANDs(byte[] imsi, int number, out byte[] sres, out byte[] Kc) {
			TripletSource localTripletSource = new TripletSource();
			byte[] rands, newRands = new byte[16*number];
			byte[] localSres, newSres = new byte[4*number];
			byte[] localKc, newKc = new byte[8*number];

			// Read the right amount of RAND/SRES/Kc
			for (int i = 0; i < number; i++) {
				localTripletSource.ReadTriplet(imsi, out rands, out localSres, out localKc);
				Array.Copy(rands, 0, newRands, 16*i, 16);
				Array.Copy(localSres, 0, newSres, 4*i, 4);
				Array.Copy(localKc, 0, newKc, 8*i, 8);
			}

			sres = newSres;
			Kc = newKc;

			return newRands;
		}

		public bool CalculateSRES(byte[] rands, out byte[] sres, out byte[] Kc) {
			Kc = sres = new byte[0];
			return false;
		}

		public byte[] GetMasterKey(byte[] imsi, byte[] kc, byte[] nonce, short[] verList, short selectedVersion) {
			byte[] hashInput = new byte[imsi.Length + kc.Length + nonce.Length + verList.Length*2 + 2];

			// Put the various inputs in a contiguous array
			Array.Copy(imsi, 0, hashInput, 0, imsi.Length);
			Array.Copy(kc, 0, hashInput, imsi.Length, kc.Length);
			Array.Copy(nonce, 0, hashInput, imsi.Length+kc.Length, nonce.Length);

			// We need to convert the short values to byte arrays
			byte[] tempVerList = new byte[verList.Length*2];
			for (int i = 0; i < verList.Length; i++) {
				tempVerList[2*i] = (byte)((verList[i] & 0xFF00) >> 8);
				tempVerList[2*i+1] = (byte)(verList[i] & 0x00FF);
			}
			byte[] tempSelectVer = new byte[2];
			tempSelectVer[0] = (byte)((selectedVersion & 0xFF00) >> 8);
			tempSelectVer[1] = (byte)(selectedVersion & 0x00FF);

			// We have to manually insert them since they are short array types
			Array.Copy(tempVerList, 0, hashInput, imsi.Length+kc.Length+nonce.Length, tempVerList.Length);
			Array.Copy(tempSelectVer, 0, hashInput, imsi.Length+kc.Length+nonce.Length+tempVerList.Length, 2);

			SHA1 sha = new SHA1CryptoServiceProvider();
			byte[] masterKey = sha.ComputeHash(hashInput);
			return masterKey;
		}

		#endregion
	}
}
