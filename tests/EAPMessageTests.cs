using System;
using eap;
using Org.Mentalis.Security.Cryptography;
using Xunit;

namespace Security.Tests
{
    public class EAPMessageTests
    {
        private static T RoundTrip<T>(EAPMessage message) where T : EAPMessage
        {
            message.SetIdentifier(42);
            EAPMessage parsed = EAPMessage.ParseBytes(message.GetBytes());
            Assert.IsType<T>(parsed);
            Assert.Equal(message.code, parsed.code);
            Assert.Equal(42, parsed.GetIdentifier());
            Assert.Equal(message.GetBytes(), parsed.GetBytes());
            return (T)parsed;
        }

        private static byte[] Bytes(int length, byte seed)
        {
            byte[] b = new byte[length];
            for (int i = 0; i < length; i++)
                b[i] = (byte)(seed + i);
            return b;
        }

        [Fact]
        public void EachMessageTypeComesBackFromParseBytesWithItsValuesInNetworkByteOrder()
        {
            EAPRequestStart requestStart = new EAPRequestStart();
            requestStart.SetVersions(new short[] { 1, 2 });
            Assert.Equal(new byte[] { 15, 2, 0, 4, 0, 1, 0, 2 }, requestStart.GetAttribute(EAPSIMAttribute.AttributeType.AT_VERSION_LIST).GetBytes());
            Assert.Equal(new short[] { 1, 2 }, RoundTrip<EAPRequestStart>(requestStart).GetVersions());

            EAPResponseStart responseStart = new EAPResponseStart();
            responseStart.SetIdentity(Bytes(15, 1));
            responseStart.SetSelectedVersion(1);
            byte[] nonce = responseStart.GenerateNonce();
            Assert.Equal(new byte[] { 16, 1, 0, 1 }, responseStart.GetAttribute(EAPSIMAttribute.AttributeType.AT_SELECTED_VERSION).GetBytes());
            EAPResponseStart rs = RoundTrip<EAPResponseStart>(responseStart);
            Assert.Equal(Bytes(15, 1), rs.GetIdentity());
            Assert.Equal(1, rs.GetSelectedVersion());
            Assert.Equal(nonce, rs.GetNonce());

            EAPRequestChallenge requestChallenge = new EAPRequestChallenge();
            requestChallenge.SetRAND(Bytes(48, 3));
            requestChallenge.SetIV(Bytes(16, 4));
            requestChallenge.SetEncryptedData(Bytes(32, 5));
            requestChallenge.SetNextPseudonym(Bytes(7, 6));
            requestChallenge.SetMAC(Bytes(20, 7));
            EAPRequestChallenge rc = RoundTrip<EAPRequestChallenge>(requestChallenge);
            Assert.Equal(Bytes(48, 3), rc.GetRand());
            Assert.Equal(Bytes(16, 4), rc.GetIV());
            Assert.Equal(Bytes(32, 5), rc.GetEncryptedData());
            Assert.Equal(Bytes(7, 6), rc.GetNextPseudonym());
            Assert.Equal(Bytes(20, 7), rc.GetMAC());

            EAPResponseChallenge responseChallenge = new EAPResponseChallenge();
            responseChallenge.SetMAC(Bytes(20, 8));
            Assert.Equal(Bytes(20, 8), RoundTrip<EAPResponseChallenge>(responseChallenge).GetMAC());

            EAPRequestNotification requestNotification = new EAPRequestNotification();
            requestNotification.SetIV(Bytes(16, 9));
            requestNotification.SetEncryptedData(Bytes(16, 10));
            requestNotification.SetMAC(Bytes(20, 11));
            requestNotification.SetCounter(7);
            requestNotification.SetNotification(new byte[] { 0x40, 0x00 });
            Assert.Equal(new byte[] { 19, 1, 0, 7 }, requestNotification.GetAttribute(EAPSIMAttribute.AttributeType.AT_COUNTER).GetBytes());
            EAPRequestNotification rn = RoundTrip<EAPRequestNotification>(requestNotification);
            Assert.Equal(Bytes(16, 9), rn.GetIV());
            Assert.Equal(Bytes(16, 10), rn.GetEncryptedData());
            Assert.Equal(Bytes(20, 11), rn.GetMAC());
            Assert.Equal(7, rn.GetCounter());
            Assert.Equal(new byte[] { 0x40, 0x00 }, rn.GetNotification());

            EAPResponseNotification responseNotification = new EAPResponseNotification();
            responseNotification.SetErrorCode(new byte[] { 0, 1 });
            Assert.Equal(new byte[] { 0, 1 }, RoundTrip<EAPResponseNotification>(responseNotification).GetErrorCode());

            DiffieHellman dh = new DiffieHellmanManaged();
            DHParameters p = dh.ExportParameters(false);
            byte[] key = dh.CreateKeyExchange();
            EAPRequestKeyExchange requestKey = new EAPRequestKeyExchange();
            requestKey.SetKeyattributes(key, p);
            EAPRequestKeyExchange rk = RoundTrip<EAPRequestKeyExchange>(requestKey);
            Assert.Equal(p.P, rk.GetKeyParameters().P);
            Assert.Equal(p.G, rk.GetKeyParameters().G);
            Assert.Equal(key, rk.GetKey());

            EAPResponseKeyExchange responseKey = new EAPResponseKeyExchange();
            responseKey.SetKey(key);
            Assert.Equal(key, RoundTrip<EAPResponseKeyExchange>(responseKey).GetKey());

            RoundTrip<EAPSuccessFailureMessage>(new EAPSuccessFailureMessage(Code.Success));
            Assert.Equal(Code.Failure, RoundTrip<EAPSuccessFailureMessage>(new EAPSuccessFailureMessage(Code.Failure)).code);
        }
    }
}
