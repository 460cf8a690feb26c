using System;
using System.IO;
using System.Windows.Forms;
using TalviTo.DualUse.BL;

namespace TalviTo.DualUse
{
    /// <summary>
    /// Starts the Dual Use manager: its configuration, string table, business layer and client
    /// event log, then the main screen.
    /// </summary>
    public static class Program
    {
        public static DualUseBL duoBL;

        /// <summary>
        /// True when the program runs under the configured service account.
        /// </summary>
        public static bool IsMaintenance
        {
            get
            {
                string account = duoBL.ConfigInfo.ServiceAccount;
                return !string.IsNullOrEmpty(account) && string.Equals(Environment.UserName, account, StringComparison.OrdinalIgnoreCase);
            }
        }

        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Initialize();
            Application.Run(new MainForm());
            InfoDialog.CloseClientEventLog();
        }

        /// <summary>
        /// Everything Main sets up before the main screen runs.
        /// </summary>
        public static void Initialize()
        {
            SystemConfiguration config = new SystemConfiguration();
            bool configRead = config.Read();
            // Without the string table the screens keep their designer texts.
            string strings = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringTable.FileName);
            DualUseBL.StringResources = File.Exists(strings) ? StringTable.Load(strings) : null;
            duoBL = new DualUseBL(config);
            if (!configRead)
                duoBL.WriteToLog(MessageLogType.Error, config.Error, "Initialize");
            InfoDialog.ConfigInfo = config;
            InfoDialog.SetupClientEventLog("ConditionCodes", "ConditionCodes");
        }
    }
}
