using System;
using System.Windows.Forms;
using System.Text;

namespace lanbelio.supplicant.applicationSupplicant.userInterface
{
    partial class DebugLog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();                    
                }
            }
            base.Dispose(disposing);

            
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.textBoxDebugLog = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // textBoxDebugLog
            // 
            this.textBoxDebugLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxDebugLog.Location = new System.Drawing.Point(0, 0);
            this.textBoxDebugLog.Multiline = true;
            this.textBoxDebugLog.Name = "textBoxDebugLog";
            this.textBoxDebugLog.ReadOnly = true;
            this.textBoxDebugLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxDebugLog.Size = new System.Drawing.Size(745, 316);
            this.textBoxDebugLog.TabIndex = 15;
            // 
            // DebugLog
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(745, 316);
            this.Controls.Add(this.textBoxDebugLog);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "DebugLog";
            this.Text = "DebugLog";
            this.Load += new System.EventHandler(this.DebugLog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private log4net.Appender.MemoryAppender logger;
        private System.Threading.Thread logWatcher;
        private TextBox textBoxDebugLog;
        private bool shutdown = false;
        private bool logWatching = true;
        private StringBuilder debugLog = new StringBuilder(32767);

        private readonly object padlock = new object();

        private void DebugLog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!shutdown)
            {
                this.Hide();
                e.Cancel = true;
            }

        }

        public void Shutdown()
        {
            shutdown = true;
            this.logWatching = false;
            this.logWatcher.Join();
            this.Close();
        }

        private void LogWatcher()
        {
            while (true == this.logWatching)
            {

                log4net.Core.LoggingEvent[] events = this.logger.GetEvents();
                if (events != null && events.Length > 0)
                {
                    this.logger.Clear();
                   
                     StringBuilder newLog = new StringBuilder();

                     foreach (log4net.Core.LoggingEvent event_ in events)
                         newLog.Append(event_.LoggerName + ": " + event_.RenderedMessage + "\r\n");

                     lock (padlock) debugLog.Append(newLog);

                     if (debugLog.Length > 30000)
                     {
                         lock (padlock) debugLog.Remove(0, debugLog.ToString().IndexOf('\r', 5000) + 2);

                         if (this.IsHandleCreated)
                             this.BeginInvoke(new UpdateWholeLogDelegate(UpdateWholeLog));
                     }
                     else
                     {
                         if (this.IsHandleCreated)
                             this.BeginInvoke(new UpdateLogDelegate(UpdateLog), new object[] { newLog.ToString() });
                     }
                    
                }

                System.Threading.Thread.Sleep(500);

            }
        }

        delegate void UpdateLogDelegate(string block);
        delegate void UpdateWholeLogDelegate();

        private void UpdateLog(string block)
        {
            this.textBoxDebugLog.AppendText(block);
        }

        private void UpdateWholeLog()
        {
            this.textBoxDebugLog.Clear();
            lock (padlock) this.textBoxDebugLog.AppendText(this.debugLog.ToString());

        }

        private void DebugLog_Load(object sender, EventArgs e)
        {
            this.Invoke(new UpdateWholeLogDelegate(UpdateWholeLog));
        }

    }
}
