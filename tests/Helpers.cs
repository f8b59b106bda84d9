using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Threading;
using gsm.datasource;
using lanbelio.supplicant.applicationSupplicant.core;
using lanbelio.supplicant.applicationSupplicant.userInterface;
using log4net.Appender;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>
    /// The built authenticator, run as its own process in the test folder, so that it shares
    /// database/Triplets.xml with the tests; its listening threads never end, so it is killed afterwards.
    /// </summary>
    public class AuthenticatorProcess : IDisposable
    {
        public static readonly IPAddress Address =
            Dns.GetHostEntry(Dns.GetHostName()).AddressList.First(a => a.AddressFamily == AddressFamily.InterNetwork);

        private readonly Process process;

        public AuthenticatorProcess()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            if (Directory.Exists(Path.Combine(folder, "database")))
                Directory.Delete(Path.Combine(folder, "database"), true);
            ProcessStartInfo start = new ProcessStartInfo("mono", "authenticator.exe");
            start.WorkingDirectory = folder;
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            process = Process.Start(start);
            process.OutputDataReceived += (sender, e) => { };
            process.BeginOutputReadLine();
            for (int i = 0; i < 50 && Query("") == null; i++)
                Thread.Sleep(200);
        }

        /// <summary>
        /// Asks the key query port for a user's key; null when nothing answers
        /// </summary>
        public static byte[] Query(string user)
        {
            using (UdpClient client = new UdpClient())
            {
                client.Client.ReceiveTimeout = 1000;
                IPEndPoint endPoint = new IPEndPoint(Address, 5747);
                byte[] name = System.Text.Encoding.ASCII.GetBytes(user);
                client.Send(name, name.Length, endPoint);
                try
                {
                    return client.Receive(ref endPoint);
                }
                catch (SocketException)
                {
                    return null;
                }
            }
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }

    [CollectionDefinition("authenticator")]
    public class AuthenticatorCollection : ICollectionFixture<AuthenticatorProcess>
    {
    }

    /// <summary>
    /// A supplicant joined as Supplicant.Main joins it, ended as its Exit menu item ends it
    /// </summary>
    public class TestSupplicant : IDisposable
    {
        public readonly DebugLog LogWindow = new DebugLog();
        public readonly SupplicantForm Window;
        public readonly Supplicant Supplicant;

        public TestSupplicant(bool firstStart = true)
        {
            if (firstStart)
                lanbelio.supplicant.Properties.Settings.Default.settingsSet = false;
            Window = new SupplicantForm(LogWindow);
            Supplicant = new Supplicant(Window);
            Window.SetSupplicant(Supplicant);
        }

        /// <summary>
        /// OK in the settings window with the authenticator's address, PIN 1234 and the dummy SIM
        /// </summary>
        public TestSupplicant Configure()
        {
            Assert.True(Supplicant.ChangeAuthSupplicant(AuthenticatorProcess.Address.ToString(), "5746"));
            Assert.True(Supplicant.ChangePinCode("1234"));
            Assert.True(Supplicant.ChangeInterface(2));
            Supplicant.SaveSettings();
            return this;
        }

        public string IMSI()
        {
            byte[] imsi;
            Assert.True(Supplicant.GetSimSupplicant().GetIMSI(out imsi));
            return Utility.HexEncoding.IMSIConvert(imsi);
        }

        /// <summary>
        /// Stores three triplets for this SIM's IMSI, as GenerateTriplets and the copy to the authenticator do
        /// </summary>
        public void AddTriplets()
        {
            byte[] imsi;
            Supplicant.GetSimSupplicant().GetIMSI(out imsi);
            TripletSource source = new TripletSource();
            Random random = new Random();
            for (int i = 0; i < 3; i++)
            {
                byte[] rand = new byte[16], sres = new byte[4], kc = new byte[8];
                random.NextBytes(rand);
                random.NextBytes(sres);
                random.NextBytes(kc);
                source.AddTriplet(imsi, rand, sres, kc);
            }
            source.Write();
        }

        public void Authenticate()
        {
            Supplicant.Authenticate();
            Assert.True(Supplicant.GetCommunicator().communicatorThread.Join(TimeSpan.FromSeconds(20)));
        }

        public void Dispose()
        {
            Window.Dispose();
            LogWindow.Shutdown();
            Supplicant.Exit();
        }

        public static MemoryAppender CaptureLog()
        {
            MemoryAppender appender = new MemoryAppender();
            log4net.Config.BasicConfigurator.Configure(appender);
            return appender;
        }

        public static bool Logged(MemoryAppender appender, string text)
        {
            return appender.GetEvents().Any(e => e.RenderedMessage.Contains(text));
        }

        public static string MD5Hex(byte[] key)
        {
            return BitConverter.ToString(MD5.Create().ComputeHash(key)).Replace("-", "").ToLower();
        }
    }
}
