using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace TalviTo.Net.Constants
{
    public enum NanoShutdownType
    {
        nanoShutdownReboot,
    }
}

namespace TalviTo.Net
{
    using TalviTo.Net.Constants;

    /// <summary>
    /// Windows service tasks of the instrument: auto log-on of an account and the restart of the
    /// machine. Failures return false with Error set.
    /// </summary>
    public class NanoServiceMgr : IDisposable
    {
        private const string WinlogonKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon";

        public string Error { get; private set; }

        /// <summary>
        /// Windows logs on to this account by itself at the next start.
        /// </summary>
        public bool SetAutoLogonAccount(string user, string password)
        {
            try
            {
                using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).CreateSubKey(WinlogonKey))
                {
                    key.SetValue("AutoAdminLogon", "1");
                    key.SetValue("DefaultUserName", user);
                    key.SetValue("DefaultPassword", password);
                }
                return true;
            }
            catch (Exception ex)
            {
                Error = string.Format("Failed to set the auto log-on account - {0}", ex.Message);
                return false;
            }
        }

        public bool Shutdown(NanoShutdownType shutdownType)
        {
            try
            {
                using (Process.Start("shutdown", "/r /t 0"))
                {
                }
                return true;
            }
            catch (Exception ex)
            {
                Error = string.Format("Failed to restart the system - {0}", ex.Message);
                return false;
            }
        }

        public void Dispose()
        {
        }
    }
}
