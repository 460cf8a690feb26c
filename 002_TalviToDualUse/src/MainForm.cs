/*
 * Presents a launcher screen with two tiles, each of which starts one application through
 * Program.duoBL.RunApplication: Instrument for IVD and Scanner for RUO. It also has buttons for
 * system information and a service reboot login. The constructor builds the designer controls and
 * then fills labels and private fields from DualUseBL.StringResources. Those fields are later used
 * as format arguments in launch-failure titles and as captions in the version dialog. On load, if
 * dual use is disabled in the configuration, the default application is launched at once. A
 * successful launch waits two seconds and then exits the application; a failed one shows an
 * InfoDialog and leaves the form open.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Management.Automation;

using TalviTo.Touch;
using TalviTo.x5;
using TalviTo.x5.GUI;
using TalviTo.x5.GUI.Controls;

using TalviTo.DualUse.BL;
using TalviTo.DualUse.IO;

namespace TalviTo.DualUse
{
    /// <summary>
    /// Main form.
    /// </summary>
    public partial class MainForm : Form
    {
        #region Private Member Variable Declarations
        /// <summary>
        /// Windows key-down message codes; AcceptKeyCmd looks only at these two, where the system
        /// variant covers key presses made while Alt is held.
        /// </summary>
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_SYSKEYDOWN = 0x0104;

        /// <summary>
        /// Holds the most recent error text, which is only logged or shown.
        /// </summary>
        private string m_Error;
        /// <summary>
        /// These stay null when the string table is missing; ShowSystemInfo passes them to
        /// DUOVersionForm as its title and version labels.
        /// </summary>
        private string m_SysInfoLabelIVD;
        private string m_SysInfoLabelRUO;
        private string m_SysInfoTitle;
        /// <summary>
        /// Application display names, used as the argument when formatting the LaunchFailed title;
        /// the IVD and RUO tags are also appended to the two tile labels.
        /// </summary>
        private string m_TagIVD;
        private string m_TagRUO;
        private string m_TagDUO;
        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public MainForm()
        {
            // Must run first so the controls exist before InitializeControlProperties sets their
            // text and fonts.
            InitializeComponent();
            // With Opaque set, the form does not paint its own background before drawing.
            SetStyle(ControlStyles.Opaque, true);
            InitializeControlProperties();
            // Both launch tiles start enabled, and EnableForm is the only place that toggles them.
            EnableForm(true);
        }

        /// <summary>
        /// Initial control array properties.
        /// </summary>
        private void InitializeControlProperties()
        {
            // Set the initial values, eg color, # of steps, etc.
            labelInst.Text = "";

            // Verify the string table exists
            if (DualUseBL.StringResources == null)
            {
                // Without a string table, labelInst stays empty, the tile labels keep the designer
                // text, and every tag and system info field stays null.
                return;
            }

            // Set button textkey properties
            background.TitleText = DualUseBL.StringResources.GetText(WorkflowType.Title, TitleID.DualUseLabel.ToString());
            // Stored rather than displayed here; it becomes the title of the version dialog.
            m_SysInfoTitle = DualUseBL.StringResources.GetText(WorkflowType.Title, TitleID.SystemInformationTitle.ToString());
            nanoOptionButtonVersion.Text = DualUseBL.StringResources.GetText(WorkflowType.Button, ButtonID.SystemInfo.ToString());
            // Used only when StartApplication gets a type other than Instrument or Scanner.
            m_TagDUO = DualUseBL.StringResources.GetText(WorkflowType.Button, ButtonID.Dual.ToString());

            // Label ID's 
            NanoTouchHelper.SetControlFont(labelInst, CustomFontType.Dx3, CustomFontStyleType.Bold);
            NanoTouchHelper.SetControlColor(labelInst, ControlPropertyType.ForeColor, CustomColorType.DarkBlue);
            labelInst.Text = DualUseBL.StringResources.GetText(WorkflowType.Label, LabelID.Instructions.ToString());

            NanoTouchHelper.SetControlFont(labelDiagnostics, CustomFontType.Dx2, CustomFontStyleType.Regular);
            NanoTouchHelper.SetControlColor(labelDiagnostics, ControlPropertyType.ForeColor, CustomColorType.Green);
            // This appends to the designer's "TalviTo® " prefix, so running this method twice
            // would repeat the tag.
            labelDiagnostics.Text += m_TagIVD = DualUseBL.StringResources.GetText(WorkflowType.Label, LabelID.TagDiagnostics.ToString());

            // Mirrors the diagnostics label, but in light blue instead of green, for the RUO tile.
            NanoTouchHelper.SetControlFont(labelLifeSciences, CustomFontType.Dx2, CustomFontStyleType.Regular);
            NanoTouchHelper.SetControlColor(labelLifeSciences, ControlPropertyType.ForeColor, CustomColorType.LightBlue);
            labelLifeSciences.Text += m_TagRUO = DualUseBL.StringResources.GetText(WorkflowType.Label, LabelID.TagLifeSciences.ToString());

            // Captions for the two version rows in DUOVersionForm.
            m_SysInfoLabelIVD = DualUseBL.StringResources.GetText(WorkflowType.Label, LabelID.SysInfoIVD.ToString());
            m_SysInfoLabelRUO = DualUseBL.StringResources.GetText(WorkflowType.Label, LabelID.SysInfoRUO.ToString());
        }

        /// <summary>
        /// Enable form
        /// </summary>
        private void EnableForm(bool bEnable)
        {
            // Only the two launch tiles are affected; the option buttons stay usable either way.
            nanoMenuButtonIVD.Enabled = bEnable;
            nanoMenuButtonRUO.Enabled = bEnable;
        }

        /// <summary>
        /// Shows the system version information.
        /// </summary>
        public void ShowSystemInfo()
        {
            // Passed to WriteToLog so that entries name their source.
            string methodName = "ShowSystemInfo";
            DualUseApplication appInfo = null;
            // Read for each lookup from the same property; its value selects DxDuo or Duo as the
            // class type for the version form.
            HardwareType hwType;
            SystemType sysType;
            string appPathIVD, appPathRUO;
            string[] errArgs = null;

            // Verify the hardware by getting the configuration file values
            sysType = SystemType.Instrument;
            hwType = Program.duoBL.ConfigInfo.SystemDualUseData.Hardware;
            appInfo = Program.duoBL.ConfigInfo.SystemDualUseData.GetSystemData(sysType);
            // A null result means the configuration has no entry for this system type; the error
            // is logged, a dialog is shown, and no version form opens.
            if (appInfo == null)
            {
                m_Error = "Failed to get IVD application information.";
                Program.duoBL.WriteToLog(MessageLogType.Error, m_Error, methodName);

                // The title is formatted with the IVD tag, while the dialog body comes from
                // duoBL.Error rather than the string table.
                errArgs = new string[] { m_TagIVD };
                string title = DualUseBL.StringResources.GetText(WorkflowType.Title, TitleID.LaunchFailed.ToString(), errArgs);
                ShowError(title, Program.duoBL.ErrorID, Program.duoBL.Error);
                return;
            }
            appPathIVD = appInfo.ApplicationPath;

            // The same steps are repeated for the Scanner (RUO) application, whose path becomes
            // the second one shown.
            sysType = SystemType.Scanner;
            hwType = Program.duoBL.ConfigInfo.SystemDualUseData.Hardware;
            appInfo = Program.duoBL.ConfigInfo.SystemDualUseData.GetSystemData(sysType);
            if (appInfo == null)
            {
                m_Error = "Failed to get RUO application information.";
                Program.duoBL.WriteToLog(MessageLogType.Error, m_Error, methodName);

                errArgs = new string[] { m_TagRUO };
                string title = DualUseBL.StringResources.GetText(WorkflowType.Title, TitleID.LaunchFailed.ToString(), errArgs);
                ShowError(title, Program.duoBL.ErrorID, Program.duoBL.Error);
                return;
            }
            appPathRUO = appInfo.ApplicationPath;

            // Create child form for creating a window to display build versions.
            // Pass the instrument class type of 'Dual Uses'
            using (DUOVersionForm duoBuildDates = new DUOVersionForm((hwType == HardwareType.DxDuo) ? SampleTrackingMgr.InstrumentClassType.DxDuo : SampleTrackingMgr.InstrumentClassType.Duo,
                m_SysInfoTitle, "Instrument ID:", Program.duoBL.ConfigInfo.InstrumentID, appPathIVD, appPathRUO))
            {
                // The labels are set before the modal ShowDialog, and the using block disposes the
                // form once it closes.
                duoBuildDates.LabelVersionIVD = m_SysInfoLabelIVD;
                duoBuildDates.LabelVersionNonIVD = m_SysInfoLabelRUO;
                duoBuildDates.ShowDialog(this);
            }
        }

        /// <summary>
        /// Shows the error ID name as the code, and uses that same name as the key for looking up
        /// the body text in the Error section of the string table, formatted with errArgs.
        /// </summary>
        private void ShowError(string title, ErrorID errorID, string[] errArgs)
        {
            string tag = errorID.ToString();
            using (InfoDialog infoDialog = new InfoDialog())
            {
                infoDialog.ErrorCodeText = tag;
                infoDialog.TitleText = title;
                infoDialog.BodyText = DualUseBL.StringResources.GetText(WorkflowType.Error, tag, errArgs);
                infoDialog.ShowDialog(this);
            }
        }

        /// <summary>
        /// Does the same as the other overload, except that the body is the given text as it
        /// stands.
        /// </summary>
        private void ShowError(string title, ErrorID errorID, string error)
        {
            string tag = errorID.ToString();
            using (InfoDialog infoDialog = new InfoDialog())
            {
                infoDialog.ErrorCodeText = tag;
                infoDialog.TitleText = title;
                infoDialog.BodyText = error;
                infoDialog.ShowDialog(this);
            }
        }

        /// <summary>
        /// Initializes main form.
        /// </summary>
        private void Initialize()
        {
            // Keyboard focus is taken so that key events reach this form.
            Focus();                // to support keyboard events

            // We are starting here
            if (!Program.duoBL.ConfigInfo.SystemDualUseData.Enabled)
            {
                // When dual use is disabled, the chooser is bypassed and the configured default
                // application starts during Load; on success the whole application exits about two
                // seconds later.
                this.StartApplication(Program.duoBL.ConfigInfo.SystemDualUseData.DefaultAppType);
            }
        }

        private void StartApplication(SystemType sysType)
        {
            // Stays empty unless the failure branch formats it, so an exception thrown earlier
            // shows a dialog with an empty title.
            string errorTitle = "";
            string[] args = null;

            try
            {
                // Run the desired application
                if (!Program.duoBL.RunApplication(sysType))
                {
                    // The tag is chosen by type: for example, Scanner gives m_TagRUO in the title,
                    // and any type that is neither Instrument nor Scanner gives m_TagDUO.
                    if (sysType == SystemType.Instrument)
                    {
                        args = new string[] { m_TagIVD };
                    }
                    else if (sysType == SystemType.Scanner)
                    {
                        args = new string[] { m_TagRUO };
                    }
                    else
                    {
                        args = new string[] { m_TagDUO };
                    }

                    errorTitle = DualUseBL.StringResources.GetText(WorkflowType.Title, TitleID.LaunchFailed.ToString(), args);
                    ShowError(errorTitle, Program.duoBL.ErrorID, Program.duoBL.Error);
                    return;
                }

                // This blocks the UI thread for two seconds, after which Application.Exit closes
                // every open form.
                Thread.Sleep(2 * 1000);
                Application.Exit();
            }
            catch (Exception ex)
            {
                // The message is kept and shown; the screen stays open.
                m_Error = ex.Message;
                // The dialog uses the title as it stood when the exception was thrown, along with
                // the exception message.
                ShowError(errorTitle, Program.duoBL.ErrorID, m_Error);
            }
        }

        private void ServiceReboot()
        {
            // Pass the code bucket to read
            string title = "Instrument Service Reboot";
            // These captions and instructions are fixed English text and are not taken from the
            // string table.
            string cancelText = "Cancel";
            string rebootText = "Service Reboot";
            string txt = "Service reboot instructions:";
            txt += ("\n" + "\n");
            txt += "1) Tap the 'Hide Info' button.";
            txt += ("\n");
            txt += "2) Enter the windows service account credentials.";
            txt += ("\n");
            txt += "3) Tap the 'Service Reboot' button to reboot the system.";

            // Get the assembly for the name
            string appName = System.Reflection.Assembly.GetEntryAssembly().GetName().Name;
            string maintenanceBucket = string.Format(@"{0}\{1}\{2}", Program.duoBL.ConfigInfo.LogDataFolder, appName, "RebootEvents");

            // Pass the code bucket to read reboot events from
            using (Login loginDialog = new Login(Program.duoBL.ConfigInfo.ServiceAccount,
                NanoCredentials.CredentialProvider.GenerateSystemPassword(Program.duoBL.ConfigInfo.InstrumentID)))
            {
                // The dialog gets its title, the instruction text and the cancel and reboot
                // captions, and is then shown modally; the using block disposes it afterwards.
                loginDialog.InitializeGUI(title, txt, true, cancelText, true, rebootText);
                loginDialog.ShowDialog(this);
            }
        }

        /// <summary>
        /// Returns true only for a key-down or system key-down message in which at least one
        /// modifier is held, every modifier required by escSeq is held, and every bit of keyMatch
        /// is set in keyData. Extra modifiers are allowed: with States110, pressing
        /// Ctrl+Shift+Alt+K with keyMatch K gives true, because Shift|Control is a subset of the
        /// held modifiers.
        /// </summary>
        public static bool AcceptKeyCmd(ref Message msg, Keys keyData, Keys keyMatch, KeyState escSeq)
        {
            if (msg.Msg == WM_KEYDOWN || msg.Msg == WM_SYSKEYDOWN)
            {
                // Every branch that continues overwrites this value, so the initial value never
                // decides the result.
                Keys requiredModifiers = Keys.Shift | Keys.Control | Keys.Alt;
                Keys heldModifiers = keyData & Keys.Modifiers;
                if (heldModifiers != Keys.None)
                {
                    if (escSeq == KeyState.States111)
                    {
                        requiredModifiers = Keys.Shift | Keys.Control | Keys.Alt;
                    }
                    else if (escSeq == KeyState.States110)
                    {
                        requiredModifiers = Keys.Shift | Keys.Control;
                    }
                    else if (escSeq == KeyState.States1)
                    {
                        requiredModifiers = Keys.Alt;
                    }
                    else
                    {
                        // Any other KeyState value rejects the key at once.
                        return false;
                    }

                    if ((heldModifiers & requiredModifiers) == requiredModifiers &&
                        (keyData & keyMatch) == keyMatch)
                    {
                        return true;
                    }
                }
            }
            // Also reached for other message types and for keys pressed with no modifier.
            return false;
        }

        #region Event Handlers
        /// <summary>
        /// Event handler for load on Main form
        /// </summary>
        /// <param name="sender">control that raised event</param>
        /// <param name="e">event arguments</param>
        private void MainForm_Load(object sender, EventArgs e)
        {
            // Load runs before the form is first shown, so an automatic launch in Initialize can
            // happen before the menu is seen.
            this.Initialize();
        }

        private void nanoMenuButtonIVD_Click(object sender, EventArgs e)
        {
            // The IVD tile launches the Instrument application.
            this.StartApplication(SystemType.Instrument);
        }

        private void nanoMenuButtonRUO_Click(object sender, EventArgs e)
        {
            // The RUO tile launches the Scanner application.
            this.StartApplication(SystemType.Scanner);
        }

        private void nanoOptionButtonServiceReboot_Click(object sender, EventArgs e)
        {
            // Cannot do the sevice reboot if user is in manints
            if (!Program.duoBL.ConfigInfo.IsDebugMode && Program.IsMaintenance)
            {
                // Outside debug mode, while in maintenance, this button closes the application
                // instead of opening the reboot login.
                Application.Exit();
                return;
            }

            // Show the service reboot dialog
            ServiceReboot();
        }

        /// <summary>
        /// Opens the modal system version dialog, or shows a launch-failure dialog if either
        /// application entry is missing.
        /// </summary>
        private void nanoOptionButtonVersion_Click(object sender, EventArgs e)
        {
            // Show the system version
            ShowSystemInfo();
        }

        private void nanoMenuButtonVersion_Click(object sender, EventArgs e)
        {
        }
        #endregion
    }
}
