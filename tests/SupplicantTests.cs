using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using gsm.datasource;
using lanbelio.supplicant.Properties;
using Xunit;

namespace Security.Tests
{
    [Collection("authenticator")]
    public class SupplicantTests
    {
        private const string Request = ">PASSWORD:Need 'Auth' username/password\r\n";

        private static string[] PasswordRequest(TestSupplicant s, bool resetFirst = false)
        {
            TcpListener vpnClient = new TcpListener(IPAddress.Loopback, 4593);
            vpnClient.Start();
            try
            {
                s.Supplicant.Ready();
                if (resetFirst)
                {
                    // A VPN client that asks for the password and dies at once
                    TcpClient reset = vpnClient.AcceptTcpClient();
                    reset.GetStream().Write(Encoding.ASCII.GetBytes(Request), 0, Request.Length);
                    reset.LingerState = new LingerOption(true, 0);
                    reset.Close();
                    Assert.True(SpinWait.SpinUntil(vpnClient.Pending, 20000));
                }
                using (TcpClient management = vpnClient.AcceptTcpClient())
                {
                    management.ReceiveTimeout = 30000;
                    StreamReader reader = new StreamReader(management.GetStream());
                    StreamWriter writer = new StreamWriter(management.GetStream());
                    writer.Write(Request);
                    writer.Flush();
                    string first = reader.ReadLine();
                    if (first == "signal SIGHUP")
                        return new string[] { first };
                    return new string[] { first, reader.ReadLine() };
                }
            }
            finally
            {
                vpnClient.Stop();
            }
        }

        [Fact]
        public void VPNClientGetsCredentialsAfterLoginOnAReconnectAfterAResetAndSIGHUPWhenItFails()
        {
            using (TestSupplicant s = new TestSupplicant().Configure())
            {
                s.AddTriplets();
                string[] lines = PasswordRequest(s, true);
                Assert.Equal("username \"Auth\" " + s.IMSI(), lines[0]);
                Assert.Equal("password \"Auth\" " + s.Supplicant.authenticatedUser.key, lines[1]);
            }
            using (TestSupplicant s = new TestSupplicant().Configure())
            {
                Assert.Equal(new string[] { "signal SIGHUP" }, PasswordRequest(s));
            }
        }

        [Fact]
        public void OKSavesTheSettingsAndGoesReady()
        {
            using (TestSupplicant s = new TestSupplicant().Configure())
            {
                s.Supplicant.Ready();

                Assert.True(s.Supplicant.running);
                Assert.Equal(AuthenticatorProcess.Address.ToString(), Settings.Default.authSupplicantAddress);
                Assert.Equal(5746, Settings.Default.authSupplicantPort);
                Assert.Equal("1234", Settings.Default.pinCode);
                Assert.Equal(2, Settings.Default.simCommunication);
                Assert.True(Settings.Default.settingsSet);
            }
        }

        [Fact]
        public void ExitSavesTheSettingsAndTheNextStartGoesReadyHidden()
        {
            new TestSupplicant().Configure().Dispose();
            Settings.Default.pinCode = "";
            Settings.Default.Reload();
            Assert.Equal("1234", Settings.Default.pinCode);

            using (TestSupplicant s = new TestSupplicant(false))
            {
                Assert.True(s.Supplicant.running);
                Assert.False(s.Window.Visible);
                Assert.Equal(AuthenticatorProcess.Address.ToString(), s.Supplicant.GetCommunicator().GetAuthSupplicantAddress());
                Assert.Equal(2, s.Supplicant.GetSimSupplicant().currentInterfaceNumber);
                Assert.True(s.Supplicant.GetSimSupplicant().chvVerified);
            }
        }

        [Fact]
        public void ChangeAuthSupplicantAndChangePinCodeRefuseWhatDoesNotParse()
        {
            using (TestSupplicant s = new TestSupplicant())
            {
                Assert.False(s.Supplicant.ChangeAuthSupplicant("authenticator", "5746"));
                Assert.False(s.Supplicant.ChangeAuthSupplicant("127.0.0.1", "port"));
                Assert.False(s.Supplicant.ChangePinCode("12a4"));
                Assert.False(s.Supplicant.ChangePinCode(""));
            }
        }

        [Fact]
        public void CancellingTheBluetoothDeviceDialogChoosesNoDevice()
        {
            Assert.Null(lanbelio.supplicant.simSupplicant.bluetooth.BluetoothInterface.SelectInterface());
        }

        [Fact]
        public void GenerateTripletWritesTripletsThatTheDummySIMAnswers()
        {
            using (TestSupplicant s = new TestSupplicant().Configure())
            {
                bool generated = false;
                Thread generate = new Thread(() => generated = s.Supplicant.GetSimSupplicant().GenerateTriplet(3));
                generate.Start();
                Form box = null;
                for (int i = 0; i < 100 && box == null; i++)
                {
                    Thread.Sleep(100);
                    foreach (Form f in Application.OpenForms)
                        if (f.Text == "Triplets Generated")
                            box = f;
                }
                Assert.NotNull(box);
                box.Invoke(new MethodInvoker(box.Close));
                Assert.True(generate.Join(5000));
                Assert.True(generated);

                byte[] imsi, rand, sres, kc, simSres, simKc;
                s.Supplicant.GetSimSupplicant().GetIMSI(out imsi);
                TripletSource source = new TripletSource();
                for (int i = 0; i < 3; i++)
                {
                    Assert.True(source.ReadTriplet(imsi, out rand, out sres, out kc));
                    Assert.True(s.Supplicant.GetSimSupplicant().CalculateSRES(rand, out simSres, out simKc));
                    Assert.Equal(sres, simSres);
                    Assert.Equal(kc, simKc);
                }
            }
        }
    }
}
