using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;
using TalviTo.DualUse.IO;

namespace TalviTo.DualUse.BL
{
    /// <summary>
    /// The Dual Use manager's business layer: its configuration, string table, log and the launch
    /// of the configured applications. Failures keep ErrorID and Error.
    /// </summary>
    public class DualUseBL
    {
        public DualUseBL(SystemConfiguration configInfo)
        {
            ConfigInfo = configInfo;
            SetConfigurationError();
        }

        public static StringTable StringResources { get; set; }

        public SystemConfiguration ConfigInfo { get; private set; }
        public ErrorID ErrorID { get; private set; }
        public string Error { get; private set; }

        /// <summary>
        /// Appends a time-stamped line to DualUseManager.log in the configured log folder.
        /// </summary>
        public void WriteToLog(MessageLogType type, string message, string method)
        {
            try
            {
                string folder = ConfigInfo.FolderInfo.LogFolder;
                if (string.IsNullOrEmpty(folder))
                    return;
                Directory.CreateDirectory(folder);
                File.AppendAllText(string.Format(@"{0}\{1}", folder, "DualUseManager.log"),
                    string.Format("{0}, {1}, {2}, {3}{4}", DateTime.Now.ToString("yyyyMMdd HH:mm:ss"), type, method, message, Environment.NewLine));
            }
            catch (Exception)
            {
                // Logging never stops the manager.
            }
        }

        /// <summary>
        /// Starts the configured application of that type.
        /// </summary>
        public bool RunApplication(SystemType sysType)
        {
            DualUseApplication application = ConfigInfo.SystemDualUseData.GetSystemData(sysType);
            if (application == null)
            {
                return Fail(ErrorID.ApplicationNotConfigured, string.Format("The {0} application is not configured.", sysType));
            }
            try
            {
                ProcessStartInfo info = new ProcessStartInfo(application.ApplicationPath);
                info.WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(application.ApplicationPath));
                Process.Start(info);
            }
            catch (Exception ex)
            {
                return Fail(ErrorID.ApplicationLaunchFailed, string.Format("Failed to start {0} - {1}", application.ApplicationPath, ex.Message));
            }
            SetConfigurationError();
            WriteToLog(MessageLogType.infoLog, "Started " + application.ApplicationPath, "RunApplication");
            return true;
        }

        /// <summary>
        /// The fault the configuration stands in, which System Info reports: a configuration that
        /// could not be read, else the first application without an entry; None when neither.
        /// </summary>
        private void SetConfigurationError()
        {
            ErrorID = ConfigInfo.Error == null ? ErrorID.None : ErrorID.ConfigurationMissing;
            Error = ConfigInfo.Error;
            foreach (SystemType sysType in Enum.GetValues(typeof(SystemType)))
            {
                if (ErrorID == ErrorID.None && ConfigInfo.SystemDualUseData.GetSystemData(sysType) == null)
                {
                    ErrorID = ErrorID.ApplicationNotConfigured;
                    Error = string.Format("The {0} application is not configured.", sysType);
                }
            }
        }

        private bool Fail(ErrorID errorID, string error)
        {
            ErrorID = errorID;
            Error = error;
            WriteToLog(MessageLogType.Error, error, "RunApplication");
            return false;
        }
    }

    /// <summary>
    /// The texts of the screens by WorkflowType and id, from the XML string table shipped beside
    /// the program (DualUseStrings.xml: one element per text, named after its WorkflowType, with
    /// an id attribute).
    /// </summary>
    public class StringTable
    {
        public const string FileName = "DualUseStrings.xml";
        private readonly Dictionary<string, string> m_Texts = new Dictionary<string, string>();

        public static StringTable Load(string file)
        {
            StringTable table = new StringTable();
            foreach (XElement text in XDocument.Load(file).Root.Elements())
                table.m_Texts[text.Name.LocalName + "/" + (string)text.Attribute("id")] = text.Value;
            return table;
        }

        /// <summary>
        /// The text, or the id itself when the table has none.
        /// </summary>
        public string GetText(WorkflowType type, string id)
        {
            string text;
            return m_Texts.TryGetValue(type + "/" + id, out text) ? text : id;
        }

        public string GetText(WorkflowType type, string id, string[] args)
        {
            return string.Format(GetText(type, id), args ?? new string[0]);
        }
    }
}
