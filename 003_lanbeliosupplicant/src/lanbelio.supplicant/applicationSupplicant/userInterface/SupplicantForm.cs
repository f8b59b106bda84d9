/*
 * Settings dialog plus tray icon for the supplicant. The tray menu opens the dialog, the log
 * window, debug actions and Exit, while closing the dialog only hides it. OK hands the address,
 * port and PIN to the Supplicant for validation, checks that the chosen SIM interface has a
 * device, then records the choice as 0 (smart card), 1 (Bluetooth) or 2 (dummy) and calls Ready;
 * Cancel reloads the saved values from Settings.Default. SetSupplicant must be called before any
 * handler that uses the supplicant runs, and setAuthenticated and setConnected pick the tray icon
 * from the two states.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using lanbelio.supplicant.applicationSupplicant.core;
using lanbelio.supplicant.simSupplicant;
using lanbelio.supplicant;
using lanbelio.supplicant.Properties;
using log4net;
using System.Timers;

namespace lanbelio.supplicant.applicationSupplicant.userInterface
{
    public class SupplicantForm : System.Windows.Forms.Form
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SupplicantForm));

        #region Declarations
        private DebugLog logWindow;
        /// <summary>
        /// Remembered by setAuthenticated so that setConnected(false) can restore the right icon.
        /// </summary>
        private bool authenticated = false;
        private MenuItem menuItem6;
        private MenuItem menuItem7;
        private RadioButton rbDummy;
        private NotifyIcon s_TrayIcon;
        private ContextMenu ctxMenu;
        /// <summary>
        /// Null until SetSupplicant is called.
        /// </summary>
        private Supplicant supplicant;
        private System.ComponentModel.IContainer components;
        private MenuItem menuItem1;
        private MenuItem menuItem2;
        private MenuItem menuItem3;
        private MenuItem menuItem4;
        private MenuItem menuItem5;
        private System.Windows.Forms.GroupBox gbAuthSupplicant;
        private System.Windows.Forms.Label lblIpAddress;
        private System.Windows.Forms.TextBox txtAuthSupplicantAddress;
        private System.Windows.Forms.GroupBox gbSim;
        private System.Windows.Forms.Button cmdSelectDevice;
        private System.Windows.Forms.RadioButton rbBluetooth;
        private System.Windows.Forms.RadioButton rbSmartCardReader;
        private System.Windows.Forms.Label lblSimCommunication;
        private System.Windows.Forms.TextBox txtPinCode; 
        private System.Windows.Forms.Label lblPort;
        private System.Windows.Forms.Button cmdOK;
        private System.Windows.Forms.Button cmdCancel;
        private System.Windows.Forms.TextBox txtAuthSupplicantPort;
        private System.Windows.Forms.Label lblPinCode;
        #endregion

        public SupplicantForm(DebugLog logwindow)
        {
            InitializeComponent();
            logWindow = logwindow;
            this.Closing += new System.ComponentModel.CancelEventHandler(SupplicantForm_Closing);
            // RefreshFields reads only Settings.Default and the interface availability checks, so
            // it can run before a supplicant is set.
            RefreshFields();
        }

        public void SetSupplicant(Supplicant supplicant)
        {
            this.supplicant = supplicant;
        }

        #region Visual Component Designer generated code
        /// <summary>
        /// Builds the controls; the tray menu order is Settings, Log Window, Debug (Authenticate,
        /// GenerateTriplets), a "-" separator and Exit. The tray icon is made visible here, so it
        /// appears as soon as the form is constructed, even while the form itself is hidden.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SupplicantForm));
            this.s_TrayIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.ctxMenu = new System.Windows.Forms.ContextMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.menuItem7 = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.gbAuthSupplicant = new System.Windows.Forms.GroupBox();
            this.txtAuthSupplicantPort = new System.Windows.Forms.TextBox();
            this.lblPort = new System.Windows.Forms.Label();
            this.txtAuthSupplicantAddress = new System.Windows.Forms.TextBox();
            this.lblIpAddress = new System.Windows.Forms.Label();
            this.gbSim = new System.Windows.Forms.GroupBox();
            this.cmdSelectDevice = new System.Windows.Forms.Button();
            this.rbBluetooth = new System.Windows.Forms.RadioButton();
            this.rbSmartCardReader = new System.Windows.Forms.RadioButton();
            this.lblSimCommunication = new System.Windows.Forms.Label();
            this.lblPinCode = new System.Windows.Forms.Label();
            this.txtPinCode = new System.Windows.Forms.TextBox();
            this.cmdOK = new System.Windows.Forms.Button();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.rbDummy = new System.Windows.Forms.RadioButton();
            this.gbAuthSupplicant.SuspendLayout();
            this.gbSim.SuspendLayout();
            this.SuspendLayout();
            // 
            // s_TrayIcon
            // 
            this.s_TrayIcon.ContextMenu = this.ctxMenu;
            this.s_TrayIcon.Icon = global::lanbelio.supplicant.Properties.Resources.client;
            this.s_TrayIcon.Text = "Tool Tip";
            this.s_TrayIcon.Visible = true;
            this.s_TrayIcon.DoubleClick += new System.EventHandler(this.s_TrayIcon_DoubleClick);
            // 
            // ctxMenu
            // 
            this.ctxMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem1,
            this.menuItem2,
            this.menuItem6,
            this.menuItem3,
            this.menuItem4});
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 0;
            this.menuItem1.Text = "Settings";
            this.menuItem1.Click += new System.EventHandler(this.OpenWindow);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 1;
            this.menuItem2.Text = "Log Window";
            this.menuItem2.Click += new System.EventHandler(this.DisplayLogWindow);
            // 
            // menuItem6
            // 
            this.menuItem6.Index = 2;
            this.menuItem6.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem5,
            this.menuItem7});
            this.menuItem6.Text = "Debug";
            // 
            // menuItem5
            // 
            this.menuItem5.Index = 0;
            this.menuItem5.Text = "Authenticate";
            this.menuItem5.Click += new System.EventHandler(this.Authenticate);
            // 
            // menuItem7
            // 
            this.menuItem7.Index = 1;
            this.menuItem7.Text = "GenerateTriplets";
            this.menuItem7.Click += new System.EventHandler(this.GenerateTriplets);
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 3;
            this.menuItem3.Text = "-";
            // 
            // menuItem4
            // 
            this.menuItem4.Index = 4;
            this.menuItem4.Text = "Exit";
            this.menuItem4.Click += new System.EventHandler(this.CloseApplication);
            //
            // gbAuthSupplicant
            // 
            this.gbAuthSupplicant.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.txtAuthSupplicantPort,
            this.lblPort,
            this.txtAuthSupplicantAddress,
            this.lblIpAddress});
            this.gbAuthSupplicant.Location = new System.Drawing.Point(12, 12);
            this.gbAuthSupplicant.Name = "gbAuthSupplicant";
            this.gbAuthSupplicant.Size = new System.Drawing.Size(270, 54);
            this.gbAuthSupplicant.TabIndex = 11;
            this.gbAuthSupplicant.TabStop = false;
            this.gbAuthSupplicant.Text = "Authentication Supplicant";
            // 
            // txtAuthSupplicantPort
            // 
            this.txtAuthSupplicantPort.Location = new System.Drawing.Point(215, 19);
            this.txtAuthSupplicantPort.Name = "txtAuthSupplicantPort";
            this.txtAuthSupplicantPort.Size = new System.Drawing.Size(37, 20);
            this.txtAuthSupplicantPort.TabIndex = 3;
            this.txtAuthSupplicantPort.TextChanged += new System.EventHandler(this.inputChanged);
            //
            // lblPort
            //
            this.lblPort.AutoSize = true;
            this.lblPort.Location = new System.Drawing.Point(180, 22);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new System.Drawing.Size(29, 13);
            this.lblPort.TabIndex = 2;
            this.lblPort.Text = "Port:";
            // 
            // txtAuthSupplicantAddress
            // 
            this.txtAuthSupplicantAddress.Location = new System.Drawing.Point(74, 19);
            this.txtAuthSupplicantAddress.Name = "txtAuthSupplicantAddress";
            this.txtAuthSupplicantAddress.Size = new System.Drawing.Size(100, 20);
            this.txtAuthSupplicantAddress.TabIndex = 1;
            this.txtAuthSupplicantAddress.TextChanged += new System.EventHandler(this.inputChanged);
            //
            // lblIpAddress
            //
            this.lblIpAddress.AutoSize = true;
            this.lblIpAddress.Location = new System.Drawing.Point(7, 22);
            this.lblIpAddress.Name = "lblIpAddress";
            this.lblIpAddress.Size = new System.Drawing.Size(61, 13);
            this.lblIpAddress.TabIndex = 0;
            this.lblIpAddress.Text = "IP Address:";
            // 
            // gbSim
            // 
            this.gbSim.Controls.AddRange(new System.Windows.Forms.Control[] {
            cmdSelectDevice,  
            rbDummy,
            rbBluetooth,
            rbSmartCardReader,
            lblSimCommunication,
            lblPinCode,
            txtPinCode});
            this.gbSim.Location = new System.Drawing.Point(12, 72);
            this.gbSim.Name = "gbSim";
            this.gbSim.Size = new System.Drawing.Size(270, 141);
            this.gbSim.TabIndex = 12;
            this.gbSim.TabStop = false;
            this.gbSim.Text = "SIM Card Settings";
            // 
            // cmdSelectDevice
            // 
            this.cmdSelectDevice.Location = new System.Drawing.Point(156, 75);
            this.cmdSelectDevice.Name = "cmdSelectDevice";
            this.cmdSelectDevice.Size = new System.Drawing.Size(96, 23);
            this.cmdSelectDevice.TabIndex = 5;
            this.cmdSelectDevice.Text = "Select &Device..";
            this.cmdSelectDevice.UseVisualStyleBackColor = true;
            this.cmdSelectDevice.Click += new System.EventHandler(this.cmdSelectDevice_Click);
            // 
            // rbBluetooth
            // 
            this.rbBluetooth.AutoSize = true;
            this.rbBluetooth.Location = new System.Drawing.Point(28, 86);
            this.rbBluetooth.Name = "rbBluetooth";
            this.rbBluetooth.Size = new System.Drawing.Size(70, 17);
            this.rbBluetooth.TabIndex = 4;
            this.rbBluetooth.TabStop = true;
            this.rbBluetooth.Text = "Bluetooth";
            this.rbBluetooth.UseVisualStyleBackColor = true;
            this.rbBluetooth.CheckedChanged += new System.EventHandler(this.inputChanged);
            // 
            // rbSmartCardReader
            // 
            this.rbSmartCardReader.AutoSize = true;
            this.rbSmartCardReader.Location = new System.Drawing.Point(28, 69);
            this.rbSmartCardReader.Name = "rbSmartCardReader";
            this.rbSmartCardReader.Size = new System.Drawing.Size(115, 17);
            this.rbSmartCardReader.TabIndex = 3;
            this.rbSmartCardReader.TabStop = true;
            this.rbSmartCardReader.Text = "Smart Card Reader";
            this.rbSmartCardReader.UseVisualStyleBackColor = true;
            this.rbSmartCardReader.CheckedChanged += new System.EventHandler(this.inputChanged);
            // 
            // lblSimCommunication
            // 
            this.lblSimCommunication.AutoSize = true;
            this.lblSimCommunication.Location = new System.Drawing.Point(7, 53);
            this.lblSimCommunication.Name = "lblSimCommunication";
            this.lblSimCommunication.Size = new System.Drawing.Size(124, 13);
            this.lblSimCommunication.TabIndex = 2;
            this.lblSimCommunication.Text = "Sim Card Communication";
            //
            // lblPinCode
            this.lblPinCode.AutoSize = true;
            this.lblPinCode.Location = new System.Drawing.Point(7, 22);
            this.lblPinCode.Name = "lblPinCode";
            this.lblPinCode.Size = new System.Drawing.Size(56, 13);
            this.lblPinCode.TabIndex = 0;
            this.lblPinCode.Text = "PIN Code:";
            // 
            // txtPinCode
            // 
            this.txtPinCode.Location = new System.Drawing.Point(74, 19);
            this.txtPinCode.Name = "txtPinCode";
            this.txtPinCode.Size = new System.Drawing.Size(51, 20);
            this.txtPinCode.TabIndex = 1;
            this.txtPinCode.TextChanged += new System.EventHandler(this.inputChanged);
            // 
            // cmdOK
            // 
            this.cmdOK.Location = new System.Drawing.Point(127, 219);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new System.Drawing.Size(75, 23);
            this.cmdOK.TabIndex = 13;
            this.cmdOK.Text = "&Ok";
            this.cmdOK.UseVisualStyleBackColor = true;
            this.cmdOK.Click += new System.EventHandler(this.cmdOK_Click);
            // 
            // cmdCancel
            // 
            this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdCancel.Location = new System.Drawing.Point(208, 219);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(75, 23);
            this.cmdCancel.TabIndex = 14;
            this.cmdCancel.Text = "&Cancel";
            this.cmdCancel.UseVisualStyleBackColor = true;
            this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            // 
            // rbDummy
            // 
            this.rbDummy.AutoSize = true;
            this.rbDummy.Location = new System.Drawing.Point(28, 103);
            this.rbDummy.Name = "rbDummy";
            this.rbDummy.Size = new System.Drawing.Size(105, 17);
            this.rbDummy.TabIndex = 4;
            this.rbDummy.TabStop = true;
            this.rbDummy.Text = "Dummy Interface";
            this.rbDummy.UseVisualStyleBackColor = true;
            this.rbDummy.CheckedChanged += new System.EventHandler(this.inputChanged);
            // 
            // SupplicantForm
            // 
            this.ClientSize = new System.Drawing.Size(295, 254);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.cmdOK);
            this.Controls.Add(this.gbSim);
            this.Controls.Add(this.gbAuthSupplicant);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SupplicantForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Supplicant Settings";
            this.gbAuthSupplicant.ResumeLayout(false);
            this.gbAuthSupplicant.PerformLayout();
            this.gbSim.ResumeLayout(false);
            this.gbSim.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        #region Events
        private void OpenWindow(object sender, EventArgs e)
        {
            log.Debug("Displaying main window.");
            this.Visible = true;

        }

        void DisplayLogWindow(object sender, EventArgs e) {
            logWindow.Visible = true;
        }

        /// <summary>
        /// Debug menu entry; starts authentication directly through the supplicant.
        /// </summary>
        void Authenticate(object sender, EventArgs e) {
            supplicant.Authenticate();
        }

        /// <summary>
        /// Closes the application
        /// </summary>
        private void CloseApplication(object sender, System.EventArgs e)
        {
            // The tray icon is hidden before disposal so it is not left showing; the log window is
            // shut down and the supplicant's Exit runs last.
            s_TrayIcon.Visible = false;
            Dispose();
            logWindow.Shutdown();
            supplicant.Exit();
        }

        /// <summary>
        /// Changes window visibility
        /// </summary>
        /// <param name="show"></param>
        public void DisplayWindow(bool show)
        {
            // Does nothing when the window is already in the requested state; the taskbar button
            // follows visibility.
            if (show.Equals(Visible)) return;
            this.ShowInTaskbar = show;
            this.Visible = show;
        }

        /// <summary>
        /// Hides the window instead of closing it
        /// </summary>
        private void SupplicantForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            DisplayWindow(false);
            // Cancelling keeps the form alive, so the close box only hides it; the application
            // ends only through CloseApplication.
            e.Cancel = true;
        }

        /// <summary>
        /// Disables the 'Select Device..' button when 'Dummy Interface' is selected
        /// </summary>
        private void inputChanged(object sender, System.EventArgs e)
        {
            // Wired to the text boxes and all three radio buttons, but only the dummy radio's
            // state matters here.
            cmdSelectDevice.Enabled = !rbDummy.Checked;
        }

        /// <summary>
        /// Shows the window when the application icon is double clicked
        /// </summary>
        private void s_TrayIcon_DoubleClick(object sender, EventArgs e)
        {
            DisplayWindow(true);
        }
        
        /// <summary>
        /// Sets the new settings
        /// </summary>
        private void cmdOK_Click(object sender, EventArgs e)
        {
            // The window hides first and is shown again on any validation failure.
            DisplayWindow(false);

            // Both changes are attempted before either result is looked at, so ChangePinCode runs
            // even when the address is invalid; an address error is reported ahead of a PIN error.
            bool addrValid =
            supplicant.ChangeAuthSupplicant(txtAuthSupplicantAddress.Text, txtAuthSupplicantPort.Text);
            bool pincodeValid = supplicant.ChangePinCode(txtPinCode.Text);
            if (!addrValid)
            {
                log.Error("Authsupplicant address/port invalid.");
                MessageBox.Show("Verify the Authentication Supplicant address",
                     "Error parsing address", MessageBoxButtons.OK, MessageBoxIcon.Error);
                DisplayWindow(true);
                txtAuthSupplicantAddress.Focus();
            }
            else if (!pincodeValid)
            {
                log.Error("Pincode format invalid.");
                MessageBox.Show("Verify the format of the Pin Code",
                     "Error setting Pin Code", MessageBoxButtons.OK, MessageBoxIcon.Error);
                DisplayWindow(true);
                txtPinCode.Focus();
            } else {
                // A hardware interface counts only when its radio is checked and a device name or
                // address has already been chosen through Select Device; the dummy interface needs
                // none. For example, Bluetooth checked with an empty btInterfaceAddress brings up
                // the "No SIM interface" message and reopens the window.
                bool scInterfaceNameValid = rbSmartCardReader.Checked && !supplicant.GetSimSupplicant().scInterfaceName.Equals("");
                bool btInterfaceAddressValid = rbBluetooth.Checked && !supplicant.GetSimSupplicant().btInterfaceAddress.Equals("");
                if (!(rbDummy.Checked || scInterfaceNameValid || btInterfaceAddressValid))
                {
                    MessageBox.Show("Please choose a SIM interface", "No SIM interface",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    DisplayWindow(true);
                }
                else
                {

                    // Interface numbers 0, 1 and 2 match the simCommunication values that
                    // RefreshFields reads back.
                    if (rbSmartCardReader.Checked) supplicant.ChangeInterface(0); 
                    else if (rbBluetooth.Checked) supplicant.ChangeInterface(1);
                    else if (rbDummy.Checked) supplicant.ChangeInterface(2);
                    
                    supplicant.SaveSettings(); 
                    if (rbSmartCardReader.Checked)
                        Settings.Default.simCommunication = 0;
                    else if (rbBluetooth.Checked)
                        Settings.Default.simCommunication = 1;
                    else if (rbDummy.Checked)
                        Settings.Default.simCommunication = 2;
                    // Reached only after every check has passed.
                    supplicant.Ready();  
                }
            }
        }

        /// <summary>
        /// Refreshes the settings fields with saved settings
        /// </summary>
        private void RefreshFields()
        {
            txtAuthSupplicantAddress.Text = Settings.Default.authSupplicantAddress;
            txtAuthSupplicantPort.Text = Settings.Default.authSupplicantPort.ToString();
            txtPinCode.Text = Settings.Default.pinCode;
            // A hardware radio is enabled only when its interface reports itself available.
            rbSmartCardReader.Enabled = simSupplicant.smartCard.SmartCardInterface.IsAvailable();
            rbBluetooth.Enabled = simSupplicant.bluetooth.BluetoothInterface.IsAvailable();
            // With both interfaces available, the saved choice is restored: 0 selects the smart
            // card reader, 1 Bluetooth, any other value the dummy interface.
            if (rbSmartCardReader.Enabled && rbBluetooth.Enabled)
            {
                rbSmartCardReader.Checked = false;
                rbBluetooth.Checked = false;
                rbDummy.Checked = false;
                if (Settings.Default.simCommunication.Equals((byte)0))
                {
                    rbSmartCardReader.Checked = true;
                } else if (Settings.Default.simCommunication.Equals((byte)1)) {
                    rbBluetooth.Checked = true;
                } else {
                    rbDummy.Checked = true;
                }
            } else {
                // Otherwise the saved choice is ignored: an available interface is checked, and
                // with neither available the dummy interface is checked. For example, a smart card
                // reader without Bluetooth gives the smart card radio even if Bluetooth was saved.
                rbSmartCardReader.Checked = rbSmartCardReader.Enabled;
                rbBluetooth.Checked = rbBluetooth.Enabled;
                if (!rbSmartCardReader.Enabled && !rbBluetooth.Enabled)
                {
                    rbDummy.Checked = true;
                }
            }
            // Set directly because assigning Checked its current value raises no CheckedChanged,
            // so inputChanged may not have run.
            cmdSelectDevice.Enabled = !rbDummy.Checked;
        }

        /// <summary>
        /// Discards changed settings
        /// </summary>
        private void cmdCancel_Click(object sender, System.EventArgs e) {
            // Reloading discards edits that were never applied.
            DisplayWindow(false);
            RefreshFields();
            // When the supplicant is not running, Cancel shuts the whole application down.
            if (!this.supplicant.running) CloseApplication(null, null); 
        }
        #endregion

        /// <summary>
        /// Changes the application icon when connection with authsupplicant is set
        /// </summary>
        public void setAuthenticated(bool authenticated)
        {
            if (authenticated)
            {
                s_TrayIcon.Icon = global::lanbelio.supplicant.Properties.Resources.authenticated;
                // Stored so setConnected can fall back to this icon when the VPN link goes away.
                this.authenticated = true;
            }
            else
            {
                s_TrayIcon.Icon = global::lanbelio.supplicant.Properties.Resources.client;
                this.authenticated = false;
            }
        }

        /// <summary>
        /// Changes the application icon when connection with the VPN client is set
        /// </summary>
        public void setConnected(bool connected)
        {
            // The link icon wins over the authentication icon while connected; on disconnect the
            // icon returns to authenticated or client depending on the last setAuthenticated call.
            if (connected)
            {
                s_TrayIcon.Icon = global::lanbelio.supplicant.Properties.Resources.link;
            }
            else
            {
                if (authenticated)
                {
                    s_TrayIcon.Icon = global::lanbelio.supplicant.Properties.Resources.authenticated;
                }
                else
                {
                    s_TrayIcon.Icon = global::lanbelio.supplicant.Properties.Resources.client;
                }
            }
        }

        /// <summary>
        /// Open dialog allowing the user to select the available Bluetooth or Smart Card device
        /// </summary>
        private void cmdSelectDevice_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (rbBluetooth.Checked)
                {
                    // A null from SelectInterface keeps the previously chosen value; with the
                    // dummy radio checked nothing happens.
                    supplicant.GetSimSupplicant().btInterfaceAddress = simSupplicant.bluetooth.BluetoothInterface.SelectInterface() ?? supplicant.GetSimSupplicant().btInterfaceAddress;
                } else if (rbSmartCardReader.Checked){
                    supplicant.GetSimSupplicant().scInterfaceName = simSupplicant.smartCard.SmartCardInterface.SelectInterface() ?? supplicant.GetSimSupplicant().scInterfaceName;
                }
            } catch (Exception ex) {
                // Any error from device selection is shown with its full exception text instead of
                // leaving the handler.
                MessageBox.Show("Error selecting device: "+ex.ToString());
            }
        }

        public void Error(string msg) {
            // MessageBox.Show blocks until dismissed, after which the settings window is shown.
            MessageBox.Show(msg);
            DisplayWindow(true);
        }

        /// <summary>
        /// For DEBUGGING!!
        /// </summary>
        void GenerateTriplets(object sender, System.EventArgs e)
        {
            // Debug menu entry only.
            supplicant.GenerateTriplet();
        }

    }
}
