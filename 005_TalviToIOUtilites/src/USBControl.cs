/*
 * Runs a PowerShell script stored under Resources beside the entry assembly to enable or disable
 * USB hubs, and finds a ready removable drive. A single lazily created instance locates the script
 * once, in its constructor; if the file is absent, every ControlUSBHub call returns "-3" without
 * running anything. Each public method clears Error and sets it on failure.
 */
using System;
using System.IO;
using System.Reflection;
using System.Management.Automation;

namespace TalviTo.IOUtilites
{
    public class USBControl
    {
        public string Error { get; private set; } = "";
        public string USBPath { get; private set; } = "";
        private string UsbControlScript;

        private static readonly Lazy<USBControl> lazy = new Lazy<USBControl>(() => new USBControl());
        public static USBControl Instance { get { return lazy.Value; } }
        private USBControl()
        {
            LoadControlScript();
        }
        private void LoadControlScript()
        {
            // The script is located only here, and the singleton constructor runs once per
            // process, so a script that appears later is not picked up.
            UsbControlScript = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "/Resources/USBControl.ps1";
            if (!File.Exists(UsbControlScript))
            {
                UsbControlScript = null;
            }
        }
        public string ControlUSBHub(bool disable, string usbMfgName)
        {
            // The result starts as 1, so a failure before the script produces output returns "1".
            PSObject result = 1;
            Error = "";
            if (String.IsNullOrEmpty(UsbControlScript))
            {
                Error = "Cannot find usb control";
                return "-3";
            }
            try
            {
                using (PowerShell PowerShellInstance = PowerShell.Create())
                {
                    // The script and its arguments go in as a command with an argument list, so a
                    // space in the path or a quote in the name stays inside its argument; a trailing
                    // 1 requests disable, none means enable.
                    PowerShellInstance.AddCommand(UsbControlScript).AddArgument(usbMfgName ?? "");
                    if (disable)
                        PowerShellInstance.AddArgument(1);
                    // Only the first output object is used. If the script writes nothing, indexing
                    // throws, the catch sets Error, and "1" is returned.
                    result = PowerShellInstance.Invoke()[0];
                }
                return result.ToString();
            }
            catch (Exception excep)
            {
                Error = excep.Message;
                return result.ToString();
            }            
        }
        public bool FindUSBDrive()
        {
            DriveInfo[] allDrives;
            Error = "";
            try
            {
                allDrives = DriveInfo.GetDrives();
            }
            catch (Exception e)
            {
                Error = e.Message;
                return false;
            }
            if (allDrives == null || allDrives.Length == 0)
            {
                Error = "No external drive(s) found";
                return false;
            }
            foreach (DriveInfo d in allDrives)
            {
                // Drives that are not ready, such as an empty card reader, are skipped.
                if (d.DriveType == DriveType.Removable && d.IsReady)
                {
                    // Stores the first matching drive's root, such as "E:\".
                    USBPath = d.Name;
                    return true;
                }
            }
            // When no ready removable drive exists, the method returns false with Error left
            // empty, and USBPath keeps any earlier value.
            return false;
        }
    }    
}
