using System.Windows.Forms;

namespace lanbelio.supplicant.applicationSupplicant.userInterface
{
    public partial class DebugLog : System.Windows.Forms.Form
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(DebugLog));
        
        public DebugLog()
        {


            InitializeComponent();
           
            this.logger = new log4net.Appender.MemoryAppender();
            log4net.Config.BasicConfigurator.Configure(this.logger);

            this.logWatcher = new System.Threading.Thread(new System.Threading.ThreadStart(LogWatcher));
            this.logWatcher.Start();

            this.Visible = false;
            this.Closing += new System.ComponentModel.CancelEventHandler(DebugLog_Closing);
        }

    }
}
