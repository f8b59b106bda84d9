/*
 * Concrete EAP-SIM Start and Challenge messages. Each setter encodes a value as an attribute and
 * appends it. Each getter finds the first attribute of its type and strips the 2-byte prefix,
 * using that prefix as a byte count where it was written as one. The Challenge request also signs
 * and checks itself with HMAC-SHA1 over its serialized bytes followed by the nonce.
 */
using System;
using System.Security.Cryptography;
using AttributeType = eap.EAPSIMAttribute.AttributeType;
namespace eap
{
    public class EAPRequestStart : EAPSIMMessage
    {
        public EAPRequestStart() : base(Code.Request, EAPType.SIM, Subtype.Start){}
        /// <summary>
        /// Each version becomes 2 big-endian bytes behind a byte-count prefix. Example: {1} gives
        /// value 00 02 00 01, an 8-byte attribute with length byte 2.
        /// </summary>
        public void SetVersions(short[] verlist)
        {
            byte[] v = new byte[verlist.Length*2];
            byte[] verBytes = new byte[2];

            for(int i = 0; i < verlist.Length; i++){
                verBytes = BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(verlist[i]));
                Array.Copy(verBytes,0,v,i*2,2);
            }
            EAPSIMAttribute verlistAttr = new EAPSIMAttribute(AttributeType.AT_VERSION_LIST, v,true);
            AddAttribute(verlistAttr);
        }

        /// <summary>
        /// Reads the count prefix, then decodes two bytes per version.
        /// </summary>
        public short[] GetVersions()
        {
            EAPSIMAttribute verlist = GetAttribute(AttributeType.AT_VERSION_LIST);

            if (verlist == null)
                return null;
            byte[] verbytes = verlist.GetValue(true);
            short[] vers= new short[verbytes.Length/2];

            for (int i = 0; i < verbytes.Length; i += 2)
            {
                vers[i / 2] = System.Net.IPAddress.NetworkToHostOrder(BitConverter.ToInt16(verbytes,i));
            }

            return vers;
        }
    }

    public class EAPResponseStart : EAPSIMMessage
    {
        public EAPResponseStart() : base(Code.Response, EAPType.SIM, Subtype.Start){}

        /// <summary>
        /// The length prefix lets GetIdentity return the identity without padding.
        /// </summary>
        public void SetIdentity(byte[] identity)
        {
            EAPSIMAttribute ident = new EAPSIMAttribute(AttributeType.AT_IDENTITY, identity,true);
            AddAttribute(ident);
        }

        public byte[] GetIdentity()
        {
            EAPSIMAttribute ident = GetAttribute(AttributeType.AT_IDENTITY);
            return ident.GetValue(true);
        }

        /// <summary>
        /// Uses the no-prefix constructor, so the attribute is type, 1, high byte, low byte; the
        /// getter reads the first two value bytes.
        /// </summary>
        public void SetSelectedVersion(short version)
        {
            byte[] b = BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(version));
            EAPSIMAttribute ver = new EAPSIMAttribute(AttributeType.AT_SELECTED_VERSION, b);
            AddAttribute(ver);
        }

        public short GetSelectedVersion()
        {
            EAPSIMAttribute ver = GetAttribute(AttributeType.AT_SELECTED_VERSION);
            byte[] b = ver.GetData();
            short v = System.Net.IPAddress.NetworkToHostOrder(BitConverter.ToInt16(b,0));
            return v;
        }

        /// <summary>
        /// With 2 reserved bytes the attribute is exactly 20 bytes, so GetNonce returns the 16
        /// bytes without padding.
        /// </summary>
        public void SetNonce(byte[] nonce)
        {
            if(nonce.Length != 16)
                throw new ArgumentException("proposal needs to be 16 bytes, was " + nonce.Length);
            EAPSIMAttribute non = new EAPSIMAttribute(AttributeType.AT_NONCE_MT, nonce, false);
            AddAttribute(non);
        }

        public byte[] GetNonce()
        {
            EAPSIMAttribute non = GetAttribute(AttributeType.AT_NONCE_MT);
            return non.GetValue(false);
        }

        /// <summary>
        /// Fills the nonce from a cryptographic generator and returns it so the caller can keep it
        /// for the MAC calculation.
        /// </summary>
        public byte[] GenerateNonce()
        {
            RandomNumberGenerator rand = RandomNumberGenerator.Create();
            byte[] random = new byte[16];
            rand.GetBytes(random);
            this.SetNonce(random);
            return random;
        }
    }

    public class EAPRequestChallenge : EAPSIMMessage
    {
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(EAPRequestChallenge));
		public EAPRequestChallenge() : base(Code.Request, EAPType.SIM, Subtype.Challenge){}

		/// <summary>
		/// Three RANDs give 48 bytes plus 2 reserved, making 52 with no padding, so GetRand returns
		/// exactly the 48.
		/// </summary>
		public void SetRAND(byte[] rands)
		{
			//rands come in blocks of 16 bytes
			if(rands.Length % 16 != 0)
				throw new ArgumentException("Need n*16 bytes of rands, got " + rands.Length);
			EAPSIMAttribute rand = new EAPSIMAttribute(AttributeType.AT_RAND, rands, false);
			AddAttribute(rand);
		}
		public byte[] GetRand()
		{
			EAPSIMAttribute rand = GetAttribute(AttributeType.AT_RAND);
			return rand.GetValue(false);
		}

        public void SetNextPseudonym(byte[] np)
        {
            EAPSIMAttribute pseudonym = new EAPSIMAttribute(AttributeType.AT_NEXT_PSEUDONYM, np, true);
            AddAttribute(pseudonym);
        }
        
        public byte[] GetNextPseudonym()
        {
            EAPSIMAttribute np = GetAttribute(AttributeType.AT_NEXT_PSEUDONYM);
            return np.GetValue(true);
        }

		public void SetNextReauthID(byte[] id)
		{
			EAPSIMAttribute nid = new EAPSIMAttribute(AttributeType.AT_NEXT_REAUTH_ID, id, true);

			AddAttribute(nid);
		}

		public byte[] GetNextReauthID()
		{
			EAPSIMAttribute nid = GetAttribute(AttributeType.AT_NEXT_REAUTH_ID);
			return nid.GetValue(true);
		}
		
		/// <summary>
		/// Written without a count, so GetIV returns any padding along with the IV.
		/// </summary>
		public void SetIV(byte[] iv)
		{
			EAPSIMAttribute ivec = new EAPSIMAttribute(AttributeType.AT_IV, iv, false);
			AddAttribute(ivec);
		}

		public byte[] GetIV()
		{
			EAPSIMAttribute ivec = GetAttribute(AttributeType.AT_IV);
			return ivec.GetValue(false);
		}
		
		public void SetEncryptedData(byte[] ecd)
		{
			EAPSIMAttribute ed = new EAPSIMAttribute(AttributeType.AT_ENCR_DATA,ecd, false);
			AddAttribute(ed);
		}

		public byte[] GetEncryptedData()
		{
			EAPSIMAttribute ed = GetAttribute(AttributeType.AT_ENCR_DATA);
			return ed.GetValue(false);
		}
		
		/// <summary>
		/// Uses the no-prefix constructor, so the size zero bytes follow the header directly.
		/// </summary>
		public void SetPadding(int size)
		{
			EAPSIMAttribute pad = new EAPSIMAttribute(AttributeType.AT_PADDING,new byte[size]);
			AddAttribute(pad);
		}
		
		//result ind
		public void SetResultInd()
		{
			// An empty value plus 2 reserved bytes makes a single 4-byte word.
			EAPSIMAttribute rind = new EAPSIMAttribute(AttributeType.AT_RESULT_IND,new byte[0],false);
			AddAttribute(rind);

		}

		public bool GetResultInd()
		{
			if(GetAttribute(AttributeType.AT_RESULT_IND) != null)
				return true;
			return false;
		}
		
		//this is the keyed hash
		public void SetMAC(byte[] mac)
		{
			EAPSIMAttribute m = new EAPSIMAttribute(AttributeType.AT_MAC,mac,false);
			AddAttribute(m);
		}

		/// <summary>
		/// Appends a zeroed 20-byte AT_MAC and serializes the whole packet, identifier included. It
		/// appends the nonce, runs HMAC-SHA1 with masterKey, and writes the 20-byte result into the
		/// same-size attribute, so the length does not change. The identifier must therefore be set
		/// beforehand.
		/// </summary>
		public void GenerateMAC(byte[] nonce, byte[] masterKey)
		{
			byte[] b = new byte[20];
			this.SetMAC(b);
			byte[] bytes = GetBytes();
			byte[] mtBytes = new byte[bytes.Length + nonce.Length];

			Array.Copy(bytes,0,mtBytes,0,bytes.Length);
			Array.Copy(nonce,0,mtBytes, bytes.Length, nonce.Length);
			HMACSHA1 hmac = new HMACSHA1(masterKey);
			b = hmac.ComputeHash(mtBytes);
			UpdateMAC(b);
			
		}

		/// <summary>
		/// Saves the received MAC, zeroes the MAC field in this message, and recomputes the MAC the
		/// way GenerateMAC does. It compares byte by byte and returns false on any difference. The
		/// message keeps the zeroed MAC afterwards.
		/// </summary>
		public bool VerifyMAC(byte[] nonce, byte[] masterKey)
		{
			byte[] clientmac = GetMAC();
			byte[] zeroMac = new byte[20];
			UpdateMAC(zeroMac);
			byte[] bytes = GetBytes();
            byte[] mtBytes = new byte[bytes.Length + nonce.Length];

            Array.Copy(bytes, 0, mtBytes, 0, bytes.Length);
            Array.Copy(nonce, 0, mtBytes, bytes.Length, nonce.Length);
            HMACSHA1 hmac = new HMACSHA1(masterKey);
			byte[] b = hmac.ComputeHash(mtBytes);
			
			if(clientmac.Length != b.Length)
				return false;
			
			for(int i = 0; i < clientmac.Length;i++)
				if (clientmac[i] != b[i])
                    return false;

			return true;
		}

		/// <summary>
		/// Returns the 20 MAC bytes that follow the 2 reserved bytes.
		/// </summary>
		public byte[] GetMAC()
		{
			EAPSIMAttribute mac = GetAttribute(AttributeType.AT_MAC);
			return mac.GetValue(false);
		}

		public void UpdateMAC(byte[] mac)
		{
			EAPSIMAttribute m = new EAPSIMAttribute(AttributeType.AT_MAC,mac,false);
			UpdateAttribute(m);
		}

    }

}
