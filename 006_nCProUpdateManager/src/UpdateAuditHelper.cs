/*
 * Records update-related audit events and the installed software version in a database whose
 * folder is read from the registry, through one lazily created shared instance. DBManager builds
 * the DatabaseManager on first successful use and caches it. AddEvent and SetSWVersioninDB both go
 * through it. Those two methods clear Error on entry, so after either call Error describes only
 * that call's failure.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Text;
using TalviTo.LifeScience.Database;

namespace nCProUpdateManager
{
    public class UpdateAuditHelper
    {
        public enum AuditType
        {
            SystemRestart = 14,
            SoftwareUpdate = 16
        };

        /// <summary>
        /// Lazy creates the single instance on the first read of Instance, and its default mode
        /// allows only one creation across threads.
        /// </summary>
        private static readonly Lazy<UpdateAuditHelper> lazy = new Lazy<UpdateAuditHelper>(() => new UpdateAuditHelper());
        public static UpdateAuditHelper Instance { get { return lazy.Value; } }
        public string Error { get; private set; } = "";
        private DatabaseManager AuditHelperDatabase;
        const string RegKeyFoldersDA = @"SOFTWARE\WOW6432Node\TalviTo\nCounter\DigitalAnalyzer\Configuration2\Folders";
        const string RegKeyLogFolderDA = @"Logs";

        private UpdateAuditHelper() { }

        public DatabaseManager DBManager()
        {
            try
            {
                // Once a manager is cached, the registry is not read again; null results are not
                // cached, so each later call tries again.
                if (AuditHelperDatabase == null)
                {
                    // Opens the local machine's hive in its 64-bit view.
                    using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                    using (RegistryKey logFolderKeyDA = hklm.OpenSubKey(RegKeyFoldersDA))
                    {
                        if (logFolderKeyDA != null)
                        {
                            // A missing Logs value yields the empty default and so null; a
                            // non-string value makes the cast throw, which lands in Error.
                            string logFolderDA = (string)logFolderKeyDA.GetValue(RegKeyLogFolderDA, string.Empty);
                            if (string.IsNullOrEmpty(logFolderDA))
                                return null;
                            AuditHelperDatabase = new DatabaseManager(logFolderDA);
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
                return AuditHelperDatabase;
            }
            catch (Exception e)
            {
                Error = e.ToString();
                return null;
            }
        }

        public void AddEvent(AuditType UpdateAuditType, Dictionary<string, string> details)
        {
            // Covers any AuditType value that the switch does not list.
            EventTypes AuditEventType = EventTypes.SoftwareUpdate;
            Error = string.Empty;
            switch (UpdateAuditType)
            {
                case AuditType.SystemRestart:
                    AuditEventType = EventTypes.SystemRestart;
                    break;
                case AuditType.SoftwareUpdate:
                    AuditEventType = EventTypes.SoftwareUpdate;
                    break;
            }
            try
            {
                if (details == null)
                {
                    details = new Dictionary<string, string>();
                }

                StringBuilder sb = new StringBuilder();
                sb.Append("<details>");
                foreach (KeyValuePair<string, string> entry in details)
                {
                    // For example, {"Version":"2.1"} gives
                    // "<details><Version>2.1</Version></details>" followed by a line break.
                    sb.AppendFormat("<{0}>{1}</{0}>", entry.Key, entry.Value);
                }
                sb.AppendLine("</details>");

                // User ID 1 is fixed here; if DBManager returns null, the call throws and the
                // catch below fills Error.
                Instance.DBManager().AddEventLog(1, AuditEventType, sb.ToString());
            }
            catch (Exception e)
            {
                Error = string.Format("AddEvent: {0} by user ID {1}. {2}{3}", AuditEventType, 1, e.Message,
                    e.StackTrace);
            }
        }

        public void SetSWVersioninDB(string SWVersion, DateTime UpdateTimestamp, string SystemName)
        {
            Error = string.Empty;
            try {
                // The second DBManager call returns the same cached instance, so GetError reads
                // the manager that just failed.
                if(!Instance.DBManager().UpdateSystemInformation_SWVersion(SWVersion, UpdateTimestamp, SystemName))
                {
                    Error = Instance.DBManager().GetError();
                }
            } catch (Exception e) {
                Error = "Failed to update system information: " + e.Message;
            }
        }
    }
}
