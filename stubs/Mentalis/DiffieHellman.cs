// Stand-in for Org.Mentalis.Security.Cryptography's Diffie-Hellman, which no registry serves:
// real Diffie-Hellman on System.Numerics.BigInteger, numbers as big-endian unsigned byte arrays.
using System;
using System.Numerics;
using System.Security.Cryptography;

namespace Org.Mentalis.Security.Cryptography
{
    public class DHParameters
    {
        public byte[] P;
        public byte[] G;
    }

    public abstract class DiffieHellman
    {
        public abstract byte[] CreateKeyExchange();

        public abstract byte[] DecryptKeyExchange(byte[] keyEx);

        public abstract DHParameters ExportParameters(bool includePrivateParameters);
    }

    public class DiffieHellmanManaged : DiffieHellman
    {
        // RFC 2409, 6.2: the second Oakley group, 1024-bit MODP, generator 2
        private const string OakleyGroup2 =
            "FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DD" +
            "EF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7ED" +
            "EE386BFB5A899FA5AE9F24117C4B1FE649286651ECE65381FFFFFFFFFFFFFFFF";

        private BigInteger p;
        private BigInteger g;
        private BigInteger x;
        private int keyLength;

        public DiffieHellmanManaged()
            : this(FromHex(OakleyGroup2), new byte[] { 2 }, 160)
        {
        }

        public DiffieHellmanManaged(byte[] p, byte[] g, int privateKeyBits)
        {
            this.p = ToInteger(p);
            this.g = ToInteger(g);
            keyLength = ToBytes(this.p, 0).Length;

            byte[] random = new byte[(privateKeyBits + 7) / 8 + 1];
            do
            {
                RandomNumberGenerator.Create().GetBytes(random);
                random[random.Length - 1] = 0;
                x = new BigInteger(random);
            } while (x < 2);
        }

        public override byte[] CreateKeyExchange()
        {
            return ToBytes(BigInteger.ModPow(g, x, p), keyLength);
        }

        public override byte[] DecryptKeyExchange(byte[] keyEx)
        {
            return ToBytes(BigInteger.ModPow(ToInteger(keyEx), x, p), keyLength);
        }

        public override DHParameters ExportParameters(bool includePrivateParameters)
        {
            DHParameters parameters = new DHParameters();
            parameters.P = ToBytes(p, 0);
            parameters.G = ToBytes(g, 0);
            return parameters;
        }

        private static byte[] FromHex(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            return bytes;
        }

        private static BigInteger ToInteger(byte[] bigEndian)
        {
            byte[] little = new byte[bigEndian.Length + 1];
            for (int i = 0; i < bigEndian.Length; i++)
                little[i] = bigEndian[bigEndian.Length - 1 - i];
            return new BigInteger(little);
        }

        private static byte[] ToBytes(BigInteger value, int length)
        {
            byte[] little = value.ToByteArray();
            int used = little.Length;
            while (used > 1 && little[used - 1] == 0)
                used--;
            byte[] bigEndian = new byte[Math.Max(used, length)];
            for (int i = 0; i < used; i++)
                bigEndian[bigEndian.Length - 1 - i] = little[i];
            return bigEndian;
        }
    }
}
