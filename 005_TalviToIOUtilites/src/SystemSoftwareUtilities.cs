/*
 * Reads installed applications from the local machine's Uninstall registry keys and installed
 * hotfixes from the WMI class Win32_QuickFixEngineering. Both the native key and the WOW6432Node
 * key are read through the 64-bit registry view. Each reader clears the shared static Error and
 * sets it on failure, so a caller should read Error right after the call it concerns, before
 * another call overwrites it. Results come back as AppVersionData and KBVersionData records.
 */
using System;
using System.Collections.Generic;
using System.Management;
using Microsoft.Win32;

namespace TalviTo.IOUtilites
{
    public static class SystemSoftwareUtilities
    {
        private const string installedRegKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
        private const string installedReg64Key = "SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
        public static string Error { get; private set; }
        /// <summary>
        /// Retrieves a list of all applications installed
        /// </summary>
        public static List<AppVersionData> GetInstalledAppList()
        {            
            // Each GetInstalledApps call clears Error, so the native read's message is saved here
            // before the WOW64 read overwrites it.
            List<AppVersionData> nativeApps = GetInstalledApps(installedRegKey);
            string nativeError = Error;
            List < AppVersionData > wow64Apps = GetInstalledApps(installedReg64Key);
            // The native message is restored only when the WOW64 read succeeds; if the WOW64 read
            // fails, its own message is kept instead.
            if (wow64Apps != null)
                Error = nativeError;
            // If the native read failed, the WOW64 list is returned alone; when both reads fail
            // this is null.
            if (nativeApps == null)
                return wow64Apps;
            // The lists are concatenated without removing duplicates, so a product listed under
            // both keys appears twice.
            if (wow64Apps != null)
                nativeApps.AddRange(wow64Apps);
            return nativeApps;
        }
        /// <summary>
        /// Returns one entry per subkey that has a non-empty Publisher. A missing Uninstall key
        /// gives an empty list, while an exception while opening or enumerating gives null and sets
        /// Error.
        /// </summary>
        private static List<AppVersionData> GetInstalledApps(string regpath)
        {
            AppVersionData app = null;
            List <AppVersionData> appList = new List<AppVersionData> ();
            string publisher = "";
            Error = "";
            try
            {
                // The local machine's 64-bit view; if it cannot be opened this throws and the whole
                // key yields null.
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (RegistryKey rk = baseKey.OpenSubKey(regpath))
                {
                    if (rk != null)
                    {
                        foreach (String skName in rk.GetSubKeyNames())
                        {
                            using (RegistryKey sk = rk.OpenSubKey(skName))
                            {
                                try
                                {
                                    // A missing or empty Publisher skips the subkey. So does a
                                    // non-string value, because the cast throws, or a subkey that
                                    // cannot be opened, because GetValue is then called on null.
                                    publisher = (string)sk.GetValue("Publisher", string.Empty);
                                    if (String.IsNullOrEmpty(publisher))
                                        continue;
                                }
                                catch (Exception) { continue; }
                                app = new AppVersionData();
                                try
                                {
                                    app.Publisher = publisher;
                                    // A missing DisplayName becomes empty. A non-string one makes
                                    // the cast throw and leaves Name null, but the entry is still
                                    // kept; Version follows the same rule.
                                    app.Name = (string)sk.GetValue("DisplayName", string.Empty);
                                }
                                catch (Exception) { }
                                try
                                {
                                    app.Version = (string)sk.GetValue("DisplayVersion", string.Empty);
                                }
                                catch (Exception) { }
                                // Only brace-wrapped subkey names are stored as GUID; any other
                                // name leaves GUID null.
                                if (skName.StartsWith("{") && skName.EndsWith("}"))
                                {
                                    app.GUID = skName;
                                }                                
                                appList.Add(app);
                            }
                        }
                    }
                }
                return appList;
            }
            catch (Exception ex)
            {
                Error = String.Format ("GetInstalledApps: Exception={0}", ex.Message);
                return null;
            }            
        }
        /// <summary>
        /// Entries read before an exception are kept, so a failure partway through returns a
        /// partial list along with a message in Error.
        /// </summary>
        public static List<KBVersionData> GetHotFixes()
        {
            List<KBVersionData> list = new List<KBVersionData>();
            Error = "";
            try
            {
                using (ManagementClass mClass = new ManagementClass("Win32_QuickFixEngineering"))
                using (ManagementObjectCollection instances = mClass.GetInstances())
                foreach (ManagementObject result in instances)
                using (result)
                {
                    KBVersionData data = new KBVersionData();
                    data.Name = (string)result["HotFixID"];
                    // A null InstalledOn converts to DateTime.MinValue. A string that cannot be
                    // parsed throws, which ends the enumeration.
                    data.InstalledOn = Convert.ToDateTime(result["InstalledOn"]);
                    list.Add(data);
                }
            }
            catch (Exception ex) 
            {
                Error = String.Format("GetHotFixes: Exception={0}", ex.Message);
            }
            return list;
        }        
    }
    public class AppVersionData
    {
        public string Publisher { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string GUID { get; set; }
    }
    public class KBVersionData
    {
        public string Name { get; set; }
        public DateTime InstalledOn { get; set; }        
    }
}
