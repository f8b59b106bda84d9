using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using eap;
using gsm.datasource;
using lanbelio.supplicant.applicationSupplicant.core;
using lanbelio.supplicant.applicationSupplicant.eapCommunicator;
using lanbelio.supplicant.simSupplicant;
using Org.Mentalis.Security.Cryptography;
using Xunit;

namespace Security.Tests
{
    [Collection("authenticator")]
    public class LoginTests
    {
        private static readonly IPEndPoint authenticator = new IPEndPoint(AuthenticatorProcess.Address, 5746);

        [Fact]
        public void LoginEndsInSuccessWithTheAuthenticatorsKeyAsPassword()
        {
            var log = TestSupplicant.CaptureLog();
            using (TestSupplicant s = new TestSupplicant().Configure())
            {
                s.AddTriplets();
                s.Authenticate();

                Assert.True(TestSupplicant.Logged(log, "Authentication Complete - Successful"));
                User user = s.Supplicant.authenticatedUser;
                Assert.Equal(s.IMSI(), user.username);
                Assert.Equal(TestSupplicant.MD5Hex(AuthenticatorProcess.Query(user.username)), user.key);
            }
        }

        [Fact]
        public void KeyQueryAnswersTheUsersKeyOrOneZeroByte()
        {
            using (TestSupplicant s = new TestSupplicant().Configure())
            {
                s.AddTriplets();
                s.Authenticate();

                byte[] key = AuthenticatorProcess.Query(s.IMSI());
                Assert.Equal(128, key.Length);
                Assert.Equal(s.Supplicant.authenticatedUser.key, TestSupplicant.MD5Hex(key));
            }
            Assert.Equal(new byte[1], AuthenticatorProcess.Query("999999999999999"));
        }

        [Fact]
        public void LoginFailsWhenTheAuthenticatorDoesNotAnswer()
        {
            var log = TestSupplicant.CaptureLog();
            using (UdpClient silent = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (TestSupplicant s = new TestSupplicant().Configure())
            {
                int port = ((IPEndPoint)silent.Client.LocalEndPoint).Port;
                Assert.True(s.Supplicant.ChangeAuthSupplicant("127.0.0.1", port.ToString()));
                s.Authenticate();

                Assert.True(TestSupplicant.Logged(log, "Authentication Complete - Failed"));
            }
        }

        [Fact]
        public void AuthenticatorOutlivesAMalformedDatagramAndFailsAnUnknownIMSIASkippedChallengeAndATamperedMAC()
        {
            using (UdpClient client = new UdpClient())
                client.Send(new byte[] { 2, 1, 0, 4 }, 4, authenticator);

            EAPResponseStart start = new EAPResponseStart();
            start.SetIdentity(new byte[] { 9, 9, 9, 9, 9, 9, 9, 9, 9, 9, 9, 9, 9, 9, 9 });
            start.SetSelectedVersion(1);
            start.GenerateNonce();
            Assert.Equal(Code.Failure, new EapClient(authenticator).Send(start).code);

            using (TestSupplicant s = new TestSupplicant().Configure())
            {
                s.AddTriplets();
                s.Authenticate();
                byte[] imsi;
                s.Supplicant.GetSimSupplicant().GetIMSI(out imsi);
                start = new EAPResponseStart();
                start.SetIdentity(imsi);
                start.SetSelectedVersion(1);
                start.GenerateNonce();
                EAPMessage challenge = new EapClient(authenticator).Send(start);
                Assert.IsType<EAPRequestChallenge>(challenge);

                EAPResponseKeyExchange keyExchange = new EAPResponseKeyExchange();
                keyExchange.SetIdentifier(challenge.GetIdentifier());
                keyExchange.SetKey(new DiffieHellmanManaged().CreateKeyExchange());
                Assert.Equal(Code.Failure, new EapClient(authenticator).Send(keyExchange).code);

                EAPResponseChallenge response = new EAPResponseChallenge();
                response.SetIdentifier(challenge.GetIdentifier());
                response.SetMAC(new byte[20]);
                Assert.Equal(Code.Failure, new EapClient(authenticator).Send(response).code);
            }
        }

        [Fact]
        public void SIMCommandsCarryTheWholePINAndTheRANDsLength()
        {
            byte[] verify = ApduCommands.VerifyCHV(1, "123456".ToCharArray()).GenerateBytes();
            Assert.Equal(new byte[] { 0x31, 0x32, 0x33, 0x34, 0x35, 0x36, 0xFF, 0xFF }, verify.Skip(5).ToArray());
            Assert.Equal(16, ApduCommands.RunGSMAlgorithm(new byte[16]).GenerateBytes()[4]);
        }

        [Fact]
        public void GetIMSIDecodesTheDummySIMsEFIMSI()
        {
            var log = TestSupplicant.CaptureLog();
            SimClient client = new SimClient(new DummyInterface(), null);
            byte[] imsi;

            Assert.True(client.GetIMSI(out imsi));
            Assert.Equal(15, imsi.Length);
            Assert.True(TestSupplicant.Logged(log, "IMSI: " + Utility.HexEncoding.IMSIConvert(imsi)));
        }

        [Fact]
        public void TripletSourceHandsOutTripletsInFileOrderAndMatchesOnlyStoredRANDs()
        {
            byte[] a = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 0, 1, 2, 3, 4, 5 }, b = { 5, 4, 3, 2, 1, 0, 9, 8, 7, 6, 5, 4, 3, 2, 1 };
            TripletSource source = new TripletSource();
            source.AddTriplet(a, new byte[16], new byte[] { 1, 1, 1, 1 }, new byte[8]);
            source.AddTriplet(b, new byte[16], new byte[] { 2, 2, 2, 2 }, new byte[8]);
            byte[] rand = new byte[16];
            rand[0] = 1;
            source.AddTriplet(a, rand, new byte[] { 3, 3, 3, 3 }, new byte[8]);
            source.Write();

            source = new TripletSource();
            Assert.True(source.ValidateIMSI(b));
            byte[] r, sres, kc;
            source.ReadTriplet(a, out r, out sres, out kc);
            Assert.Equal(new byte[] { 1, 1, 1, 1 }, sres);
            source.ReadTriplet(a, out r, out sres, out kc);
            Assert.Equal(new byte[] { 3, 3, 3, 3 }, sres);
            source.ReadTriplet(a, out r, out sres, out kc);
            Assert.Equal(new byte[] { 1, 1, 1, 1 }, sres);

            sres = kc = null;
            Assert.True(source.GetSRES(a, rand, ref sres, ref kc));
            Assert.Equal(new byte[] { 3, 3, 3, 3 }, sres);
            rand[0] = 2;
            Assert.False(source.GetSRES(a, rand, ref sres, ref kc));
        }
    }
}
