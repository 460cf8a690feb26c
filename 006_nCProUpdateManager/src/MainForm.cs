/*
 * Drives a full-screen update wizard. Its user-control screens are created once, each button
 * handler shows the next screen and hides the current one, and each VisibleChanged handler does
 * that screen's work when it becomes visible. Showing the start screen runs bgwPackageGetter to
 * unload the payload, showing the package contents screen reads the notes and manifest, and
 * showing the progress screen runs bgwUpdateWorker to archive the system and install. The shared
 * UpdateManagerWorker instance holds the package state, errors and results that these steps read
 * in turn, and its status events are logged and echoed on screen. PayloadInFolder decides whether
 * leaving a screen cleans up the payload, and the visibility of RebootLbl decides whether closing
 * the form reboots the machine or launches the program at DUMPath.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using ArchiveUtilities;
using TalviTo.IOUtilites;

namespace nCProUpdateManager
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// The screens are all created once in the constructor and live as long as the form;
        /// navigation only toggles their visibility.
        /// </summary>
        private uctlMainMenu ucMainMenu;
        private uctlHelpScreen ucHelp;
        private uctlInfoScreen ucInfo;
        private uctlPackageContentsScreen ucPackContents;
        private uctlReleaseNotesScreen ucRelNotes;
        private uctlStartUpdateScreen ucStart;
        private uctlUpdateProgressScreen ucProgress;

        /// <summary>
        /// Every LogEvent call writes under this source into the Application log, and the source is
        /// registered on first use if it does not exist.
        /// </summary>
        private const string eventSource = "nCProUpdateManager";
        private const string eventLogName = "Application";

        
        /// <summary>
        /// Started by MainForm_FormClosing whenever no reboot is pending when the form closes.
        /// </summary>
        private const string DUMPath = @"C:\TalviTo\DualUse\Bin\dualusemanager.exe";
        /// <summary>
        /// Folder beside the entry assembly's executable; the help and main menu screens load their
        /// description HTML pages from it by file URI.
        /// </summary>
        private String resourceFolder = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + @"/Resources/";

        /// <summary>
        /// Set each time the package contents screen becomes visible, before HandleManifest runs,
        /// because both the menu text there and GetReleaseNotes read it.
        /// </summary>
        private bool FoundNotes = false;

        /// <summary>
        /// Shared instance from UpdateManagerWorker.Instance holding the package, manifest, notes,
        /// error and install results that the handlers below read after each step.
        /// </summary>
        private UpdateManagerWorker updateWorker;

        /// <summary>
        /// True once bgwPackageGetter reports the package ready. TidyUp and the update completion
        /// handler clear it only when the payload has actually been removed, so a failed removal is
        /// tried again on the next exit.
        /// </summary>
        private bool PayloadInFolder = false;

        public MainForm()
        {
            // Designer layout comes first so the title label, reboot label and form settings exist
            // before the screens are added on top of them.
            InitializeComponent();
            this.FormClosing += MainForm_FormClosing;
            // RebootLbl doubles as the reboot-pending flag: it is made visible only when an
            // install reports that a reboot is required.
            this.RebootLbl.Visible = false;

            //Set up UserControls
            ucMainMenu = new uctlMainMenu();
            ucHelp = new uctlHelpScreen();
            ucInfo = new uctlInfoScreen();
            ucPackContents = new uctlPackageContentsScreen();
            ucRelNotes = new uctlReleaseNotesScreen();
            ucStart = new uctlStartUpdateScreen();
            ucProgress = new uctlUpdateProgressScreen();

            // Handlers are attached to the shared instance, so status and error events raised
            // during any of its calls reach this form.
            updateWorker = UpdateManagerWorker.Instance;
            updateWorker.UMWorkerStatusEvent += UpdateWorker_UMWorkerStatusEvent;
            updateWorker.UMWorkerErrorEvent += UpdateWorker_UMWorkerErrorEvent;

            // These instances replace the ones built in InitializeComponent, and only these have
            // handlers wired.
            bgwUpdateWorker = new BackgroundWorker();
            bgwUpdateWorker.DoWork += BgwUpdateWorker_DoWork;
            bgwUpdateWorker.ProgressChanged += BgwUpdateWorker_ProgressChanged;
            bgwUpdateWorker.RunWorkerCompleted += BgwUpdateWorker_RunWorkerCompleted;

            bgwPackageGetter = new BackgroundWorker();
            bgwPackageGetter.DoWork += BgwPackageGetter_DoWork;
            bgwPackageGetter.ProgressChanged += BgwPackageGetter_ProgressChanged;
            bgwPackageGetter.RunWorkerCompleted += BgwPackageGetter_RunWorkerCompleted;

            // Each setup method wires events before hiding its screen. The VisibleChanged handlers
            // test Visible because they also fire on hiding, so hiding does no work.
            SetupMainMenu();
            SetupHelpScreen();
            SetupInfoScreen();
            SetupStartScreen();
            SetupPkgContentsScreen();
            SetupProgressScreen();
            SetupRelNotesScreen();

            //Add user controls
            this.Controls.Add(ucMainMenu);
            this.Controls.Add(ucHelp);
            this.Controls.Add(ucInfo);
            this.Controls.Add(ucStart);
            this.Controls.Add(ucProgress);
            this.Controls.Add(ucRelNotes);
            this.Controls.Add(ucPackContents);

            // If we are starting up with an Update in Progress, go straight to the package contents
            if (updateWorker.UpdateInProgress)
            {
                ucPackContents.Show();
            }
            else
            {
                // Only this branch sets the title directly; on the other path the package contents
                // screen sets its own title in its VisibleChanged handler.
                lblPageTitle.Text = "Main Menu";
                ucMainMenu.Show();
            }

        }
        #region Setup nCP UserControls
        private void SetupMainMenu()
        {
            //Set up events
            ucMainMenu.VisibleChanged += UcMainMenu_VisibleChanged;
            ucMainMenu.ExitButtonClicked += UcMainMenu_ExitButtonClicked;
            ucMainMenu.HelpButtonClicked += UcMainMenu_HelpButtonClicked;
            ucMainMenu.InfoButtonClicked += UcMainMenu_InfoButtonClicked;
            ucMainMenu.StartButtonClicked += UcMainMenu_StartButtonClicked;

            // The Uri is built from the absolute resourceFolder path, so the page loads from disk
            // beside the executable.
            ucMainMenu.SetDescTarget(new Uri(resourceFolder + "Description_MainMenu.html"));

            ucMainMenu.Hide();
        }
        private void SetupHelpScreen()
        {
            //Set up events
            ucHelp.VisibleChanged += UcHelp_VisibleChanged;
            ucHelp.ExitButtonClicked += UcHelp_ExitButtonClicked;

            ucHelp.SetDescTarget(new Uri(resourceFolder + "Description_Help.html"));
            // Help shows the form's ProductVersion, which comes from the version attributes of
            // this assembly.
            ucHelp.SetVersionLabel(this.ProductVersion);
            //Start Hidden
            ucHelp.Hide();
        }
        private void SetupStartScreen()
        {
            //Set up events
            ucStart.VisibleChanged += UcStart_VisibleChanged;
            ucStart.ExitButtonClicked += UcStart_ExitButtonClicked;
            ucStart.ContinueButtonClicked += UcStart_ContinueButtonClicked;
           

            ucStart.Hide();
        }
        private void SetupInfoScreen()
        {
            //Set up events
            ucInfo.VisibleChanged += UcInfo_VisibleChanged;
            ucInfo.ExitButtonClicked += UcInfo_ExitButtonClicked;

            // The installed software list is gathered only here at startup, so the info screen
            // does not reflect installs made later in the same session.
            ucInfo.FillVersionList(GetInstalledAppList());

            //Start Hidden
            ucInfo.Hide();
        }

        private void SetupPkgContentsScreen()
        {
            //Set up events
            ucPackContents.VisibleChanged += UcPackContents_VisibleChanged;
            ucPackContents.ExitButtonClicked += UcPackContents_ExitButtonClicked;
            ucPackContents.ContinueButtonClicked += UcPackContents_ContinueButtonClicked;
            ucPackContents.ShowNotesButtonClicked += UcPackContents_ShowNotesButtonClicked;

            //Start Hidden
            ucPackContents.Hide();
        }
        private void SetupRelNotesScreen()
        {
            //Set up events
            ucRelNotes.VisibleChanged += UcRelNotes_VisibleChanged;
            ucRelNotes.ExitButtonClicked += UcRelNotes_ExitButtonClicked;

            ucRelNotes.Hide();
        }
        private void SetupProgressScreen()
        {
            //Set up events
            ucProgress.VisibleChanged += UcProgress_VisibleChanged;
            ucProgress.ExitButtonClicked += UcProgress_ExitButtonClicked;
           
            ucProgress.Hide();
        }
        #endregion Nano_Contoller_Setup

        /// <summary>
        /// Builds display lines with hot fixes first, then installed applications. A hot fix
        /// becomes its install date in brackets, in the current culture's short-date format,
        /// followed by its name. An application with Version 1.2 and Name X becomes "[1.2] X".
        /// </summary>
        private List<string> GetInstalledAppList()
        {
            List<string> InstalledAppList = new List<string>();
            
            //Hot fixes first
            foreach (KBVersionData k in TalviTo.IOUtilites.SystemSoftwareUtilities.GetHotFixes())
            {
                InstalledAppList.Add(String.Format("[{0:d}] {1}", k.InstalledOn.Date, k.Name));
            }

            foreach (AppVersionData app in TalviTo.IOUtilites.SystemSoftwareUtilities.GetInstalledAppList())
            {
                InstalledAppList.Add("[" + app.Version + "] " + app.Name);
            }

            return InstalledAppList;
        }

        /// <summary>
        /// Real notes are shown only when FoundNotes was set on the last visit to the package
        /// contents screen and the worker's note text is non-empty; otherwise a fixed placeholder
        /// is shown.
        /// </summary>
        private void GetReleaseNotes()
        {
            if (FoundNotes && updateWorker.ReleaseNotes.Length > 0)
            {
                ucRelNotes.SetNotesText(updateWorker.ReleaseNotes);
            }
            else
            {
                ucRelNotes.SetNotesText("No release notes found");
            }
        }
        #region Update/Handle Methods
        /// <summary>
        /// Cancel stays disabled for the whole run and is enabled again only in
        /// BgwUpdateWorker_RunWorkerCompleted, so the user cannot leave the progress screen
        /// mid-install.
        /// </summary>
        private void DoUpdates()
        {
            ucProgress.DisableCancelBtn();
            String Initstatus = "Update in progress...";
            ucProgress.SetStatusMsg(Initstatus);
            LogEvent(Initstatus);
            //Run the background worker
            try
            {
                // RunWorkerAsync throws if the worker is still busy; that case is only logged, and
                // no second run starts.
                bgwUpdateWorker.RunWorkerAsync();
            }
            catch (Exception e)
            {
                LogEvent("Update Backgroundworker exception:" + e.Message);
            }
        }
        /// <summary>
        /// Follows the same pattern as DoUpdates for the start screen: Cancel stays disabled until
        /// BgwPackageGetter_RunWorkerCompleted enables it, and a busy worker is only logged.
        /// </summary>
        private void GetUpdatePackage()
        {
            ucStart.DisableCancelBtn();
            String Initstatus = "Checking for update...";
            ucStart.SetStatus(Initstatus);
            LogEvent(Initstatus);
            //Run the background worker
            try
            {
                bgwPackageGetter.RunWorkerAsync();
            }
            catch (Exception e)
            {
                LogEvent("Get Package Backgroundworker exception:" + e.Message);
            }

        }

        /// <summary>
        /// Returns whether the worker found release notes and enables the notes button when it did;
        /// otherwise the button is left as the caller set it.
        /// </summary>
        private bool HandleNotes()
        {
            if (updateWorker.ReadNotes())
            {
                //Notes found;
                ucPackContents.EnableNotesBtn();
                return true;
            }
            return false;
        }
        #region handle manifest
        /// <summary>
        /// Builds the package contents text from the manifest. On success it lists only certain
        /// files: each .msi or .msu file by its display name, and all .enforce or .audit files
        /// together as one WDAC Policy line. Files with other extensions are not listed. Matching
        /// ignores case under en-US rules, so setup.MSI, a.enforce and b.audit give two lines: one
        /// with setup.MSI's display name and one WDAC line.
        /// </summary>
        private void HandleManifest()
        {
            HandleNotes();
            Boolean ContinueBtnAvail = false;
            String ContinueMenuOption = "  • Press 'Continue' to apply the update package";
            String NotesMenuOption = "  • Press 'Release Notes' for information on this update package";
            String CancelMenuOption = "  • Press 'Cancel' to return to the Main Menu";
            String wdacActionHeader = "  • WDAC Policy";
            //Read the manifest
            ucPackContents.SetStatus("Checking for update manifest...");
            // On failure the worker's Error text takes the place of the file list, and Continue
            // stays disabled.
            if (updateWorker.ReadManifest())
            {
                ucPackContents.EnableContinueBtn();
                ucPackContents.SetStatus("Update package " + updateWorker.UpdateManifest.Version);
                ucPackContents.AppendStatusMsg("This update will apply the following:");

                Boolean wdacPolicyAdded = false;

                CultureInfo en = new CultureInfo("en-US");
                // Only the stage selected by UpdateStage is listed, not every stage in the
                // manifest.
                foreach (UpdateFile f in updateWorker.UpdateManifest.Stage[updateWorker.UpdateStage].FileList)
                {
                    if (f.FileName.EndsWith(".msi", true, en) || f.FileName.EndsWith(".msu", true, en))
                    {
                        ucPackContents.AppendStatusMsg("  • " + f.DisplayName);
                    }
                    else if (f.FileName.EndsWith(".enforce", true, en) || f.FileName.EndsWith(".audit", true, en))
                    {
                        // wdacPolicyAdded keeps the header to a single line however many policy
                        // files the stage has.
                        if (!wdacPolicyAdded)
                        {
                            ucPackContents.AppendStatusMsg(wdacActionHeader);
                            wdacPolicyAdded = true;
                        }
                    }

                }
                ContinueBtnAvail = true;

            }
            else
            {
                ucPackContents.AppendStatusMsg(updateWorker.Error);
            }
            ucPackContents.AppendNewLine();
            //Update the dialog to show the available user actions
            ucPackContents.AppendStatusMsg("Menu Options:");
            if (ContinueBtnAvail)
            {
                ucPackContents.AppendStatusMsg(ContinueMenuOption);
            }
            // FoundNotes was set by UcPackContents_VisibleChanged just before it called this
            // method.
            if (FoundNotes)
            {
                ucPackContents.AppendStatusMsg(NotesMenuOption);
            }
            ucPackContents.AppendStatusMsg(CancelMenuOption);
            // Cancel was disabled when the screen became visible and is enabled only after all
            // text is written, whether or not the manifest was read.
            ucPackContents.EnableCancelBtn();
        }
        #endregion handle manifest

        /// <summary>
        /// Worker status lines go to whichever of the progress or start screens is visible. When
        /// neither is visible, the message reaches only the event log, through the caller.
        /// </summary>
        private void ShowWorkerMessage(String StatusMessage)
        {
            if (ucProgress.Visible)
            {
                ucProgress.AppendStatusMsg(StatusMessage);
            }
            else if (ucStart.Visible)
            {
                ucStart.AppendStatusMsg(StatusMessage);
            }

            
        }

        /// <summary>
        /// Each call opens the Application log, writes one entry under eventSource with the given
        /// type (Information by default), and disposes the log object again.
        /// </summary>
        private void LogEvent(String eventText, EventLogEntryType eventType = EventLogEntryType.Information)
        {
            // Create the source, if it does not already exist.
            if (!EventLog.SourceExists(eventSource))
            {
                // The new source is bound to eventLogName, which is also the log written to below.
                EventLog.CreateEventSource(eventSource, eventLogName);
            }
            using (EventLog eventLog = new EventLog(eventLogName))
            {
                eventLog.Source = eventSource;
                eventLog.WriteEntry(eventText, eventType);
            }
        }
       
        /// <summary>
        /// Removes the unloaded payload when leaving a screen, unless an install succeeded.
        /// PayloadInFolder stays true if removal fails, so the next call tries again. Nothing
        /// happens when no package was unloaded.
        /// </summary>
        private void TidyUp()
        {
            //File clean up.
            if (!updateWorker.InstallSuccess && PayloadInFolder)
            {
                PayloadInFolder = !updateWorker.RemovePayload();
            }
        }
        #endregion Update/Handle Methods
        #region event Handlers

        /// <summary>
        /// Runs on every close of the form. A visible RebootLbl restarts the machine at once
        /// through the shutdown command with a zero delay; otherwise the program at DUMPath is
        /// started.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            //Reboot or start the Dual Use Manager
            if (RebootLbl.Visible)
            {
                Process.Start("shutdown", "/r /t 0");
            }
            else
            {
                Process.Start(DUMPath);
            }

        }

        #region User Controller event Handlers

        private void UcMainMenu_VisibleChanged(object sender, EventArgs e)
        {
            if (ucMainMenu.Visible)
            {
                lblPageTitle.Text = "Main Menu";
                
            }
        }
        /// <summary>
        /// Navigation handlers show the target screen before hiding the current one, so the
        /// target's VisibleChanged work starts first.
        /// </summary>
        private void UcMainMenu_HelpButtonClicked(object sender, EventArgs e)
        {
            ucHelp.Show();
            ucMainMenu.Hide();
        }
        private void UcMainMenu_StartButtonClicked(object sender, EventArgs e)
        {
            ucStart.Show();
            ucMainMenu.Hide();
        }
        private void UcMainMenu_InfoButtonClicked(object sender, EventArgs e)
        {
            ucInfo.Show();
            ucMainMenu.Hide();
        }
        /// <summary>
        /// Cleanup runs before Close so the payload is handled before FormClosing may reboot the
        /// machine. When a reboot is pending, a SystemRestart audit event with an empty detail
        /// dictionary is recorded first.
        /// </summary>
        private void UcMainMenu_ExitButtonClicked(object sender, EventArgs e)
        {
            TidyUp();
            if (RebootLbl.Visible)
            {
                UpdateAuditHelper.Instance.AddEvent(UpdateAuditHelper.AuditType.SystemRestart, new Dictionary<string, string>());
            }
            Close();
        }

        private void UcInfo_VisibleChanged(object sender, EventArgs e)
        {
            if (ucInfo.Visible)
            {
                lblPageTitle.Text = "Installed Software Information";
            }
        }
        private void UcInfo_ExitButtonClicked(object sender, EventArgs e)
        {
            ucMainMenu.Show();
            ucInfo.Hide();
        }

        private void UcHelp_VisibleChanged(object sender, EventArgs e)
        {
            if (ucHelp.Visible)
            {
                lblPageTitle.Text = "Help";
            }
        }
        private void UcHelp_ExitButtonClicked(object sender, EventArgs e)
        {
            ucMainMenu.Show();
            ucHelp.Hide();
        }

        /// <summary>
        /// The package check runs again every time this screen is shown, including on return from
        /// the main menu. Continue stays off until the getter reports a ready package.
        /// </summary>
        private void UcStart_VisibleChanged(object sender, EventArgs e)
        {
            if (ucStart.Visible)
            {
                lblPageTitle.Text = "Check for Update";
                ucStart.DisableContinueBtn();
                GetUpdatePackage();
            }
        }
        private void UcStart_ExitButtonClicked(object sender, EventArgs e)
        {
            // TidyUp removes a package unloaded by the check, unless an install has succeeded.
            TidyUp();
            ucMainMenu.Show();
            ucStart.Hide();
        }
        private void UcStart_ContinueButtonClicked(object sender, EventArgs e)
        {
            ucPackContents.Show();
            ucStart.Hide();
        }

        /// <summary>
        /// Runs on every showing, including the return from release notes. All three buttons are
        /// disabled first, and then notes and manifest handling enable only the ones that apply.
        /// </summary>
        private void UcPackContents_VisibleChanged(object sender, EventArgs e)
        {
            if (ucPackContents.Visible)
            {
                lblPageTitle.Text = "Package Contents";

                //Preset the menu and buttons
                ucPackContents.DisableContinueBtn();
                ucPackContents.DisableNotesBtn();
                ucPackContents.DisableCancelBtn();

                // This must come before HandleManifest, which reads FoundNotes to decide whether
                // to list the Release Notes option.
                FoundNotes = HandleNotes();
                HandleManifest();
            }
        }
        private void UcPackContents_ExitButtonClicked(object sender, EventArgs e)
        {
            TidyUp();
            ucMainMenu.Show();
            ucPackContents.Hide();
        }
        private void UcPackContents_ContinueButtonClicked(object sender, EventArgs e)
        {
            // Showing the progress screen is what starts the install, through
            // UcProgress_VisibleChanged.
            ucProgress.Show();
            ucPackContents.Hide();
        }
        private void UcPackContents_ShowNotesButtonClicked(object sender, EventArgs e)
        {
            ucRelNotes.Show();
            ucPackContents.Hide();
        }

        private void UcRelNotes_VisibleChanged(object sender, EventArgs e)
        {
            if (ucRelNotes.Visible)
            {
                lblPageTitle.Text = "Package Contents - Release Notes";
                // Notes text is refreshed from the worker state on each showing.
                GetReleaseNotes();
            }
        }
        private void UcRelNotes_ExitButtonClicked(object sender, EventArgs e)
        {
            ucPackContents.Show();
            ucRelNotes.Hide();
        }

        /// <summary>
        /// The install starts on every showing of this screen, and DoUpdates keeps Cancel disabled
        /// until the run finishes.
        /// </summary>
        private void UcProgress_VisibleChanged(object sender, EventArgs e)
        {
            if (ucProgress.Visible)
            {
                lblPageTitle.Text = "Applying Updates";

                DoUpdates();
            }
        }
        /// <summary>
        /// There is no TidyUp here, because the completion handler has already removed the payload
        /// after a failed install.
        /// </summary>
        private void UcProgress_ExitButtonClicked(object sender, EventArgs e)
        {
            ucMainMenu.Show();
            ucProgress.Hide();
        }
        #endregion
        #region UpdateWorker event handlers
        /// <summary>
        /// Runs after DoWork finishes, on the UI thread that started the worker. Records are
        /// exported whether or not the install succeeded. A failed install removes the payload, and
        /// PayloadInFolder is cleared only if removal succeeds. A required reboot shows RebootLbl,
        /// which makes MainForm_FormClosing restart the machine, and disables the main menu's Start
        /// button so that no further update runs before then.
        /// </summary>
        private void BgwUpdateWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            
            String summaryStatus = (updateWorker.InstallSuccess) ? "Update complete" : "Update was unsuccessful.";
            String recordsGenerateStatus = "Record export complete";
            Boolean errorOccured = false;
            //Always generate the output records
            ucProgress.AppendNewLine();
            ucProgress.AppendStatusMsg(summaryStatus);
            LogEvent(summaryStatus);
            ucProgress.AppendNewLine();
            ucProgress.AppendStatusMsg("Generating Report/Log...");
            // OutputRecords returns false when any record fails to export; the failure is reported
            // but does not stop the rest of this handler.
            if (!updateWorker.OutputRecords())
            {
                recordsGenerateStatus = "Failed to export one or more records";
            }
            ucProgress.AppendStatusMsg(recordsGenerateStatus);
            LogEvent(recordsGenerateStatus);
            //Fall Back Message and file clean up.
            
            if (!updateWorker.InstallSuccess)
            {
                errorOccured = true;

               
                if (!updateWorker.RemovePayload())
                {
                    //Cleanup failed
                    ucProgress.AppendStatusMsg("Failed to clean up the update.");
                    errorOccured = true;
                }
                else
                {
                    ucProgress.AppendStatusMsg("Clean up complete");
                    PayloadInFolder = false;
                }
            }

            // RebootRequired is checked whether or not InstallSuccess is true.
            if (updateWorker.RebootRequired)
            {
                this.RebootLbl.Visible = true;
                ucProgress.AppendStatusMsg("--REBOOT REQUIRED--");
                ucProgress.AppendStatusMsg("The instrument will reboot when Update Manger exits.");
                ucMainMenu.DisableStartBtn();
            }

            if (errorOccured)
            {
                ucProgress.AppendStatusMsg("There was an error with this update.");
                ucProgress.AppendStatusMsg("The system is available with the previous application software.");
                ucProgress.AppendStatusMsg("Please contact TalviTo and provide the log file.");
                
            }
            ucProgress.AppendNewLine();
            ucProgress.AppendStatusMsg("Press 'Main Menu' to return to the menu.");
            ucProgress.EnableCancelBtn();
        }
        private void BgwUpdateWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }
        /// <summary>
        /// Runs on a thread-pool thread. The system archive must succeed before InstallUpdates is
        /// tried; if the archive fails, nothing is installed and the archive helper's Error is
        /// logged. An install failure logs the worker's Error. DoWork sets no Result, so the
        /// completion handler reads the outcome from InstallSuccess.
        /// </summary>
        private void BgwUpdateWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            String installationComplete = "Software installation complete";
            String failedArchiveMsg = "Failed to archive the system. Update cannot continue";
            String successArchiveMsg = "System archive complete.";
            ucProgress.AppendStatusMsg("Archiving the system...");

            if (ArchiveRestoreHelper.createDefaultArchive())
            {
                ucProgress.AppendStatusMsg(successArchiveMsg);

                //Install the updates
                if (updateWorker.InstallUpdates())
                {
                    ucProgress.AppendStatusMsg(installationComplete);
                    LogEvent(installationComplete);
                }
                else
                {
                    LogEvent(updateWorker.Error, EventLogEntryType.Error);
                }
            }
            else
            {
                ucProgress.AppendStatusMsg(failedArchiveMsg);
                LogEvent(ArchiveRestoreHelper.Error, EventLogEntryType.Error);
            }
        }
        #endregion Worker_Handlers

        #region Package Getter Handlers
        /// <summary>
        /// Treats the check as failed when DoWork threw or returned false; in that case a non-empty
        /// worker Error replaces the default not-found text. On success, Continue is enabled and
        /// PayloadInFolder is set so that later exits clean up. The final status is logged either
        /// way.
        /// </summary>
        private void BgwPackageGetter_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ucStart.EnableCancelBtn();
            String cancelMenuOption = "  • Press 'Cancel' to return to the Main Menu";
            String pkgStatus = "Update Package Not Found";
            ucStart.AppendNewLine();


            if ((e != null) && ((e.Error != null) || ((bool)e.Result == false)))
            {
                if (updateWorker.Error != null && updateWorker.Error.Length > 0)
                {
                    pkgStatus = updateWorker.Error;
                }
                ucStart.AppendStatusMsg(pkgStatus);
                ucStart.AppendStatusMsg(cancelMenuOption);
            }
            else
            {
                pkgStatus = "Update Package Ready";
                ucStart.EnableContinueBtn();
                ucStart.AppendStatusMsg(pkgStatus);
                ucStart.AppendStatusMsg("  • Press 'Continue' to proceed with the update");
                PayloadInFolder = true;
            }
            LogEvent(pkgStatus);

        }
        private void BgwPackageGetter_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }
        private void BgwPackageGetter_DoWork(object sender, DoWorkEventArgs e)
        {
            // While an update is in progress, the payload already unloaded is reused rather than
            // unloaded again, and counts as ready.
            if (!updateWorker.UpdateInProgress)
            {
                // UnloadPayload's bool becomes e.Result, which the completion handler casts back
                // to bool.
                e.Result = updateWorker.UnloadPayload();
            }
            else
            {
                e.Result = true;
            }
        }
        #endregion Package_Getter_Handlers

        #region UmEvents
        /// <summary>
        /// Logs on the raising thread, then Invoke blocks until ShowWorkerMessage has run on the
        /// form's UI thread, because that method changes the screens.
        /// </summary>
        private void UpdateWorker_UMWorkerStatusEvent(object sender, WorkerStatusEventArgs e)
        {
            LogEvent(e.Message);
            this.Invoke(new MethodInvoker(delegate
            {
                ShowWorkerMessage(e.Message);
            }));
        }
        /// <summary>
        /// Error events are only logged, with the entry type the worker supplies; nothing is shown
        /// on screen.
        /// </summary>
        private void UpdateWorker_UMWorkerErrorEvent(object sender, WorkerErrorEventArgs e)
        {
            LogEvent(e.Message, e.ErrorType);
        }

        #endregion UmEvents
        #endregion Event Handlers
    }
}
