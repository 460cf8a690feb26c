/*
 * Installs and rolls back the parts of an update payload found under the installer path: MSI
 * packages through msiexec, OS update packages through wusa, and WDAC policy files copied into
 * C:\nswdac followed by a group policy refresh. The constructor derives every payload folder from
 * InstallerSettings.InstallerPath. The install and roll back methods return true or false and put
 * a message in Error when they catch a failure. UpdateWDAC saves the current instrument policy
 * with BackupWDAC before overwriting it, and RollBackWDAC restores from that backup and then
 * deletes it, so a WDAC roll back depends on an earlier backup.
 */
using TalviTo.IOUtilites;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management.Automation;


namespace nCProUpdateManager
{
    /// <summary>
    /// Error is only ever overwritten, never cleared, so after a true result it may still hold the
    /// message from an earlier call, or a warning such as the missing policy folder in UpdateWDAC.
    /// </summary>
    class UpdateInstallHelper : IDisposable
    {
        #region Dispose
        /// <summary>
        /// Dispose(bool) only sets this flag; no other resource is released there.
        /// </summary>
        private bool disposeCheck;
        #endregion
        private InstallerSettings uihSettings;
        private const string InstallerFolder = "Installer";
        private const string daWDACPolicy = "NSDAWDACPolicy";
        private const string psWDACPolicy = "NSPSWDACPolicy";
        private const string wdacPolicyDest = @"C:\nswdac";
        private const string backupFolder = "PolicyBackup";
        private const string DisplayName_PS = "LS Prep Station";
        private const string DisplayName_DA = "LS Digital Analyzer Instrument Application";
        /// <summary>
        /// With InstallerPath "D:\Update", payloadPath is "D:\Update\Installer", osUpdatePath
        /// "D:\Update\Installer\OSKB", wdacUpdatePath "...\Installer\Policy" and driverPath
        /// "...\Installer\Drivers"; MSI files sit directly in payloadPath.
        /// </summary>
        private string payloadPath;
        private string osUpdatePath;
        private string wdacUpdatePath;
        private string msiUpdatePath;
        private string driverPath;

        /// <summary>
        /// Set only after a complete WDAC update, so later UpdateWDAC calls on this instance return
        /// true without copying again; wdacRemoved does the same for RollBackWDAC, and neither flag
        /// resets the other.
        /// </summary>
        private bool wdacUpdated;
        private bool wdacRemoved;

        public string Error { get; private set; }
        public UpdateInstallHelper(InstallerSettings updateSettings)
        {
            uihSettings = updateSettings;
            payloadPath = Path.Combine(uihSettings.InstallerPath, InstallerFolder);
            osUpdatePath = Path.Combine(payloadPath, "OSKB");
            wdacUpdatePath = Path.Combine(payloadPath, "Policy");
            msiUpdatePath = payloadPath;
            driverPath = Path.Combine(payloadPath, "Drivers");
            wdacUpdated = false;
            wdacRemoved = false;
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposeCheck)
            {
                this.disposeCheck = true;
            }
        }


        

        /// <summary>
        /// Installs the named MSI from the payload folder silently (/qn) for all users and waits
        /// for msiexec; any nonzero exit code, including 3010, returns false with Error set by
        /// MSIError.
        /// </summary>
        public bool UpdateMsi(string msiFileName)
        {
            try
            {
                string fullPath = Path.Combine(msiUpdatePath, msiFileName);
                if (!File.Exists(fullPath))
                {
                    this.Error = $"MSI file {msiFileName} not found.";
                    return false;
                }
                // The exit code is read inside the using block, before the Process object is
                // disposed.
                int exitCode = -1;
                using (Process msiProcess = Process.Start("msiexec", $"/qn /i \"{fullPath}\" ALLUSERS=1"))
                {
                    msiProcess.WaitForExit();
                    exitCode = msiProcess.ExitCode;
                }
                if(exitCode != 0)
                {
                    MSIError(fullPath, exitCode);
                    return false;
                }
                return true;
            }
            catch(Exception ex)
            {
                this.Error = $"MSI install exception: {ex.Message}";
                return false;
            }
        }

        /// <summary>
        /// Applies an OS update package from the OSKB folder with wusa in quiet mode without
        /// restarting, and waits for it; exit 0 and 3010 count as success.
        /// </summary>
        public bool UpdateOS(string kbFileName)
        {
            try
            {
                string fullPath = Path.Combine(osUpdatePath, kbFileName);
                if (!File.Exists(fullPath))
                {
                    this.Error = $"OS Update file {kbFileName} not found.";
                    return false;
                }
                using (Process wusaProcess = Process.Start("wusa", $"\"{fullPath}\" /quiet /norestart"))
                {
                    wusaProcess.WaitForExit();
                    if (wusaProcess.ExitCode != 0)
                    {
                        if (wusaProcess.ExitCode == 3010) // reboot needed is okay
                            return true;
                        WUSAError(wusaProcess.ExitCode);
                        return false;
                    }
                }
                return true;
            }
            catch(Exception ex)
            {
                this.Error = $"OS Update exception: {ex.Message}";
                return false;
            }
        }
        /// <summary>
        /// isDA picks the DA or PS policy name, e.g. true gives "NSDAWDACPolicy", whose .enforce,
        /// .audit and .bin files live in C:\nswdac.
        /// </summary>
        public bool UpdateWDAC(bool isDA) 
        {
            if (wdacUpdated)
                return true;
            string instrumentPolicy = isDA ? daWDACPolicy : psWDACPolicy;
            bool policiesExist = Directory.Exists(wdacUpdatePath) && Directory.EnumerateFiles(wdacUpdatePath).Any();
            // A missing or empty policy folder is not treated as a failure: Error is set, but true
            // lets the caller carry on.
            if (!policiesExist)
            {
                this.Error = "No WDAC Policy files found";
                return true;
            }
            // A failed backup is recorded in Error but does not stop the copy below.
            BackupWDAC(instrumentPolicy);

            try
            {
                DirectoryInfo dir = new DirectoryInfo(wdacUpdatePath);
                foreach (FileInfo file in dir.GetFiles())
                {
                    // The new files replace the current ones, which BackupWDAC has saved.
                    file.CopyTo(Path.Combine(wdacPolicyDest, file.Name), true);
                }
                // The active .bin is made from the .enforce file now in C:\nswdac, e.g.
                // NSDAWDACPolicy.enforce becomes NSDAWDACPolicy.bin; if no .enforce file is there,
                // the copy throws and the method returns false.
                string destBinFile = instrumentPolicy + ".bin";
                File.Copy(Path.Combine(wdacPolicyDest, instrumentPolicy + ".enforce"), Path.Combine(wdacPolicyDest, destBinFile), true);
                // gpupdate /force runs through a PowerShell pipeline and Invoke waits for it; its
                // output is not examined, so only an exception makes this step fail.
                using (PowerShell PowerShellInstance = PowerShell.Create().AddScript("gpupdate /force"))
                {
                    // invoke execution on the pipeline (collecting output)
                    PowerShellInstance.Invoke();
                }
                wdacUpdated = true;
                return true;
            }
            catch(Exception ex)
            {
                this.Error = $"WDAC update exception: {ex.Message}";
                return false;
            }
        }

        /// <summary>
        /// Copies the instrument's .enforce and then .audit file from C:\nswdac into
        /// C:\nswdac\PolicyBackup; if the .enforce copy throws, the .audit copy is not attempted
        /// and only Error records it.
        /// </summary>
        private void BackupWDAC(string InstrumentPolicy)
        {
            string backupPath = Path.Combine(wdacPolicyDest, backupFolder);
            try
            {
                if (!Directory.Exists(backupPath))
                    Directory.CreateDirectory(backupPath);
                // A backup left by an earlier update is replaced, so a roll back restores the policy
                // this update replaces.
                File.Copy(Path.Combine(wdacPolicyDest, InstrumentPolicy + ".enforce"), Path.Combine(backupPath, InstrumentPolicy + ".enforce"), true);
                File.Copy(Path.Combine(wdacPolicyDest, InstrumentPolicy + ".audit"), Path.Combine(backupPath, InstrumentPolicy + ".audit"), true);
            }
            catch(Exception ex)
            {
                this.Error = $"Policy backup exception:{ex.Message}";
            }
        }
        /// <summary>
        /// Uninstalls the OS update named by the package file; the kb: argument drops the "KB"
        /// prefix, so "KB5005565" is passed as /kb:5005565.
        /// </summary>
        public bool RollBackMSU(string MSUFileName)
        {
            // These two lines run outside the try. The search for "kb" ignores case and takes 9
            // characters, e.g. "windows10.0-KB5005565-x64.msu" gives "KB5005565". A name without
            // "kb", or with fewer than 9 characters from it, throws to the caller.
            int indexOfKB = MSUFileName.IndexOf("kb", StringComparison.OrdinalIgnoreCase);
            string kbFileName = MSUFileName.Substring(indexOfKB, 9);
            try
            {
                using (Process wusaProcess = Process.Start("wusa", $"/uninstall /kb:{kbFileName.Substring(2)} /norestart"))
                {
                    wusaProcess.WaitForExit();
                    if (wusaProcess.ExitCode != 0)
                    {
                        if (wusaProcess.ExitCode == 3010) // reboot needed is okay
                            return true;
                        WUSAError(wusaProcess.ExitCode);
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                this.Error = $"OS roll back for {kbFileName} exception: {ex.Message}";
                return false;
            }
        }
        /// <summary>
        /// Restores the .enforce and .audit files saved by BackupWDAC, rebuilds the .bin from the
        /// restored .enforce, deletes the backup folder and refreshes group policy.
        /// </summary>
        public bool RollBackWDAC(bool isDA)
        {
            if (wdacRemoved)
                return true;
            string instrumentPolicy = isDA ? daWDACPolicy : psWDACPolicy;
            string backupPath = Path.Combine(wdacPolicyDest, backupFolder);
            try
            {
                // If no backup was ever made, the folder is created empty and the next copy
                // throws, so the method returns false with Error set.
                if(!Directory.Exists(backupPath))
                    Directory.CreateDirectory(backupPath);
                File.Copy(Path.Combine(backupPath, instrumentPolicy + ".enforce"), Path.Combine(wdacPolicyDest, instrumentPolicy + ".enforce"), true);
                File.Copy(Path.Combine(backupPath, instrumentPolicy + ".audit"), Path.Combine(wdacPolicyDest, instrumentPolicy + ".audit"), true);
                string destBinFile = instrumentPolicy + ".bin";
                File.Copy(Path.Combine(wdacPolicyDest, instrumentPolicy + ".enforce"), Path.Combine(wdacPolicyDest, destBinFile), true);
                // The backup is removed once restored, so a later roll back on another instance
                // finds nothing to restore and fails at the copy above.
                Directory.Delete(backupPath, true);
                using (PowerShell PowerShellInstance = PowerShell.Create().AddScript("gpupdate /force"))
                {
                    // invoke execution on the pipeline (collecting output)
                    PowerShellInstance.Invoke();
                }
                wdacRemoved = true;
                return true;
            }
            catch (Exception ex)
            {
                this.Error = $"WDAC roll back exception: {ex.Message}";
                return false;
            }
        }
        /// <summary>
        /// Uninstalls (/x) the product of the named MSI from the payload folder silently; any
        /// nonzero exit code returns false with Error set by MSIError.
        /// </summary>
        public bool RollBackMSI(string MSIFileName)
        {
            try
            {
                string fullPath = Path.Combine(msiUpdatePath, MSIFileName);
                if (!File.Exists(fullPath))
                {
                    this.Error = $"Cannot remove {MSIFileName}. MSI file not found.";
                    return false;
                }

                using(Process msiProcess = Process.Start("msiexec", $"/qn /x \"{fullPath}\""))
                {
                    msiProcess.WaitForExit();
                    if(msiProcess.ExitCode != 0)
                    {
                        MSIError(fullPath, msiProcess.ExitCode);
                        return false;
                    }
                }
                /* We also need to remove the LS application if we are rolling back the patch */
                if (MSIFileName.Contains("AppPatch.msi"))
                {
                    List<AppVersionData> appdata = SystemSoftwareUtilities.GetInstalledAppList();
                    // Only the exact name "nCProDAAppPatch.msi" selects the Digital Analyzer name;
                    // any other name containing "AppPatch.msi", e.g. "nCProPSAppPatch.msi",
                    // selects "LS Prep Station".
                    string displayName = (MSIFileName == "nCProDAAppPatch.msi") ? DisplayName_DA : DisplayName_PS;
                    // Takes the first installed entry whose publisher contains "TalviTo" and whose
                    // name contains the display name; a null Publisher or Name would throw into
                    // the catch below.
                    int index = appdata.FindIndex(x => x.Publisher.Contains("TalviTo") && x.Name.Contains(displayName));
                    if (index > -1)
                    {
                        string guid = appdata[index].GUID;
                        if (!string.IsNullOrEmpty(guid)) 
                        {
                            // /fd forces msiexec to reinstall every file of the product given by
                            // its product code, silently.
                            using (Process repairProcess = Process.Start("msiexec", $"/qn /fd \"{guid}\""))
                            {
                                repairProcess.WaitForExit();
                                if (repairProcess.ExitCode != 0)
                                {
                                    MSIError(guid, repairProcess.ExitCode);
                                    return false;
                                }
                            }
                        }
                        else
                        {
                            // A found entry with an empty product code gives the same Error text
                            // as no entry at all.
                            this.Error = "Orvane application roll back could not find the LifeScience product code";
                            return false;
                        }
                    }
                    else
                    {
                        this.Error = "Orvane application roll back could not find the LifeScience product code";
                        return false;
                    }
                }

                return true;
            }
            catch(Exception ex)
            {
                this.Error = $"MSI uninstall exception: {ex.Message}";
                return false;
            }
        }
        /// <summary>
        /// Overwrites Error with the file path or product code and the msiexec exit code.
        /// </summary>
        private void MSIError(string msiFile, int exitCode)
        {
            this.Error = $"MSI command failed for {msiFile} with code {exitCode}";
        }

        private void WUSAError(int exitCode)
        {
            // Overwrites Error with the wusa exit code; the package name is not included.
            this.Error = $"OS Update command failed with code {exitCode}";
        }
    }
}
