/*
 * Loads the dual use settings from the local machine registry in one pass. Read opens the System
 * key and fills the top-level values, then hands the same open key to SystemDualUseData.Read,
 * which parses the hardware, the enabled flag and the default application and opens one subkey per
 * SystemType value. Until Read has been called, every property keeps its initial value. Any
 * failure ends with Read returning false and Error set: a missing key, a value of the wrong
 * registry type, or an enum name that cannot be parsed. Values read before the failure keep what
 * was read.
 */
using System;
using Microsoft.Win32;

namespace TalviTo.DualUse.BL
{
    /// <summary>
    /// The Dual Use manager's configuration, read from the x5 System registry key
    /// (HKLM\Software\WOW6432Node\TalviTo\x5\System) with one subkey per application
    /// (Instrument, Scanner) holding its ApplicationPath. Values that are missing keep their
    /// defaults.
    /// </summary>
    public class SystemConfiguration
    {
        public const string RegKey = @"Software\WOW6432Node\TalviTo\x5\System";

        public DebugSettings DebugInfo { get; } = new DebugSettings();
        public FolderSettings FolderInfo { get; } = new FolderSettings();
        public string LogDataFolder { get; private set; } = "";
        public string InstrumentID { get; private set; } = "";
        public bool IsDebugMode { get; private set; }
        public string ServiceAccount { get; private set; } = "";
        public SystemDualUseData SystemDualUseData { get; } = new SystemDualUseData();
        /// <summary>
        /// Null until a Read fails; a later successful Read leaves the earlier message in place.
        /// </summary>
        public string Error { get; private set; }

        public bool Read()
        {
            try
            {
                // The key is disposed when the block ends, including on the early return and when
                // an exception is thrown.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegKey))
                {
                    if (key == null)
                    {
                        Error = string.Format("The x5 System registry key {0} is missing.", RegKey);
                        return false;
                    }
                    // Convert.ToBoolean accepts a DWORD, where 0 is false and any other number is
                    // true, or the strings True and False; any other text throws, and the catch
                    // below reports it.
                    DebugInfo.LogToFile = Convert.ToBoolean(key.GetValue("LogToFile", false));
                    // These casts to string throw when a value has another registry type, such as
                    // a DWORD, and that also ends in the catch.
                    FolderInfo.LogFolder = (string)key.GetValue("LogFolder", "");
                    LogDataFolder = (string)key.GetValue("LogDataFolder", "");
                    InstrumentID = (string)key.GetValue("InstrumentID", "");
                    IsDebugMode = Convert.ToBoolean(key.GetValue("IsDebugMode", false));
                    ServiceAccount = (string)key.GetValue("ServiceAccount", "");
                    // Runs last and inside the using, because it opens subkeys of the still-open
                    // key.
                    SystemDualUseData.Read(key);
                }
                return true;
            }
            catch (Exception ex)
            {
                Error = string.Format("Failed to read the x5 System registry key - {0}", ex.Message);
                return false;
            }
        }

        public class DebugSettings
        {
            public bool LogToFile { get; set; }
        }

        public class FolderSettings
        {
            public string LogFolder { get; set; } = "";
        }
    }

    /// <summary>
    /// Whether the operator chooses between the applications, the one started otherwise, and each
    /// application's settings.
    /// </summary>
    public class SystemDualUseData
    {
        /// <summary>
        /// One slot per SystemType, indexed by its numeric value, so the SystemType values must be
        /// 0 and 1. Slots stay null until Read fills them.
        /// </summary>
        private readonly DualUseApplication[] m_Applications = new DualUseApplication[2];

        public HardwareType Hardware { get; private set; } = HardwareType.Duo;
        public bool Enabled { get; private set; } = true;
        public SystemType DefaultAppType { get; private set; } = SystemType.Instrument;

        /// <summary>
        /// The application of that type, or null when it is not configured.
        /// </summary>
        public DualUseApplication GetSystemData(SystemType sysType)
        {
            // Any sysType whose numeric value is not 0 or 1 throws IndexOutOfRangeException here.
            return m_Applications[(int)sysType];
        }

        internal void Read(RegistryKey key)
        {
            // A missing value parses the default name, and matching ignores case, so duo also
            // works. A name not in the enum throws, which leaves Hardware at its earlier value and
            // the later settings unread.
            Hardware = (HardwareType)Enum.Parse(typeof(HardwareType), (string)key.GetValue("Hardware", "Duo"), true);
            Enabled = Convert.ToBoolean(key.GetValue("DualUseEnabled", true));
            DefaultAppType = (SystemType)Enum.Parse(typeof(SystemType), (string)key.GetValue("DefaultAppType", "Instrument"), true);
            foreach (SystemType sysType in Enum.GetValues(typeof(SystemType)))
            {
                using (RegistryKey appKey = key.OpenSubKey(sysType.ToString()))
                {
                    string path = appKey == null ? null : (string)appKey.GetValue("ApplicationPath");
                    // Every slot is rewritten on each Read. An application whose subkey is gone,
                    // or whose ApplicationPath is missing or empty, becomes null again.
                    m_Applications[(int)sysType] = string.IsNullOrEmpty(path) ? null : new DualUseApplication(path);
                }
            }
        }
    }

    public class DualUseApplication
    {
        public DualUseApplication(string applicationPath)
        {
            ApplicationPath = applicationPath;
        }

        public string ApplicationPath { get; private set; }
    }
}
