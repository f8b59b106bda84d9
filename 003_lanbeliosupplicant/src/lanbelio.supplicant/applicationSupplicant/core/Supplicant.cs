/*
 * Application entry point and controller that connects the settings store, the form, the SIM
 * client, the EAP communicator and the VPN management client. On startup it reads saved settings.
 * If they are marked as set, it applies the authenticator address and PIN, then opens and verifies
 * the SIM interface, and on success starts the VPN management client through Ready. Otherwise it
 * shows the window so the user can configure it. Settings are copied back by SaveSettings and
 * written to disk only in Exit.
 */
using System;
using System.Windows.Forms;
using lanbelio.supplicant.applicationSupplicant.userInterface;

using log4net;
using log4net.Repository.Hierarchy;
using log4net.Core;
using System.Security.Cryptography;

namespace lanbelio.supplicant.applicationSupplicant.core
{
    public class Supplicant
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Supplicant));

        private static DebugLog logWindow;
        private Communicator communicator;
        private SimClient simSupplicant;
        private SupplicantForm window;
        private VPNManagementClient vpnMgmtClient;

        public User authenticatedUser;
        public bool authenticating = false;
        public bool running = false;

        /// <summary>
        /// WinForms needs a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            logWindow = new DebugLog();
            SupplicantForm window = new SupplicantForm(logWindow);
            Supplicant supplicant = new Supplicant(window); // load settings        
            window.SetSupplicant(supplicant);
            // Runs the message loop with no main form, so it ends only when Exit calls
            // Application.Exit.
            Application.Run();
        }

        public Supplicant(SupplicantForm window)
        {
            this.window = window;
            simSupplicant = new SimClient(this);
            simSupplicant.btInterfaceAddress = global::lanbelio.supplicant.Properties.Settings.Default.btInterfaceAddress;
            simSupplicant.scInterfaceName = global::lanbelio.supplicant.Properties.Settings.Default.scInterfaceName;
            
            String authenticatorAddress =
                global::lanbelio.supplicant.Properties.Settings.Default.authSupplicantAddress;
            int authenticatorPort =
                global::lanbelio.supplicant.Properties.Settings.Default.authSupplicantPort;

            communicator = new Communicator(this);

            // Saved settings are applied only when a previous SaveSettings marked them complete.
            if (Properties.Settings.Default.settingsSet)
            {
                window.DisplayWindow(false);
                // The result is not checked, so an unparsable saved address keeps the
                // communicator's previous endpoint.
                ChangeAuthSupplicant(authenticatorAddress, authenticatorPort.ToString());
                ChangePinCode(Properties.Settings.Default.pinCode);
                bool success = ChangeInterface(Properties.Settings.Default.simCommunication);
                if (success)
                    Ready();
                else
                {
                    // Clearing the flag only in memory means the next start falls back to the
                    // setup window only if Exit later saves settings.
                    Properties.Settings.Default.settingsSet = false;
                    window.DisplayWindow(true);
                }

            }
            else
            {
                window.DisplayWindow(true);
            }
        }

        public SimClient GetSimSupplicant()
        {
            return this.simSupplicant;
        }

        public Communicator GetCommunicator()
        {
            return this.communicator;
        }

        /// <summary>
        /// The flag is set before the PIN check. When the card has not been verified, the method
        /// returns with authenticating still true and no thread started.
        /// </summary>
        public void Authenticate()
        {
            this.authenticating = true;
            if (!simSupplicant.chvVerified)
                return;
            this.communicator.Authenticate(simSupplicant);
        }

        public bool ChangeAuthSupplicant(String address, String port)
        {
            return communicator.ChangeAuthSupplicant(address, port);
        }

        public bool ChangePinCode(String text)
        {
            return simSupplicant.ChangePinCode(text);
        }

        /// <summary>
        /// The steps run in order because each depends on the one before: select the interface,
        /// check it is valid, connect, then verify the PIN. An invalid interface returns false
        /// without an error dialog, while a connect or PIN failure shows one.
        /// </summary>
        public bool ChangeInterface(byte newInterface)
        {
            simSupplicant.ChangeInterface(newInterface);
            bool success = simSupplicant.IsValidInterface();
            if (!success)
                return false;
            success = simSupplicant.Connect();
            if (!success)
            {
                window.Error("There was an error connecting to the SIM Reader.");
                return false;
            }
            success = simSupplicant.VerifyCHV();
            if (!success)
            {
                window.Error("There was an error validating the PIN-code, please verify.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only assigns values in memory and sets settingsSet so the next start takes the automatic
        /// path; nothing is persisted until Exit calls Save.
        /// </summary>
        public void SaveSettings()
        {
            Properties.Settings.Default.pinCode = simSupplicant.GetPinCode();
            Properties.Settings.Default.authSupplicantAddress = communicator.GetAuthSupplicantAddress();
            Properties.Settings.Default.authSupplicantPort = communicator.GetAuthSupplicantPort();
            Properties.Settings.Default.btInterfaceAddress = simSupplicant.btInterfaceAddress;
            Properties.Settings.Default.scInterfaceName = simSupplicant.scInterfaceName;
            Properties.Settings.Default.simCommunication = simSupplicant.currentInterfaceNumber;
            Properties.Settings.Default.settingsSet = true;
        }

        public void AuthenticationComplete(bool success)
        {
            this.authenticating = false;
            string res = "Failed";
            if (success)
                res = "Successful";

            log.Info("Authentication Complete - " + res);
        }

        public void VPNConnected(bool connected)
        {
            window.setConnected(connected);
        }

        public void GenerateTriplet()
        {
            simSupplicant.GenerateTriplet(3);
        }

        /// <summary>
        /// Stores the key as lowercase hex of its MD5 digest. A digest byte 0x0A becomes "0A"
        /// through the X2 format and then "0a", and a 16-byte digest gives 32 characters.
        /// </summary>
        public void AuthenticateUser(String username, byte[] key)
        {
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] checksum = md5.ComputeHash(key);
            string keyHex = "";

            for (int i = 0; i < checksum.Length; i++)
            {
                keyHex += checksum[i].ToString("X2");
            }
            
            // The window is marked authenticated before authenticatedUser is assigned.
            window.setAuthenticated(true);
            authenticatedUser = new User(username, keyHex.ToLower());
        }

        /// <summary>
        /// The running flag ensures only one VPNManagementClient is created and connected, however
        /// many times Ready is called.
        /// </summary>
        public void Ready()
        {
            if (!running)
            {
                vpnMgmtClient = new VPNManagementClient(this);
                vpnMgmtClient.Connect();
                running = true;
            }
        }

        /// <summary>
        /// Settings are saved first, and the VPN client is stopped only if Ready created one. The
        /// authentication thread is aborted before the message loop is ended.
        /// </summary>
        public void Exit()
        {
            Properties.Settings.Default.Save();
            if (vpnMgmtClient != null)
                vpnMgmtClient.Stop();
            this.communicator.Stop();
            Application.Exit();
        }
    }

    /// <summary>
    /// Holds the username and the lowercase hex digest produced by AuthenticateUser.
    /// </summary>
    public class User
    {
        public String username;
        public String key;
        public User(String username, String key)
        {
            this.username = username;
            this.key = key;
        }
    }
}
