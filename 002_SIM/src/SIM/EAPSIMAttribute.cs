/*
 * Builds and parses EAP packets carrying EAP-SIM messages, and runs the SIM exchange on either
 * side. EAPMessage writes the 4-byte EAP header (code, identifier, big-endian length) in front of
 * its data buffer. ParseBytes hands the packet down by code to EAPRequestResponseMessage, which
 * hands it on by EAP type to EAPSIMMessage; that class picks a concrete class by code and subtype
 * and splits the attribute area into EAPSIMAttribute objects. EAPSIMMessage keeps two matching
 * views, the attributes array and the raw bytes after its 4-byte type/subtype/reserved header.
 * EAPHandler keeps imsi, nonce, masterKey and dh between calls, so Start must be handled before
 * Challenge, and Challenge before KeyExchange.
 */
using System;
using System.Collections;
using System.Text;
using System.Security.Cryptography;
using AttributeType = eap.EAPSIMAttribute.AttributeType;


namespace eap
{

	/// <summary>
	/// EAP Message
	/// | 0                 1                   2                   3
	///|  0 1 2 3 4 5 6 7 8 9 0 1 2 3 4 5 6 7 8 9 0 1 2 3 4 5 6 7 8 9 0 1
	///|  +-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+
	///|  |     Code      |  Identifier   |            Length             |
	///|  +-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+
	///|  |     Type      |  Subtype      |           Reserved            |
	///|  +-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+
	///|  |                             EAP-SIM                           |
	///|  +                                                               +
	///|  |                                                               |
	///|
	///|    Code = 1 (Request)
	///|
	///|    Code = 3 (Response)
	/// 
	/// </summary>
	public class EAPSIMAttribute
    {
        /// <summary>
        /// The numeric values are the type byte written to tlvData[0], so the order of the members
        /// does not matter.
        /// </summary>
        public enum AttributeType : byte
        {
            /// <summary>
            /// GetAttribute gives this type to the placeholder it returns when a message lacks the
            /// requested attribute.
            /// </summary>
            AT_NOT_SET = 0,
			AT_VERSION_LIST = 15,
			AT_SELECTED_VERSION = 16,
            AT_NONCE_MT = 7,
			AT_PERMANENT_ID_REQ = 10,
			AT_ANY_ID_REQ = 13,
			AT_FULLAUTH_ID_REQ = 17,
			AT_IDENTITY = 14,
			AT_RAND = 1,
			AT_NEXT_PSEUDONYM = 132,
			AT_NEXT_REAUTH_ID = 133,
			AT_IV = 129,
			AT_ENCR_DATA = 130,
			AT_PADDING = 6,
			AT_RESULT_IND = 135,
			AT_MAC = 11,
			AT_COUNTER = 19,
			AT_COUNTER_TOO_SMALL = 20,
			AT_NONCE_S = 21,
			AT_NOTIFICATION = 12,
			AT_CLIENT_ERROR_CODE = 22,
			AT_KEYPARAMG = 253,
			AT_KEYPARAMP = 254,
			AT_PUBLICKEY = 255
		} ;

        /// <summary>
        /// The attribute as sent: byte 0 is the type, byte 1 the size in 4-byte words, then the
        /// value and zero padding. Both constructors size it to a multiple of 4.
        /// </summary>
        private byte[] tlvData;

        private AttributeType type
        {
            get
            {
                return (AttributeType)tlvData[0];
            }
            set
            {
                tlvData[0] = (byte)value;
            }
        }

        /// <summary>
        /// Counts 4-byte words, header included, not bytes. Because it is a byte, the value written
        /// by the constructors is the word count cast to byte.
        /// </summary>
        private byte length
        {
            get
            {
                return tlvData[1];
            }

            set
            {
                tlvData[1] = value;
            }
        }

        /// <summary>
        /// The getter returns a new array holding everything after the two header bytes, padding
        /// included. A 3-byte value in an 8-byte attribute comes back as 6 bytes. The setter copies
        /// into the existing tlvData at offset 2 and never resizes it, so tlvData must already be
        /// large enough.
        /// </summary>
        private byte[] value
        {
            get
            {
                byte[] v;
                v = new byte[tlvData.Length - 2];
                Array.Copy(tlvData, 2, v, 0, v.Length);
                return v;
            }
            set
            {
                Array.Copy(value, 0, tlvData, 2, value.Length);
            }
        }

        /// <summary>
        /// Puts the raw value right after the type and length bytes. Example: a 5-byte value needs
        /// 7 bytes, and ((7-1)/4+1)*4 = 8, so the length byte is 2. ParseAttributes uses this form
        /// with data that is already word-aligned minus 2, so parsed bytes keep their size.
        /// </summary>
        public EAPSIMAttribute(AttributeType type, byte[] value)
        {
			//make sure we fit
            int bytesNeededForAttribute = 1 + 1 + value.Length;
            //adjust to 4 byte blocks
			tlvData = new byte[(((bytesNeededForAttribute - 1)/4)+1)*4];
			
			this.type = type;
            this.value = value;
            length = (byte)(tlvData.Length / 4);
		}

		/// <summary>
		/// Puts two bytes in front of data. With insertLength they hold data's byte count,
		/// big-endian; without it they stay zero as a reserved field. Example: 3 data bytes, length
		/// true, gives type, 2, 00 03, d0 d1 d2, 0. A 16-byte nonce, length false, gives exactly 20
		/// bytes with length byte 5.
		/// </summary>
		public EAPSIMAttribute(AttributeType type, byte[] data, bool insertLength)
		{
			short dataLength = (short)data.Length;
			// The count is cast to short before conversion, so only two bytes are produced.
			byte[] dataLen = BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(dataLength));

			byte[] dd = new byte[2+data.Length];

			if (insertLength) Array.Copy(dataLen,0,dd,0,2);
			Array.Copy(data,0,dd,2,data.Length);

			int bytesNeededForAttribute = 1 + 1 + dd.Length;
			//adjust to 4 byte blocks
			tlvData = new byte[(((bytesNeededForAttribute - 1)/4)+1)*4];
			
			this.type = type;
			length = (byte)(tlvData.Length / 4);
			value = dd;
		}

		/// <summary>
		/// Returns 4-byte words, not bytes. AddAttribute multiplies by 4 to get the byte count.
		/// </summary>
		public int Length()
		{	
			return length;
		}

		/// <summary>
		/// Returns the internal array itself, so changes made by the caller change this attribute.
		/// </summary>
		public byte[] GetBytes()
		{
			return tlvData;
		}

        /// <summary>
        /// Walks the attribute area by reading each type byte and length byte, stepping length*4
        /// bytes each time. Example: a nonce attribute with length byte 5 covers 20 bytes, its data
        /// is the 18 bytes after the header, and the next attribute starts 20 bytes later. A zero
        /// length byte makes the data size negative, and a length running past the end makes
        /// Array.Copy throw. Either way, no result is returned.
        /// </summary>
        public static EAPSIMAttribute[] ParseAttributes(byte[] typeData)
        {
            ArrayList list = new ArrayList();

            AttributeType type;
            int length;
            byte[] data;

            for (int i = 0; i < typeData.Length; i += length) { 
                type = (AttributeType)(typeData[i]);
                length = typeData[i + 1]*4;
                data = new byte[length-2];
                Array.Copy(typeData, i+2, data, 0, data.Length);
                list.Add(new EAPSIMAttribute(type, data));
            }

            EAPSIMAttribute[] attributes = new EAPSIMAttribute[list.Count];

            for (int i = 0; i < attributes.Length; i++)
            {
                attributes[i] = (EAPSIMAttribute)list[i];
            }

            return attributes;
        }

		/// <summary>
		/// Returns every byte after the header, including any reserved or length prefix and any
		/// padding.
		/// </summary>
		public byte[] GetData()
		{
			return value;
		}

		/// <summary>
		/// Skips the first two value bytes. With withLength, it reads them as a big-endian unsigned
		/// count and returns exactly that many bytes, which drops padding: value 00 03 a b c 0
		/// gives a b c. Without it, it returns everything after those two bytes, padding included.
		/// </summary>
		public byte[] GetValue(bool withLength)
		{
			byte[] v;
			if (withLength)
			{
				byte[] lenBytes = new byte[2];
				Array.Copy(value, 0, lenBytes, 0, 2);
				v = new byte[(ushort)System.Net.IPAddress.NetworkToHostOrder(BitConverter.ToInt16(lenBytes, 0))];
				Array.Copy(value, 2, v, 0, v.Length);
			}
			else
			{
				v = new byte[value.Length - 2];
				Array.Copy(value, 2, v, 0, v.Length);
			}
			return v;
		}
	
        public AttributeType GetAttributeType() {
            return type;
        }
    }
     
    /// <summary>
    /// Holds the state of one EAP-SIM conversation. The server path uses HandleSIMResponse and the
    /// client path uses HandleSIMRequest; both read and write the same fields.
    /// </summary>
    public class EAPHandler{
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(EAPHandler));
        private ISimFunctions simAuth;

        /// <summary>
        /// Produces the identifiers of outgoing server requests; Next() is cast down to its low
        /// byte.
        /// </summary>
        private Random identifier;

        /// <summary>
        /// Set from AT_IDENTITY on the server; on the client it must be set by the caller before a
        /// Challenge request arrives.
        /// </summary>
        public byte[] imsi;
        public byte[] nonce;
        private byte[] sres;
        private byte[] Kc;
        private byte[] dhKey;
        public short selectedVersion;
        /// <summary>
        /// On the server this holds only the selected version, so the master key is derived from
        /// that one-element list.
        /// </summary>
        public short[] versionList;
        private byte[] masterKey;

        private Org.Mentalis.Security.Cryptography.DiffieHellman dh; 

        public EAPHandler(ISimFunctions simAuth)
        {
            identifier = new Random();
            this.simAuth = simAuth;
        }


        private byte GetIdentifier()
        {
            return (byte)identifier.Next();
        }

        /// <summary>
        /// Picks a path by EAP code. Failure and unknown codes get a bare Failure EAPMessage with
        /// no data. The casts depend on ParseBytes having built an EAPRequestResponseMessage for
        /// Request and Response codes.
        /// </summary>
        public EAPMessage HandleMessage(EAPMessage message)
        {
            EAPMessage ret = new EAPMessage(Code.Failure);
            if(message.code.Equals(Code.Response)) {
                ret = HandleResponse((EAPRequestResponseMessage)message);
            } else if (message.code.Equals(Code.Request)) {
                ret = HandleRequest((EAPRequestResponseMessage)message);
            } else if (message.code.Equals(Code.Success)) {
                ret = new EAPSuccessFailureMessage(Code.Success);
            }
            return ret;
        }

        /// <summary>
        /// Response types other than SIM are answered with Failure.
        /// </summary>
        private EAPMessage HandleResponse(EAPRequestResponseMessage message)
        {
            EAPMessage ret = new EAPSuccessFailureMessage(Code.Failure);
            if(message.eapType.Equals(EAPType.SIM)) {
                EAPSIMMessage m = (EAPSIMMessage)message;
                ret = HandleSIMResponse(m);
            }
            return ret;
        }


        /// <summary>
        /// Server side. Start: records identity, nonce and version, checks the IMSI, and sends a
        /// Challenge. Challenge: checks the peer MAC and sends Diffie-Hellman parameters.
        /// KeyExchange: derives and registers the shared key. Any other subtype, or a KeyExchange
        /// while dh is null, returns Failure.
        /// </summary>
        private EAPMessage HandleSIMResponse(EAPSIMMessage message)
        {
            EAPMessage ret = new EAPSuccessFailureMessage(Code.Failure);
            if (message.subtype.Equals(EAPSIMMessage.Subtype.Start))
            {
                EAPResponseStart m = (EAPResponseStart)message;
                imsi = m.GetIdentity();
                dh = null; // a new login must pass its own challenge before the key exchange
                nonce = m.GetNonce();
                selectedVersion = m.GetSelectedVersion();
                versionList = new short[] { m.GetSelectedVersion() };

                //validate identity
                if (!simAuth.ValidateIMSI(imsi))
                {
					log.Info("IMSI not recognized/denied by tripletserver" + BitConverter.ToString(imsi));
					EAPSuccessFailureMessage f = new EAPSuccessFailureMessage(Code.Failure);
					ret = f;
                }
                else
                {
                    EAPRequestChallenge r = new EAPRequestChallenge();
                    // Asks for 3 RANDs; sres and Kc are filled through out parameters. SetRAND
                    // needs a multiple of 16 bytes.
                    r.SetRAND(simAuth.GetRANDs(imsi, 3, out sres, out Kc));
                    // Must follow GetRANDs, because it uses the Kc that call fills in.
                    masterKey = simAuth.GetMasterKey(imsi, Kc, nonce, versionList,selectedVersion);

                    // The identifier is set before GenerateMAC because it is part of the bytes the
                    // MAC covers.
                    r.SetIdentifier((byte)identifier.Next());
                    // Must come after every other change to the message, since the MAC is taken
                    // over the whole serialized message.
                    r.GenerateMAC(nonce, masterKey);
                    ret = r;
                }
            }
			else if (message.subtype.Equals(EAPSIMMessage.Subtype.Challenge))  
			{
                EAPResponseChallenge m = (EAPResponseChallenge)message;

                // Uses the nonce and masterKey stored while handling Start, so this step depends
                // on Start having been handled by the same handler.
                if (!m.VerifyMAC(nonce, masterKey))
                {
                    log.Debug("Invalid mac received");
                    EAPSuccessFailureMessage f = new EAPSuccessFailureMessage(Code.Failure);
                    f.SetIdentifier(m.GetIdentifier());
                    ret = f;
                }
                else
                {
                    EAPRequestKeyExchange r = new EAPRequestKeyExchange();
                    // A fresh key pair with the library's default group. ExportParameters(false)
                    // exports only public parameters, so P and G can be sent with the public
                    // value.
                    dh = new Org.Mentalis.Security.Cryptography.DiffieHellmanManaged();
                    Org.Mentalis.Security.Cryptography.DHParameters p = dh.ExportParameters(false);
                    r.SetKeyattributes(dh.CreateKeyExchange(), p);
                    
                    r.SetIdentifier((byte)identifier.Next());
                    ret = r;
                }
			}
            else if (message.subtype.Equals(EAPSIMMessage.Subtype.KeyExchange) && dh != null)
            {
                EAPResponseKeyExchange m = (EAPResponseKeyExchange)message;
                // Combines the peer's public value with this side's private value. Clearing dh
                // afterwards means a repeated KeyExchange falls through to Failure.
                this.dhKey = dh.DecryptKeyExchange(m.GetKey());
                dh = null;
                simAuth.RegisterKey(imsi, dhKey);
                ret = new EAPSuccessFailureMessage(Code.Success);

            }
            return ret;
        }

        /// <summary>
        /// Client side. A request whose EAP type is KeyExchange, as opposed to the SIM KeyExchange
        /// subtype, gets an empty response that echoes its identifier.
        /// </summary>
        private EAPMessage HandleRequest(EAPRequestResponseMessage message)
        {
            EAPMessage ret = new EAPSuccessFailureMessage(Code.Failure);
            if (message.eapType.Equals(EAPType.SIM))
            {
                EAPSIMMessage m = (EAPSIMMessage)message;
                ret = HandleSIMRequest(m);
            }
            else if (message.eapType.Equals(EAPType.KeyExchange))
            {
                EAPRequestKeyExchange m = (EAPRequestKeyExchange)message;
                EAPResponseKeyExchange r = new EAPResponseKeyExchange();
                r.SetIdentifier(m.GetIdentifier());

                ret = r;
            }
            return ret;
        }

        

        /// <summary>
        /// Client side; every reply echoes the request identifier. The Start reply carries no
        /// attributes here. Challenge derives SRES, Kc and the master key from the RAND, using this
        /// handler's imsi, nonce and versionList. KeyExchange answers with this side's public value
        /// and registers the shared secret.
        /// </summary>
        private EAPMessage HandleSIMRequest(EAPSIMMessage message)
        {
            EAPMessage ret = new EAPSuccessFailureMessage(Code.Failure);
            if (message.subtype.Equals(EAPSIMMessage.Subtype.Start))
            {
                EAPRequestStart m = (EAPRequestStart)message;
                EAPResponseStart r = new EAPResponseStart();
                r.SetIdentifier(m.GetIdentifier());
                ret = r;
            }
			else if (message.subtype.Equals(EAPSIMMessage.Subtype.Challenge))  
			{
                EAPRequestChallenge m = (EAPRequestChallenge)message;
                byte[] rand = m.GetRand();
                // The whole RAND value is passed on, which may hold several 16-byte RANDs back to
                // back.
                simAuth.CalculateSRES(rand, out sres, out Kc);
                masterKey = simAuth.GetMasterKey(imsi, Kc, nonce, versionList,selectedVersion);


                if (!m.VerifyMAC(nonce, masterKey))
                {
                    log.Debug("Invalid MAC received");
                    EAPSuccessFailureMessage f = new EAPSuccessFailureMessage(Code.Failure);
                    f.SetIdentifier(m.GetIdentifier());
                    ret = f;
                }
                else
                {
                    EAPResponseChallenge r = new EAPResponseChallenge();
                    r.SetIdentifier(m.GetIdentifier());
                    r.GenerateMAC(nonce, masterKey);
                    ret = r;
                }
			}
            else if (message.subtype.Equals(EAPSIMMessage.Subtype.KeyExchange)){
                EAPRequestKeyExchange m = (EAPRequestKeyExchange)message;
                Org.Mentalis.Security.Cryptography.DHParameters p = m.GetKeyParameters();
                // Uses the server's P and G so both sides work in the same group.
                dh = new Org.Mentalis.Security.Cryptography.DiffieHellmanManaged(p.P, p.G, 160);
                EAPResponseKeyExchange r = new EAPResponseKeyExchange();
                r.SetKey(dh.CreateKeyExchange());
                r.SetIdentifier(m.GetIdentifier());
                this.dhKey = dh.DecryptKeyExchange(m.GetKey());
                simAuth.RegisterKey(imsi, dhKey);


                ret = r;
            }
            return ret;
        }
    }

	/// <summary>
	/// Base EAP packet. data holds everything after the 4-byte header, and subclasses keep their
	/// type, subtype and attributes inside it, so Length and GetBytes work for every subclass.
	/// </summary>
	public class EAPMessage
	{
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(EAPMessage));
        public Code code;
		private byte identifier = 0;
		public byte[] data = new Byte[0];
	
		public EAPMessage(Code code)
		{
			this.code = code;
		}

		/// <summary>
		/// Example: 24 data bytes give 28.
		/// </summary>
		public int Length()
		{
			//code 1 byte, identifier 1 byte, length 2 bytes = 4 bytes
			int length = 4;
			length += data.Length;
			return length;
		}

		public byte GetIdentifier()
		{
			return identifier;
		}

		public void SetIdentifier(byte id)
		{
			identifier = id;
		}

		public byte[] GetBytes()
		{
			byte[] data = new byte[this.Length()];
			data[0] = (byte)this.code;
			data[1] = this.identifier;
			//reverse them bytes yo
			byte[] lenBytes = System.BitConverter.GetBytes((char)this.Length());
			Array.Reverse(lenBytes);

			Array.Copy(lenBytes,0,data,2,2);
			Array.Copy(this.data,0,data,4,this.data.Length);
			
			return data;
		}

		/// <summary>
		/// Switches to the most specific text by casting on code and type; Success and Failure show
		/// only the code.
		/// </summary>
		public string ToString()
		{
            string str = "EAP-" + code;
            if (code.Equals(Code.Request) || code.Equals(Code.Response))
            {
                EAPRequestResponseMessage m = (EAPRequestResponseMessage)this;
                str = m.ToString();
                if (m.eapType.Equals(EAPType.SIM))
                    str = ((EAPSIMMessage)m).ToString();
            }
            str += ", Identifier: " + this.GetIdentifier();
            return str;
		}

		/// <summary>
		/// Uses the array length and ignores the length field in bytes 2-3. Input shorter than 4
		/// bytes makes the resize size negative. Success and Failure drop their data. The
		/// identifier is assigned last because the replacement objects start at 0.
		/// </summary>
		public static EAPMessage ParseBytes(byte[] bytes)
		{
            Code code = (Code)bytes[0];
            EAPMessage ret = new EAPMessage(code);
            Array.Resize<byte>(ref ret.data, bytes.Length - 4);
            Array.Copy(bytes,4,ret.data,0,ret.data.Length);
            
            if (code.Equals(Code.Response) || code.Equals(Code.Request)) {
                ret = EAPRequestResponseMessage.ParseMessage(ret);
            } else if (code.Equals(Code.Success) || code.Equals(Code.Failure))
            {
                ret = new EAPSuccessFailureMessage(code);
            }
            ret.identifier = bytes[1];
			return ret;
		}
	}

    /// <summary>
    /// data[0] is the EAP type; the constructor makes data at least one byte long.
    /// </summary>
    public class EAPRequestResponseMessage : EAPMessage
    {
        public EAPType eapType
        {

            get
            {
                return (EAPType)data[0];
            }
            set
            {
                data[0] = (byte)value;
            }

        }

        public new string ToString()
        {
            return "EAP-" + code + "/" + eapType;
        }
        public EAPRequestResponseMessage(Code code, EAPType eapType) : base(code)
        {
            Array.Resize<byte>(ref data, 1);
            this.eapType = eapType;
        }

        /// <summary>
        /// Copies all data, so the new object keeps the received layout. The identifier is not
        /// copied here; ParseBytes sets it afterwards.
        /// </summary>
        public static EAPRequestResponseMessage ParseMessage(EAPMessage message)
        {
            byte[] d = message.data;

            EAPType eapType = (EAPType)d[0];
            EAPRequestResponseMessage ret = new EAPRequestResponseMessage(message.code, eapType);
            Array.Resize<byte>(ref ret.data, d.Length);
            Array.Copy(d, ret.data ,d.Length);

            if (ret.eapType.Equals(EAPType.SIM))
                ret = EAPSIMMessage.ParseMessage(ret);

            return ret;
        }
    }
    /// <summary>
    /// data is laid out as EAP type, subtype, 2 reserved bytes, then the attributes back to back.
    /// </summary>
    public class EAPSIMMessage : EAPRequestResponseMessage
    {
        public enum Subtype : byte { Start = 10, Challenge = 11, Notification = 12, Reauthentication = 13, ClientError = 14, KeyExchange = 255 };

        public EAPSIMAttribute[] attributes;

		public Subtype subtype
		{
			get
			{
				return (Subtype)data[1];
			}
			set
			{
                data[1] = (byte)value;
			}
		}

        /// <summary>
        /// The getter returns a copy of the attribute area. The setter replaces it by resizing data
        /// to 4 plus the new length.
        /// </summary>
        protected byte[] typeData
        {
            get
            {
                byte[] value = new byte[data.Length - 4];
                Array.Copy(data, 4, value, 0, value.Length);
                return value;
            }
            set
            {
                Array.Resize<byte>(ref data, 4 + value.Length);
                Array.Copy(value, 0, data, 4, value.Length);
            }
        }

		protected EAPSIMMessage(Code code,EAPType eapType, Subtype subtype) : base(code,eapType)
		{
            attributes = new EAPSIMAttribute[0];
            Array.Resize<byte>(ref data, 4);
			this.subtype = subtype;
		}

        /// <summary>
        /// Swaps in an attribute of the same type and word count in both views, so the message size
        /// does not change. The array match needs equal type and length; the byte scan stops at the
        /// first attribute of that type. It returns false when either search fails. UpdateMAC uses
        /// it to replace the 24-byte AT_MAC.
        /// </summary>
        protected bool UpdateAttribute(EAPSIMAttribute updatedAttribute)
        {
            bool found = false;

            //check if exists on list with same name and length
            for(int i = 0; i < attributes.Length; i++){
                EAPSIMAttribute attr = attributes[i];
                bool typeMatch = attr.GetAttributeType().Equals(updatedAttribute.GetAttributeType());
                bool lengthMatch = attr.Length().Equals(updatedAttribute.Length());

                if(typeMatch && lengthMatch)
                {
                    //update it
                    attributes[i] = updatedAttribute;
                    found = true;
                    break;
                }
            }
            if (!found)
                return false;

            byte[] d = typeData;
            int pos = 0;
            found = false;

            while (pos < d.Length)
            {
                AttributeType attrType = (AttributeType)d[pos];
                if (attrType.Equals(updatedAttribute.GetAttributeType()))
                {
                    found = true;
                    break;
                }
                int l = d[pos + 1];
                pos += l * 4;
            }
            if (found)
            {
                Array.Copy(updatedAttribute.GetBytes(), 0, d, pos, updatedAttribute.GetBytes().Length);
                typeData = d;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Appends to the array and to the byte area, so the wire order matches the call order.
        /// </summary>
        protected void AddAttribute(EAPSIMAttribute attribute)
        {

            Array.Resize<EAPSIMAttribute>(ref attributes, attributes.Length + 1);
            attributes[attributes.Length - 1] = attribute;


            byte[] d = typeData;
            int len = attribute.Length() * 4;
            Array.Resize<byte>(ref d, d.Length + len);
            Array.Copy(attribute.GetBytes(), 0, d, d.Length - len, len);


            typeData = d;
        }

        /// <summary>
        /// Chooses a subclass by code and subtype and falls back to a plain EAPSIMMessage. It then
        /// overwrites that object's data with the received data and parses attributes from offset
        /// 4. The type, subtype and reserved bytes therefore come from the input.
        /// </summary>
        public static EAPSIMMessage ParseMessage(EAPRequestResponseMessage message)
        {
            //parse acording to behaviour

            Subtype subtype = (Subtype)message.data[1];
            EAPSIMMessage ret = new EAPSIMMessage(message.code, message.eapType, subtype);

            if (message.code.Equals(Code.Request))
            {
                if (subtype.Equals(Subtype.Start))
                    ret = new EAPRequestStart();
                else if (subtype.Equals(Subtype.Challenge))
                    ret = new EAPRequestChallenge();
                else if (subtype.Equals(Subtype.Notification))
                    ret = new EAPRequestNotification();
                else if (subtype.Equals(Subtype.KeyExchange))
                    ret = new EAPRequestKeyExchange();
            }
            else if (message.code.Equals(Code.Response))
            {
                if (subtype.Equals(Subtype.Start))
                    ret = new EAPResponseStart();
                else if (subtype.Equals(Subtype.Challenge))
                    ret = new EAPResponseChallenge();
                else if (subtype.Equals(Subtype.Notification))
                    ret = new EAPResponseNotification();
                else if (subtype.Equals(Subtype.KeyExchange))
                    ret = new EAPResponseKeyExchange();
            }

            byte[] d = message.data;
            //resize and copy
            Array.Resize<byte>(ref ret.data, d.Length);
            Array.Copy(d, ret.data ,d.Length);

            //copy attributes
            ret.attributes = EAPSIMAttribute.ParseAttributes(ret.typeData);
            return ret;
        }

        private void CalculateMAC_RAND(byte[] key, byte[] rand, byte[] nonce, byte[] lifetime)
        {
            HMACMD5 hmac = new HMACMD5(key);

            byte[] hmacinput = new byte[rand.Length + 20];
            Array.Copy(rand, hmacinput, rand.Length);
            Array.Copy(nonce, 0, hmacinput, rand.Length, 16);
            Array.Copy(lifetime, 0, hmacinput, hmacinput.Length - 4, 4);

            byte[] hash = hmac.ComputeHash(hmacinput);
            Array.Copy(hash, 0, this.data, 4, hash.Length);
        }

        public new string ToString()
        {
            string str = "";
            if (attributes.Length > 0)
            {
                str = "(";
                str += attributes[0].GetAttributeType();
                for (int i = 1; i < attributes.Length; i++)
                {
                    str += ", " + attributes[i].GetAttributeType();
                }
                str += ")";
            }
            return "EAP-" + code + "/" + eapType + "/" + subtype + str;
        }

        /// <summary>
        /// Returns the first attribute of the requested type. When there is none, it returns an
        /// AT_NOT_SET attribute with zeroed content, not null.
        /// </summary>
        public EAPSIMAttribute GetAttribute(EAPSIMAttribute.AttributeType type)
        {
            foreach (EAPSIMAttribute a in attributes)
            {
                if (a.GetAttributeType().Equals(type))
                {
                    return a;
                }
            }
            return new EAPSIMAttribute(AttributeType.AT_NOT_SET, new byte[1024],false);
        }
    }

    

}
