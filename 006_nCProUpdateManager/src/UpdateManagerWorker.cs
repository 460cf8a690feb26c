/*
 * Runs a staged software update on an instrument PC. It enables a USB port and finds the drive,
 * unpacks an update package into the InstallShell folder, reads the instrument-specific JSON
 * manifest and the release notes, installs one manifest stage of MSI, MSU and WDAC items, and
 * writes a report and an event-log export back to the drive. The instrument type, DA or PS, is
 * fixed once in the constructor and selects the USB name, manifest file, registry version key and
 * WDAC mode. A registry value holding the next stage index carries progress across reboots.
 * InstallUpdates needs the manifest loaded by ReadManifest, which in turn needs the payload
 * unpacked by UnloadPayload or left by an earlier run.
 */
using System;

using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Configuration;

using ArchiveUtilities;
using TalviTo.IOUtilites;


namespace nCProUpdateManager
{
    /// <summary>
    /// A single shared instance whose fields carry state between the public steps: the source
    /// drive, the loaded manifest, the stage index and the list of applied items.
    /// </summary>
    class UpdateManagerWorker
    {
        #region Delegates

        /// <summary>
        /// Signature of the status notifications; each carries one message string.
        /// </summary>
        public delegate void UMWorkerStatusEventHandler(object sender, WorkerStatusEventArgs e);

        /// <summary>
        /// Signature of the error notifications, raised whenever Error is set to non-empty text and
        /// by some explicit RaiseErrorEvent calls.
        /// </summary>
        public delegate void UMWorkerErrorEventHandler(object sender, WorkerErrorEventArgs e);


        #endregion Delegates

        #region Constants
        /// <summary>
        /// Root folder where the payload is unpacked and from which the installers run; it is also
        /// handed to UpdateInstallHelper through InstallerSettings. The manifest and release notes
        /// are looked up in its Installer subfolder.
        /// </summary>
        private const string fileTargetPath = @"C:\TalviTo\InstallShell";
        /// <summary>
        /// Only the existence of this folder is checked: present means DA, absent means PS.
        /// </summary>
        private const string instTypeCheckDir = @"C:\TalviTo\ncounter";
        private const string umwInstallScriptDir = "Installer";

        /// <summary>
        /// Passed to USBControl.ControlUSBHub to pick the hub; GetUSBMfg chooses between this and
        /// USBMfgPS by instrument type.
        /// </summary>
        private const string USBMfgDA = "renesas";
        private const string USBMfgPS = "generic*usb";
        
        /// <summary>
        /// Folder created on the USB drive that receives both the exported report and the event log
        /// file.
        /// </summary>
        private const string umwOutputFolder = "Update_Manager_Output";

        private const string ManifestNamePS = "SWManifest_PS.json";
        private const string ManifestNameDA = "SWManifest_DA.json";
        private const string ReleaseNotesFileName = "ReleaseNotes.txt";

        /// <summary>
        /// Installing or rolling back an MSI whose name ends with this sets RebootRequired.
        /// </summary>
        private const string corePatchFileName = "CorePatch.msi";

        /// <summary>
        /// Both version keys name WOW6432Node and are opened in the 64-bit registry view, so they
        /// reach the 32-bit application branch under HKLM.
        /// </summary>
        private const string RegKeySWVersionDA =
                        @"SOFTWARE\WOW6432node\TalviTo\nCounter\DigitalAnalyzer";
        private const string RegKeySWVersionPS =
                        @"SOFTWARE\WOW6432node\TalviTo\nCounter Prep Station";
        /// <summary>
        /// Name of the string value holding the installed version; NewUpdateCheck reads it and
        /// UpdateVersion writes it.
        /// </summary>
        private const string RegSubKeySWVersion = "LSVersion";

        /// <summary>
        /// Registry value under InstallShellKey holding the next stage index to run; 0 means no
        /// update is pending.
        /// </summary>
        private const string UpdateInProgVal = "UpdateInProgress";
        private const string InstallShellKey = @"SOFTWARE\WOW6432Node\TalviTo\InstallShell";

        #endregion Constants

        #region members
        /// <summary>
        /// Holds the installed version captured by NewUpdateCheck, which RollBackUpdate restores.
        /// While it still has this starting text, UpdateVersion treats it as the default and writes
        /// nothing, so a rollback with no captured version leaves the registry alone.
        /// </summary>
        private string OldVersion = "6.0.0.331";

        InstallerSettings umwInstallerSettings;

        /// <summary>
        /// Shared USB controller; its Error and USBPath are read after each call.
        /// </summary>
        TalviTo.IOUtilites.USBControl umwUSB;
        InstrumentType umwInstrument;
        /// <summary>
        /// Drive path found by UnloadPayload; it is used only to locate the package.
        /// </summary>
        string umwSrcDrive;
        string umwError;

        UpdateReportHelper umwReportHelper;


        #endregion members

        #region Events

        /// <summary>
        /// Decided once in the constructor. It selects the USB name, manifest file, version
        /// registry key and WDAC mode, and whether audit events and database version records are
        /// written.
        /// </summary>
        private enum InstrumentType
        {
            DA,
            PS
        }

        /// <summary>
        /// Raised for progress text; some failure paths also use it to repeat the error text.
        /// </summary>
        public event UMWorkerStatusEventHandler UMWorkerStatusEvent;

        protected virtual void RaiseStatusEvent(string msg)
        {
            // Null-conditional invoke: with no subscribers the message is dropped.
            UMWorkerStatusEvent?.Invoke(this, new WorkerStatusEventArgs(msg));
        }

        public event UMWorkerErrorEventHandler UMWorkerErrorEvent;

        protected virtual void RaiseErrorEvent(string msg)
        {
            // Every error event carries the Error entry type.
            UMWorkerErrorEvent?.Invoke(this, new WorkerErrorEventArgs(msg, EventLogEntryType.Error));
        }
        #endregion Events

        #region Properties
        /// <summary>
        /// Gets the last error message
        /// </summary>
        public string Error
        {
            get
            {
                return umwError;
            }
            private set
            {
                // Setting Error raises the error event for non-empty text, so most failure paths
                // notify subscribers just by assigning it; assigning empty or null clears the
                // message silently.
                if (!string.IsNullOrEmpty(value))
                {
                    RaiseErrorEvent(value);
                }

                umwError = value;
            }

        }

        /// <summary>
        /// Gets install success status
        /// </summary>
        public bool InstallSuccess
        {
            get;
            private set;
        }

        /// <summary>
        /// True only when the current InstallUpdates call applied at least one item. An MSU found
        /// already installed leaves it false, and a rollback resets it.
        /// </summary>
        public bool SomethingInstalled
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets list of S/W applied successfully
        /// </summary>
        public List<UpdateFile> InstalledSWList
        {
            // Items are only ever added, so the list holds every item applied since the instance
            // was created, and RollBackUpdate walks all of them.
            get;
            private set;
        }

        /// <summary>
        /// Gets the manifest 
        /// </summary>
        public SWManifest UpdateManifest
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the Release Notes
        /// </summary>
        public string[] ReleaseNotes
        {
            get;
            private set;
        }

        /// <summary>
        /// Indicates whether a reboot is required; triggered by installing the core patch, WDAC policy and OS updates
        /// </summary>
        public bool RebootRequired
        {
            // Set true by core patch, MSU and WDAC installs, by moving on to a further stage, and
            // by some rollbacks; nothing in this class sets it back to false.
            get;
            private set;
        }

        /// <summary>
        /// True when the registry stage read at construction was above 0; it makes NewUpdateCheck
        /// skip the version comparison. Only RemovePayload sets it back to false.
        /// </summary>
        public bool UpdateInProgress
        {
            get;
            private set;
        }

        /// <summary>
        /// Index into UpdateManifest.Stage of the stage that InstallUpdates will run. It is loaded
        /// from the registry at construction and reset to 0 by RemovePayload.
        /// </summary>
        public int UpdateStage
        {
            get;
            private set;
        }

        #endregion Properties

        #region Singleton instance
        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safe mode, so the constructor runs once, on first
        /// access to Instance.
        /// </summary>
        private static readonly Lazy<UpdateManagerWorker> lazy =
            new Lazy<UpdateManagerWorker>(() => new UpdateManagerWorker());

        public static UpdateManagerWorker Instance { get { return lazy.Value; } }
        #endregion Singleton instance
        /// <summary>
        /// Private, so Instance is the only way to get a worker. No handler can be attached before
        /// it finishes, so an error from CheckUpdateInProgress here reaches no subscriber and stays
        /// only in Error. A non-empty USBSimPath app setting replaces the USB drive with that path
        /// in EnableUSBDrive and DisableUSBDrive.
        /// </summary>
        private UpdateManagerWorker()
        {
            // convenience
            umwInstallerSettings = new InstallerSettings() { InstallerPath = fileTargetPath };
            umwUSB = TalviTo.IOUtilites.USBControl.Instance;

            // set instrument type
            umwInstrument = Directory.Exists(instTypeCheckDir)? InstrumentType.DA : InstrumentType.PS;

            // set a copy of installed software list
            InstalledSWList = new List<UpdateFile>();

            // get a report helper
            umwReportHelper = UpdateReportHelper.Instance;

            // for simulation
            usbSimPath = System.Configuration.ConfigurationManager.AppSettings["USBSimPath"];

            // Check if we're resuming an update
            UpdateInProgress = CheckUpdateInProgress();
        }

        /// <summary>
        /// The field initializer runs before the constructor body, which overwrites it with the app
        /// setting; AppSettings yields null for an absent key, which the IsNullOrEmpty checks treat
        /// like empty.
        /// </summary>
        private string usbSimPath = string.Empty;

        /// <summary>
        /// Handles the unloading of the payload from the USB drive
        /// </summary>
        /// <returns>status of the activity</returns>
        public bool UnloadPayload()
        {
            try
            {
                // activate USB
                RaiseStatusEvent("Looking for usb drive...");

                // Gets a drive path, or empty after EnableUSBDrive has already set and raised
                // Error.
                umwSrcDrive = EnableUSBDrive();

                if (string.IsNullOrEmpty(umwSrcDrive))
                {
                    // Repeats the text left in Error by EnableUSBDrive as a status message.
                    RaiseStatusEvent(Error);
                    return false;
                }

                RaiseStatusEvent("Looking for update package...");

                // Opens the package on the source drive with the InstallShell folder as the unpack
                // target. Problems are reported through the helper's Error rather than an
                // exception, and Dispose runs on every return from this block.
                using (var umwPackage = new UpdatePackageHelper(umwSrcDrive, fileTargetPath))
                {
                    if (!string.IsNullOrEmpty(umwPackage.Error))
                    {
                        Error = umwPackage.Error ?? "";
                        RaiseStatusEvent("Cannot find the update package");
                        return false;
                    }

                    // preliminary check for an update
                    int Status = 0;
                    Version version;

                    RaiseStatusEvent("Verifying update package...");
                    if (!umwPackage.GetVersion(out version))
                    {
                        Error = umwPackage.Error + " Package not found";
                        RaiseErrorEvent("Invalid package version");
                        return false;
                    }

                    // see if newer version is already installed
                    var appInfo = TalviTo.IOUtilites.SystemSoftwareUtilities.GetInstalledAppList()
                            .Find(x => x.Name == umwPackage.PackageFileName.Substring(0, umwPackage.PackageFileName.Length - 4));

                    // The name lookup above drops the last four characters, a dot and a
                    // three-letter extension, from the package file name: a package Foo.msi
                    // matches an installed entry named Foo. With Foo 2.0 installed, a package
                    // version of 2.0 or 1.9 stops here, and an installed version that does not
                    // parse throws into the catch.
                    if (appInfo != null &&
                        Version.Parse(appInfo.Version) >= version)
                    {
                        RaiseStatusEvent("Newer or same package is already installed");
                        Error = umwPackage.Error + " Newer or same version already installed";
                        RaiseErrorEvent("Invalid package version");
                        return false;
                    }

                    RaiseStatusEvent("Unpacking the update payload...");
                    // The helper's numeric status is folded into Error as "message - Status:n" so
                    // that the code is kept.
                    if (!umwPackage.UnpackPayload(out Status))
                    {
                        Error = string.Format("{0} - Status:{1}", umwPackage.Error, Status);
                        RaiseStatusEvent("Failed to unpack the update payload");
                        return false;
                    }
                }

                // Reached only after a successful unpack; the early returns above and the catch
                // leave the port as EnableUSBDrive set it.
                DisableUSBDrive();
            }
            catch (Exception ex)
            {
                // Any exception, including one from version parsing, becomes a false result with
                // its message in Error.
                Error = "Exception occured: " + ex.Message;
                RaiseStatusEvent("Update Manager encountered a problem.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes unpacted payload
        /// </summary>
        public bool RemovePayload()
        {
            RaiseStatusEvent("Cleaning up the payload...");

            try
            {
                // Clears the registry stage and both in-memory stage fields first, so even if
                // cleanup fails the next start will not resume a stage.
                SetUpdateInProgress(0);
                UpdateInProgress = false;
                UpdateStage = 0;
                // Built with only the target path, since cleanup needs no source drive.
                using (var umwPackage = new UpdatePackageHelper(fileTargetPath))
                {
                    if (!umwPackage.CleanUp())
                    {
                        Error = umwPackage.Error;
                        return false;
                    }
                }

                return true;
            }
            catch(Exception ex)
            {
                Error = "Payload removal exception: " + ex.Message;
                return false;
            }

        }

        /// <summary>
        /// Reads the software update manifes
        /// </summary>
        /// <returns>Status of the activity</returns>
        public bool ReadManifest()
        {
            string manifestFile;
            // The manifest is looked for in the unpacked payload, under a name chosen by
            // instrument type.
            if (string.IsNullOrEmpty(manifestFile = FindManifest()))
            {
                Error = "Manifest file not found";
                
                // Reset interrupted update
                if (UpdateInProgress)
                {
                    // Clears the registry stage so the next start does not try to resume without a
                    // manifest; this instance's UpdateInProgress and UpdateStage keep their
                    // values.
                    SetUpdateInProgress(0);
                }

                return false;
            }

            RaiseStatusEvent("Checking for necessary updates...");

            try
            {
                // JSON text that deserializes to null leaves UpdateManifest null, and the Version
                // access below then throws into the catch.
                UpdateManifest = JsonConvert.DeserializeObject<SWManifest>(File.ReadAllText(manifestFile));

                // A resumed update always passes; otherwise the installed registry version must be
                // below the manifest version.
                if (!NewUpdateCheck(UpdateManifest.Version))
                {
                    // NewUpdateCheck clears Error when it finds the version key. An empty Error
                    // here means the check ran and the system is current, while non-empty text
                    // means the registry read or the parse failed.
                    if (string.IsNullOrEmpty(Error))
                    {
                        Error = "Current software version is at or above supplied update";
                        RaiseStatusEvent("Your system is already up to date");
                    }
                    else
                    {
                        RaiseStatusEvent("Update Manager failed to read configuration");
                    }

                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Error = "Manifest file not accessible: " + ex.Message;
                RaiseStatusEvent("Cannot read update manifest");

                return false;
            }
        }

        /// <summary>
        /// Reads the Release notes for the update
        /// </summary>
        /// <returns>Status of the activity</returns>
        public bool ReadNotes()
        {
            string notesFileName;
            // The release notes file has the same name for both instrument types.
            if (string.IsNullOrEmpty(notesFileName = FindReleaseNotes()))
            {
                Error = "Release notes file not found";
                return false;
            }

            try
            {
                // Each line of the file becomes one array element; an empty file gives an empty
                // array and still succeeds.
                ReleaseNotes = File.ReadAllLines(notesFileName);
                return true;
            }
            catch(Exception ex)
            {
                Error = "Error reading Release notes:" + ex.Message;
                return false;
            }

        }

        /// <summary>
        /// Installs the update stages from the manifest
        /// </summary>
        /// <returns>Install success status</returns>
        public bool InstallUpdates()
        {
            // Clears the previous result; assigning empty text raises no error event.
            Error = "";
            SomethingInstalled = false;
            InstallSuccess = false;
            // Needs UpdateManifest from a successful ReadManifest, because it is read here before
            // the try. With 3 stages the valid indices are 0 to 2, so a registry stage of 3 stops
            // here.
            if (UpdateStage > UpdateManifest.Stage.Count - 1)
            {
                Error = "Stage is out of bounds";
                RaiseErrorEvent("UpdateManager unable to continue the update");

                return InstallSuccess;
            }

            try
            {
                RaiseStatusEvent("Starting application installation...");

                // One helper serves every item of the stage and is disposed once the loop and the
                // follow-up steps end.
                using (var installHelper = new UpdateInstallHelper(umwInstallerSettings))
                {
                    // Items are handled in manifest order, and the first failure breaks out.
                    // InstallSuccess holds the result of the last handled item, so a stage whose
                    // list is empty or holds only other extensions ends with it false and goes to
                    // rollback.
                    foreach (var package in UpdateManifest.Stage[UpdateStage].FileList)
                    {
                        // The suffix checks are case-sensitive, so an item ending in .MSI matches
                        // none of the branches and is skipped.
                        if (package.FileName.EndsWith(".msi"))
                        {
                            if (!installHelper.UpdateMsi(package.FileName))
                            {
                                Error = installHelper.Error;
                                RaiseStatusEvent(package.FileName + ": Failed to install");
                                InstallSuccess = false;
                                break;
                            }
                            // An item is recorded for rollback, the audit event and the report
                            // only after the installer reported success.
                            InstalledSWList.Add(package);
                            InstallSuccess = true;
                            SomethingInstalled = true;

                            RaiseStatusEvent(package.FileName + ": Update succeeded");
                            umwReportHelper.UpdaterReport.AddItem(new ReportItem(package.FileName, package.Version, ReportItem.ReportItemType.MSI));

                            // The core patch is the only MSI that asks for a reboot.
                            if (package.FileName.EndsWith(corePatchFileName))
                            {
                                RebootRequired = true;
                            }
                        }
                        else if (package.FileName.EndsWith(".msu"))
                        {
                            const string kbString = "kb";
                            const int kbNameLength = 9;

                            // get list of current KBs
                            string checkKbName = package.FileName.Substring(package.FileName.IndexOf(kbString, StringComparison.OrdinalIgnoreCase), kbNameLength); // assuming KB is in filename
                            // The KB id is the 9 characters starting at the first "kb" in any
                            // case: windows-kb1234567-x64.msu gives kb1234567, upper-cased to
                            // KB1234567 and matched against the installed hotfix names. A name
                            // with no "kb", or with too few characters after it, makes Substring
                            // throw into the outer catch.
                            if (SystemSoftwareUtilities.GetHotFixes().Exists(x => x.Name == checkKbName.ToUpper()))
                            {
                                RaiseStatusEvent(package.FileName + ": Already installed");
                                // An already present update counts as success but is not added to
                                // InstalledSWList, so a rollback never removes it and
                                // SomethingInstalled is not set.
                                InstallSuccess = true;
                            }
                            else
                            {
                                if (!installHelper.UpdateOS(package.FileName))
                                {
                                    Error = installHelper.Error;
                                    RaiseStatusEvent(package.FileName + ": Failed to update");
                                    InstallSuccess = false;
                                    break;
                                }
                                InstalledSWList.Add(package);
                                InstallSuccess = true;
                                SomethingInstalled = true;

                                RaiseStatusEvent(package.FileName + ": Update succeeded");
                                // OS updates are reported with today's date as the version text.
                                umwReportHelper.UpdaterReport.AddItem(new ReportItem(package.FileName, DateTime.Today.ToString(), ReportItem.ReportItemType.KB));
                                RebootRequired = true;
                            }

                        }
                        else if (package.FileName.EndsWith(".enforce") ||
                                package.FileName.EndsWith(".audit"))
                        {
                            // Fails if the call returns false or leaves any error text. The call
                            // receives only whether this is a DA instrument, not the file name, so
                            // every .enforce or .audit item triggers the same call.
                            if (!installHelper.UpdateWDAC(umwInstrument == InstrumentType.DA) ||
                                !String.IsNullOrEmpty(installHelper.Error))
                            {
                                Error = installHelper.Error;
                                RaiseStatusEvent("WDAC Policy: Failed to update");
                                InstallSuccess = false;
                                break;
                            }
                            InstalledSWList.Add(package);
                            InstallSuccess = true;
                            SomethingInstalled = true;

                            RaiseStatusEvent("WDAC Policy: Update succeeded");
                            umwReportHelper.UpdaterReport.AddItem(new ReportItem(package.FileName, package.Version, ReportItem.ReportItemType.WDAC));
                            RebootRequired = true;
                        }
                    }

                    // Rollback walks all of InstalledSWList, including items applied by earlier
                    // calls in this process, and then restores the captured version.
                    if (!InstallSuccess)
                    {
                        RaiseStatusEvent("Update Manager ran into an issue. Rolling back update attempt...");
                        RollBackUpdate();
                        RaiseStatusEvent("Update Manager finished cleaning up this update atempt.");
                        SomethingInstalled = false;
                    }
                    else
                    {
                        RaiseStatusEvent("Update Manager finished applying updates");
                        // With 2 stages and UpdateStage 0, the registry gets 1 and a reboot is
                        // requested. The next start reads 1 and resumes; after stage 1 succeeds,
                        // the registry is reset to 0 and the manifest version is written. The
                        // in-memory UpdateStage is not advanced here.
                        if (UpdateStage < UpdateManifest.Stage.Count - 1)
                        {
                            SetUpdateInProgress(UpdateStage + 1);
                            RebootRequired = true;
                        }
                        else
                        {
                            SetUpdateInProgress(0);
                            if (!UpdateVersion(UpdateManifest.Version))
                            {
                                // The stage still counts as installed when the version write
                                // fails; InstallSuccess stays true.
                                Error = "Failed to update version number";
                                RaiseStatusEvent("Update Manager encountered a problem updating the version number.");
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // An exception returns before the audit event is written and without rolling back
                // items applied so far in this call.
                Error = "Exception occured: " + ex.Message;
                RaiseStatusEvent("Update Manager encountered a problem.");
                InstallSuccess = false;
                return InstallSuccess;
            }

            // Only DA instruments write an audit event, for both success and failure results.
            if (umwInstrument == InstrumentType.DA)
            {
                AddInstallAuditEvent();
            }
            return InstallSuccess;
        }

        /// <summary>
        /// Writes install records to USB
        /// </summary>
        /// <returns>write status</returns>
        public bool OutputRecords()
        {
            RaiseStatusEvent("Looking for usb drive...");
            
            // Enables the port again and looks the drive path up afresh rather than reusing
            // umwSrcDrive.
            var outputPath = EnableUSBDrive();
            if (string.IsNullOrEmpty(outputPath))
            {
                RaiseStatusEvent("Unable to find the usb drive");
                return false;
            }

            // add version if it updated
            if (InstallSuccess)
            {
                // The report carries the manifest version only when the last InstallUpdates call
                // succeeded.
                umwReportHelper.UpdaterReport.ReportVersion = UpdateManifest.Version;
            }

            // Report and logs both go into the Update_Manager_Output folder on the drive.
            if (!umwReportHelper.UpdaterReport.Export(Path.Combine(outputPath, umwOutputFolder)))
            {
                Error = umwReportHelper.UpdaterReport.Error;
                RaiseStatusEvent("Unable to export report");
                return false;
            }
            else
            {
                RaiseStatusEvent("Report exported. Exporting logs up to this step..");
                if (!OutputLogs(outputPath))
                {
                    Error = "Output logs failed";
                    RaiseStatusEvent("Unable to export logs");
                    return false;
                }

                // The port is switched off only when both exports succeed.
                DisableUSBDrive();
            }

            return true;
        }

        /// <summary>
        /// Outputs application logs as backup
        /// </summary>
        /// <param name="OutputPath">Location of USB drive</param>
        /// <returns>write status</returns>
        public bool OutputLogs(string OutputPath)
        {
            if (string.IsNullOrEmpty(OutputPath))
            {
                Error = "No drive for log export";
                return false;
            }

            try
            {
                // Creates the output folder if it is missing, so this works even when no report
                // export ran first.
                string outFolder = Path.Combine(OutputPath, umwOutputFolder);
                if (!Directory.Exists(outFolder))
                {
                    Directory.CreateDirectory(outFolder);
                }
                // Despite the .evt extension, the file is comma-separated text with a header row.
                string logName = string.Format("{0}\\UpdateManager.evt",
                                                outFolder);
                string logRecord;

                using (EventLog evtLog = new EventLog("Application"))
                {
                    // Opened with append false, so any earlier file of this name is overwritten.
                    using (TextWriter tw = new StreamWriter(logName, false))
                    {
                        tw.WriteLine("Type, DateTime, Source, Message");
                        // Walks the whole Application event log and keeps the entries from this
                        // program's event source. Times are written as yyyyMMdd HH:mm:ss, and
                        // messages are written as they are, without quoting.
                        foreach (EventLogEntry entry in evtLog.Entries)
                        {
                            if (entry.Source == "nCProUpdateManager") // indicating s/w generated event
                            {
                                logRecord = string.Format("{0},{1},{2},{3}",
                                            entry.EntryType.ToString(),
                                            entry.TimeGenerated.ToString("yyyyMMdd HH:mm:ss"),
                                            entry.Source,
                                            entry.Message);
                                tw.WriteLine(logRecord);
                            }
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any failure to read the log or write the file becomes a false result.
                Error = "Log export exception: " + ex.Message;

                return false;
            }

        }

        #region private_methods

        /// <summary>
        /// Checks registry update flag to determine if we're resuming an update attempt
        /// </summary>
        private bool CheckUpdateInProgress()
        {
            try
            {
                // Opens HKLM in the 64-bit view; InstallShellKey names WOW6432Node explicitly to
                // reach the 32-bit branch.
                RegistryKey localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                // If the key does not exist, OpenSubKey returns null and the GetValue call throws
                // into the catch. A missing value gives the default 0, and a value that is not a
                // DWORD fails the int cast and lands in the catch the same way.
                using (RegistryKey swKey = localMachineKey.OpenSubKey(InstallShellKey))
                {
                    // Get registry value
                    UpdateStage = (int)swKey.GetValue(UpdateInProgVal, 0);
                    // UpdateStage is set as a side effect, so stage 0 stands both for "nothing
                    // pending" and for "start at the first stage".
                    return UpdateStage > 0;
                }
            }
            catch (Exception ex)
            {
                Error = "CheckInProgress Exception occured: " + ex.Message;
                RaiseStatusEvent("Update Manager encountered a problem.");
                return false;
            }
        }
        
        private void SetUpdateInProgress(int StageVal)
        {
            try
            {
                RegistryKey localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                // Opened writable. Any failure, including a missing key, is reported only through
                // Error and a status event, never returned to the caller.
                using (RegistryKey swKey = localMachineKey.OpenSubKey(InstallShellKey, true))
                {
                    // Written as an int, so the value is stored as a DWORD that
                    // CheckUpdateInProgress can cast back.
                    swKey.SetValue(UpdateInProgVal, StageVal);
                }
            }
            catch (Exception ex)
            {
                Error = "SetInProgress Exception occured: " + ex.Message;
                RaiseStatusEvent("Update Manager encountered a problem.");
            }
        }

        private void AddInstallAuditEvent()
        {
            // Falls back to a fixed text when the manifest has no version.
            String eventVersion = String.IsNullOrEmpty(UpdateManifest.Version) ? "no manifest version" : UpdateManifest.Version;
            Dictionary<string, string> eventStatus = new Dictionary<string, string>();
            eventStatus.Add("SWUpdateStatus", InstallSuccess ? "Success" : "Fail");
            eventStatus.Add("SWUpdateVersion", eventVersion);

            // The installed list is added only on success with at least one item applied. Items
            // A.msi 1.2 and B.msu 3 give "A.msi:1.2, B.msu:3" once the trailing comma and space
            // are trimmed.
            if (InstallSuccess && SomethingInstalled)
            {
                string installedItemList = "";
                foreach (var item in InstalledSWList)
                {
                    installedItemList += (item.FileName + ":" + item.Version + ", ");
                }
                eventStatus.Add("InstalledList", installedItemList.Trim(new char[] { ',', ' ' }));
            }

            UpdateAuditHelper.Instance.AddEvent(UpdateAuditHelper.AuditType.SoftwareUpdate, eventStatus);
            // Errors from the audit helper are copied into Error, which raises the error event.
            if (!String.IsNullOrEmpty(UpdateAuditHelper.Instance.Error))
            {
                Error = UpdateAuditHelper.Instance.Error;
            }
        }

        /// <summary>
        /// Gets the USB manufacture name based on instrument type.
        /// </summary>
        /// <returns>name of the drive manufacturer</returns>
        private string GetUSBMfg()
        {
            string usbMfg;

            // Any instrument that is not DA uses the PS name.
            if (umwInstrument == InstrumentType.DA)
            {
                usbMfg = USBMfgDA;
            }
            else
            {
                // Prep station
                usbMfg = USBMfgPS;
            }

            return usbMfg;
        }

        /// <summary>
        /// Enables the flash drive
        /// </summary>
        /// <returns>path of the drive</returns>
        private string EnableUSBDrive()
        {
            // A simulation path bypasses all USB handling and is returned as the drive path
            // without checking that it exists.
            if (!string.IsNullOrEmpty(usbSimPath))
            {
                return usbSimPath;
            }

            // enable both USB drives
            string usbMfg = GetUSBMfg();
            // False here enables the hub, and DisableUSBDrive passes true. "0" is the only result
            // treated as success; any other text goes into the error message.
            string retVal = umwUSB.ControlUSBHub(false, usbMfg);
            if (retVal != "0")
            {
                // error
                string errorMsg = "Failed to enable USB port.\nStatus: " + retVal + ". ";
                if (!string.IsNullOrEmpty(umwUSB.Error))
                {
                    errorMsg += "\nError: " + umwUSB.Error;
                }
                Error = errorMsg;
                return string.Empty;
            }
            else
            {
                // After enabling, the drive must still be located; USBPath is read only when
                // FindUSBDrive succeeded.
                if (!umwUSB.FindUSBDrive())
                {
                    Error = "USB drive not found";
                    return string.Empty;
                }
            }

            return umwUSB.USBPath;
        }

        /// <summary>
        /// Disables the flash drive
        /// </summary>
        private void DisableUSBDrive()
        {
            // There is nothing to switch off when a simulation path is in use.
            if (!string.IsNullOrEmpty(usbSimPath))
            {
                return;
            }

            // disnable both USB drives

            string usbMfg = GetUSBMfg();
            // This method returns nothing, so after a failure callers carry on with only Error
            // set.
            string retVal = umwUSB.ControlUSBHub(true, usbMfg);
            if (retVal != "0")
            {
                // error
                string errorMsg = "Failed to enable USB port.\nStatus: " + retVal + ". ";
                if (!string.IsNullOrEmpty(umwUSB.Error)) { errorMsg += "\nError: " + umwUSB.Error; }
                Error = errorMsg;
            }
        }

        /// <summary>
        /// Finds the Manifest file
        /// </summary>
        /// <returns>Manifest file path</returns>
        private string FindManifest()
        {
            // Builds the Installer subfolder path under fileTargetPath plus the DA or PS manifest
            // name; an empty result tells the caller the file is absent.
            string path = fileTargetPath + "\\" + umwInstallScriptDir + "\\";
            if (umwInstrument == InstrumentType.DA)
            {
                path += ManifestNameDA;
            }
            else
            {
                path +=  ManifestNamePS;
            }

            if (!File.Exists(path))
            {
                return string.Empty;
            }

            return path;
        }

        /// <summary>
        /// Finds the Release notes file
        /// </summary>
        private string FindReleaseNotes()
        {
            string path = fileTargetPath + "\\" + umwInstallScriptDir + "\\" + ReleaseNotesFileName;

            if (!File.Exists(path))
            {
                return string.Empty;
            }

            return path;
        }

        /// <summary>
        /// Checks if update is newer than installed
        /// </summary>
        private bool NewUpdateCheck(string UpdateVersion)
        {
            // The check is skipped while resuming, which also leaves OldVersion at its default, so
            // a rollback in that run does not rewrite the version.
            if (UpdateInProgress)
            {
                return true; // if we're resuming an update, we shouldn't be replacing the version
            }

            RegistryKey localKey;
            RegistryKey localMachineKey;
            RegistryKey swKey = null;

            // read from registry
            string swVersion = "0.0.0.0";
            string swVersionKey;

            swVersionKey = (umwInstrument == InstrumentType.DA ? RegKeySWVersionDA : RegKeySWVersionPS);
            try
            {
                // open the registry key
                localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);

                localMachineKey = localKey.OpenSubKey(swVersionKey);

                if (localMachineKey != null)
                {
                    // Clearing Error here lets ReadManifest tell a plain "not newer" result apart
                    // from a failure.
                    Error = string.Empty;

                    swKey = localMachineKey;

                    swVersion = (string)swKey.GetValue(RegSubKeySWVersion, string.Empty);
                    // An empty version value counts as needing the update and leaves OldVersion
                    // unchanged.
                    if (string.IsNullOrEmpty(swVersion)) { return true; }
                    // Kept so that RollBackUpdate can write it back if this update fails.
                    OldVersion = swVersion;
                }
                else
                {
                    // A missing version key blocks the update.
                    Error = "UpdateManagerWorker failed to read configuration";
                    return false;
                }

                // The result is true only when the installed version is below the manifest version,
                // compared part by part as numbers (5.1.1.1 is below 5.1.11.0); a version that
                // does not parse ends in the catch.
                return Version.Parse(swVersion) < Version.Parse(UpdateVersion);
            }
            catch (Exception ex)
            {
                Error = "UpdateManagerWorker Version Check Exception:" + ex.Message;
                return false;
            }

        }

        /// <summary>
        /// Updates the software version in the system registry
        /// </summary>
        private bool UpdateVersion(string newVersionNumber)
        {
            // Matches the starting value of OldVersion, so a RollBackUpdate with no captured
            // version returns here.
            if (newVersionNumber == "6.0.0.331")
            {
                // default version; no need to touch the registry
                return true;
            }

            RegistryKey localKey;
            RegistryKey localMachineKey;

            string swVersionKey;

            swVersionKey = (umwInstrument == InstrumentType.DA ? RegKeySWVersionDA : RegKeySWVersionPS);
            try
            {
                // open the registry key
                localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);

                // Opened writable; a missing key means failure, not creation.
                localMachineKey = localKey.OpenSubKey(swVersionKey, true);
                if (localMachineKey != null)
                {
                    // Creates a subkey with the same name before writing the string value;
                    // NewUpdateCheck reads the value, not the subkey.
                    localMachineKey.CreateSubKey(RegSubKeySWVersion);
                    localMachineKey.SetValue(RegSubKeySWVersion, newVersionNumber, RegistryValueKind.String);

                    if (umwInstrument == InstrumentType.DA)
                    {
                        // DA instruments also record the version, the current time and the machine
                        // name through the audit helper; its Error is not checked here.
                        UpdateAuditHelper.Instance.SetSWVersioninDB(newVersionNumber, DateTime.Now, Environment.MachineName);
                    }

                    return true;
                }
                else
                {
                    Error = "UpdateManagerWorker failed to update the verision";
                    return false;
                }
            }
            catch (Exception ex)
            {
                Error = "UpdateManagerWorker Version Update Exception:" + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Handles the rolling back of install artifacts
        /// </summary>
        private void RollBackUpdate()
        {
            // Keeps going after a failed item so that every item is attempted, then reports once
            // at the end.
            bool Success = true;

            using (var installHelper = new UpdateInstallHelper(umwInstallerSettings))
            {
                foreach (var item in InstalledSWList)
                {
                    if (item.FileName.EndsWith(".msi"))
                    {
                        // Only MSI and MSU items whose Removable is exactly "yes" are undone; all
                        // others stay installed.
                        if (item.Removable == "yes")
                        {
                            if (!installHelper.RollBackMSI(item.FileName))
                            {
                                Error = "Failed to remove a Examplecorp update";
                                Success = false;
                            }
                            else if (item.FileName.EndsWith(corePatchFileName))
                            {
                                RebootRequired = true;
                            }
                        }
                    }
                    else if (item.FileName.EndsWith(".msu"))
                    {
                        if (item.Removable == "yes")
                        {
                            if (!installHelper.RollBackMSU(item.FileName))
                            {
                                Error = "Failed to remove OS update";
                                Success = false;
                            }
                            else
                            {
                                RebootRequired = true;
                            }
                        }
                    }
                    else if (item.FileName.EndsWith(".enforce") ||
                            item.FileName.EndsWith(".audit"))
                    {
                        // WDAC items are always rolled back, without the file name, and a WDAC
                        // rollback does not set RebootRequired.
                        if (!installHelper.RollBackWDAC(umwInstrument == InstrumentType.DA))
                        {
                            Error = "Failed to roll back WDAC policy";
                            Success = false;
                        }
                    }
                }
            }

            if (!Success)
            {
                RaiseStatusEvent("Update failed to roll back. Please contact Examplecorp");
            }

            // Runs even when some rollbacks failed. It writes the version captured by
            // NewUpdateCheck, or nothing while OldVersion keeps its default.
            UpdateVersion(OldVersion);
        }

        #endregion private_methods

    }
}
