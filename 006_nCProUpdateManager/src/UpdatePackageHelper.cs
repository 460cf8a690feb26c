/*
 * Locates, runs and removes an update package whose folder and executable names are read from a
 * local-machine registry key. The two-path constructor joins the package source root and the
 * staging root with the registry folder name. UnpackPayload then checks that the executable
 * exists, deletes any earlier staging folder and runs the executable silently, reporting its exit
 * code. The one-path constructor only sets the target path, which CleanUp extends with the
 * registry folder name before deleting that folder and uninstalling the matching installed
 * package. Results come back as booleans plus the Error text, which several methods clear on
 * entry.
 */
using TalviTo.IOUtilites;
using System;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Collections.Generic;

namespace nCProUpdateManager
{
    /// <summary>
    /// Wraps up the nCounter Pro Update Package for applying and removing
    /// </summary>
    internal class UpdatePackageHelper : IDisposable
    {
        /// <summary>
        /// Each recorded failure overwrites the previous message, so only the most recent problem
        /// is visible.
        /// </summary>
        public string Error { get; private set; }
        /// <summary>
        /// Read from the InstallerFileName registry value; left empty when the configuration cannot
        /// be read.
        /// </summary>
        public string PackageFileName { get; private set; }

        // flag to track if we've been disposed already
        private bool disposeCheck;
        /// <summary>
        /// Source root plus the registry folder name; it stays empty for instances built with the
        /// one-path constructor, so FindPackage and GetVersion fail on those.
        /// </summary>
        private string packagePath;
        /// <summary>
        /// The folder that ClearTarget deletes recursively.
        /// </summary>
        private string targetPath;
        /// <summary>
        /// Subkey opened under HKEY_LOCAL_MACHINE by both the staging constructor and CleanUp.
        /// </summary>
        private const string packageReg = "SOFTWARE\\WOW6432Node\\TalviTo\\InstallShell";
        private const string packageNameKey = "InstallerFileName";
        private const string packageFolderKey = "InstallerFolderName";

        // constructor for viewing the version and cleaning up
        public UpdatePackageHelper(string InstalledPayloadPath)
        {
            // Every string is set to empty before validation so an early return leaves no nulls
            // for later string checks.
            packagePath = string.Empty;
            PackageFileName = string.Empty;
            Error = string.Empty;
            targetPath = string.Empty;
            if (string.IsNullOrEmpty(InstalledPayloadPath))
            {
                Error = "UpdatePackageHelper: Missing existing payload path";
                return;
            }
            else
                targetPath = InstalledPayloadPath;
        }

        /// <summary>
        /// For example, PathtoPackage "D:\Src", StagingPath "C:\Stage" and folder value "Pkg" give
        /// packagePath "D:\Src\Pkg" and targetPath "C:\Stage\Pkg".
        /// </summary>
        public UpdatePackageHelper(string PathtoPackage, string StagingPath)
        {
            packagePath = string.Empty;
            targetPath = string.Empty;
            PackageFileName = string.Empty;
            Error = string.Empty;

            if (string.IsNullOrEmpty(PathtoPackage) || string.IsNullOrEmpty(StagingPath))
            {
                Error = string.Format("UpdatePackageHelper: Missing inputs");
                return;
            }

            try
            {
                // Opens the local machine's hive in its 64-bit view. The key path names the 32-bit
                // registry view directly, so the same values are read whatever the process bitness.
                using (var key = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64).OpenSubKey(packageReg))
                {
                    if (key != null)
                    {
                        string FolderName = (string)key.GetValue(packageFolderKey, string.Empty);
                        // A missing folder name leaves both paths empty, so later FindPackage and
                        // ClearTarget fail, but the file name is still read below.
                        if (string.IsNullOrEmpty(FolderName))
                        {
                            Error = string.Format("UpdatePackageHelper: Failed to initialize target path");
                        }
                        else
                        {
                            packagePath = string.Format("{0}\\{1}", PathtoPackage, FolderName);
                            targetPath = string.Format("{0}\\{1}", StagingPath, FolderName);
                        }

                        // This is read even when the folder lookup failed; if it is also empty,
                        // its message replaces the folder error.
                        PackageFileName = (string)key.GetValue(packageNameKey, string.Empty);
                        if (string.IsNullOrEmpty(PackageFileName))
                        {
                            Error = string.Format("UpdatePackageHelper: Failed to initialize package file");
                        }
                    }
                    else
                    {
                        Error = "UpdatePackageHelper: Failed to initialize configuration " + Environment.MachineName;
                    }
                }
            }
            catch(Exception e)
            {
                // All names are reset so that a partly read configuration cannot be used
                // afterwards.
                Error = string.Format("UpdatePackageHelper: Exception={0}", e.Message);
                PackageFileName = string.Empty;
                targetPath = string.Empty;
                packagePath = string.Empty;
            }
        }

        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the flag is set; nothing else is released, so repeated calls have no further
            // effect.
            if (!this.disposeCheck)
            {
                this.disposeCheck = true;
            }
        }
        #endregion

        #region Member functions

        /// <summary>
        /// Install Update: Un-pack nCounter Update Payload
        /// </summary>
        /// <param name="StatusCode">error return from the service</param>
        /// <returns></returns>
        public bool UnpackPayload(out int StatusCode)
        {
            Error = string.Empty;
            // StatusCode becomes -1 only when the package file is missing, before any process is
            // started.
            StatusCode = 0;

            if (!FindPackage())
            {
                StatusCode = -1;
                return false;
            }

            // When clearing fails, StatusCode stays 0, so callers must check the return value and
            // Error rather than the code alone.
            if (!ClearTarget())
                return false;

            // The call blocks until the installer exits; any nonzero exit code is passed back
            // through StatusCode and treated as failure.
            using (Process process = Process.Start(string.Format("{0}\\{1}", packagePath, PackageFileName), " /quiet /norestart"))
            {
                process.WaitForExit();
                StatusCode = process.ExitCode;
            }
            if (StatusCode != 0)
            {
                Error = string.Format("Package unload error status code {0}", StatusCode);
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// For uninstalling update. Delete the staging folder
        /// </summary>
        /// <returns>true on success</returns>
        public bool CleanUp()
        {
            try
            {
                // The folder name is read again here rather than taken from constructor state,
                // because the one-path constructor never reads the registry.
                using (var key = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64).OpenSubKey(packageReg))
                {
                    if (key != null)
                    {
                        string FolderName = (string)key.GetValue(packageFolderKey, string.Empty);
                        if (string.IsNullOrEmpty(FolderName))
                        {
                            Error = string.Format("UpdatePackageHelper: Cleanup failed to initialize target path");
                            return false;
                        }
                        // The field is overwritten in place. For example, "C:\Stage" with folder
                        // "Pkg" becomes "C:\Stage\Pkg", and a second call on the same instance
                        // appends "Pkg" again.
                        targetPath = Path.Combine(targetPath, FolderName);

                        // An already missing folder counts as success, and no uninstaller is run.
                        if(!Directory.Exists(targetPath))  // this means the staging folder has already been deleted
                        {
                            return true; // nothing left to do
                        }
                    }
                    else
                    {
                        Error = "UpdatePackageHelper: Cleanup failed to initialize configuration " + Environment.MachineName;
                        return false;
                    }
                }

                // Delete the previously staged executable
                if (!ClearTarget())
                {
                    Error = "UpdatePackageHelper failed to clean up the payload folder";
                    return false;
                }

                string packageDisplayName = "nCounterProUpdatePackage";
                // FindIndex takes the first installed entry whose publisher and name contain the
                // given substrings, so a longer name that includes the display name also matches.
                List<AppVersionData> AppsInstalled = TalviTo.IOUtilites.SystemSoftwareUtilities.GetInstalledAppList();
                int appIndex = AppsInstalled.FindIndex(x => x.Publisher.Contains("TalviTo") && x.Name.Contains(packageDisplayName));
                if (appIndex > -1)
                {
                    string PackageID = AppsInstalled[appIndex].GUID; // package uninstall ID
                    if (!string.IsNullOrEmpty(PackageID))
                    {
                        // The uninstaller path is built from the entry's GUID and the display name
                        // under the package cache folder, and the call blocks until the process
                        // exits.
                        using (Process process = Process.Start("\"C:\\ProgramData\\Package Cache\\" + PackageID + "\\" + packageDisplayName + ".exe\"", " /uninstall /quiet"))
                        {
                            process.WaitForExit();
                            if (process.ExitCode != 0)
                            {
                                Error = string.Format("Could not uninstall update package - exit code: {0}", process.ExitCode);
                                return false;
                            }
                        }
                    }
                    else
                    {
                        Error = "Update Manager cleaning process could not find the package ID";
                        return false;
                    }
                }
                else
                {
                    // Reaching this point means the staging folder was already deleted, yet the
                    // result is still failure.
                    Error = "Update Manager cleaning process could not find the package";
                    return false;
                }
                return true;
                
            }
            catch (Exception e)
            {
                // Registry, directory, list lookup and process start failures all end up here as a
                // false result.
                Error = "Update Manager cleaning process exception: " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// Find the package in the expected path
        /// </summary>
        /// <returns>true on success</returns>
        private bool FindPackage()
        {
            Error = string.Empty;
            // An empty name, an empty path or a missing file all give the same message.
            if (string.IsNullOrEmpty(this.PackageFileName) || string.IsNullOrEmpty(packagePath) || !File.Exists(Path.Combine(packagePath, this.PackageFileName)))
            {
                Error = "UpdatePackageHelper: Package file not found";
                return false;
            }

            return true;
        }

        public bool GetVersion(out Version PackageVersion)
        {
            PackageVersion = null;

            if (!FindPackage())
                return false;

            return Version.TryParse(FileVersionInfo.GetVersionInfo(Path.Combine(packagePath, PackageFileName)).FileVersion, out PackageVersion);
        }

        /// <summary>
        /// Clean-up before staging
        /// </summary>
        /// <returns>true if prior payload removed</returns>
        private bool ClearTarget()
        {
            Error = string.Empty;
            // Empty when the configuration lookup failed, so no delete is attempted against a
            // relative or root path.
            if (string.IsNullOrEmpty(targetPath))
            {
                Error = "UpdatePackageHelper: Missing Target Path";
                return false;
            }

            // A folder that does not exist already counts as cleared.
            if(!Directory.Exists(targetPath))
                return true;

            try
            {
                // The delete is recursive; a locked or protected file raises an exception, which
                // becomes a false result with its message in Error.
                Directory.Delete(targetPath, true);
                return true;
            }
            catch (Exception e)
            {
                Error = string.Format("UpdatePackageHelper: Exception={0}", e.Message);
            }

            return false;
        }

        #endregion
    }
}
