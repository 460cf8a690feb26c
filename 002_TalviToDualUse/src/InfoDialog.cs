/*
 * Shows a borderless modal dialog with a title, a condition code and body text, and keeps a
 * process-wide CSV log of each dialog dismissed with its button. The four text properties each
 * store a value and then repaint every label through UpdateDialogContents. Clicking the button
 * writes the shown code, title and text as one CSV line before the form closes. The static logging
 * state is shared by all instances: ConfigInfo must be set and LogToFile must be true before
 * SetupClientEventLog opens the writer, and WriteClientEvent does nothing until then. Exceptions
 * raised while logging go to the Windows Application event log instead of being thrown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TalviTo.DualUse.IO;
using TalviTo.Touch;
using TalviTo.Touch.Controls;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using TalviTo.DualUse.BL;

namespace TalviTo.DualUse
{
    /// <summary>
    /// This form is a reusable CONYES dialog.
    /// This dialog also contains the code to interact with the eventlog
    /// reporting system.
    /// </summary>
    public class InfoDialog : Form
    {
        private static SystemConfiguration m_ConfigInfo = null;
        /// <summary>
        /// The single open log writer shared by all dialogs; it is null while logging is off, not
        /// yet set up, or closed.
        /// </summary>
        private static TextWriter m_DebugLog = null;
        private static string m_Error = null;

        /// <summary>
        /// Backing values that UpdateDialogContents copies into the controls; dismissButtonText
        /// starts as "Close", which replaces the designer's "Continue" as soon as the constructor
        /// runs.
        /// </summary>
        private string conditionCode = "";
        private string title = "";
        private string bodyText = "";
        private string dismissButtonText = "Close";

        private static string m_x5SystemRegKey = SystemConfiguration.RegKey;

        public InfoDialog()
        {
            InitializeComponent();
            InitializeControlProperties();
            // Must come after InitializeComponent, because it writes into the controls created
            // there.
            UpdateDialogContents();
        }

        private void InitializeControlProperties()
        {
            NanoTouchHelper.SetControlFont(this.labelConditionCode, CustomFontType.Roboto, CustomFontStyleType.Medium);
            NanoTouchHelper.SetControlColor(this.labelConditionCode, ControlPropertyType.ForeColor, CustomColorType.DarkBlue);

            NanoTouchHelper.SetControlFont(this.labelBodyText, CustomFontType.NanoNetRegular, CustomFontStyleType.Medium);
            NanoTouchHelper.SetControlColor(this.labelBodyText, ControlPropertyType.ForeColor, CustomColorType.DarkBlue);

        }

        #region Dialog properties

        /// <summary>
        /// Each setter refreshes all four controls, not just its own, so the properties can be set
        /// in any order and the dialog stays consistent.
        /// </summary>
        public string TitleText
        {
            get { return this.title; }
            set
            {
                this.title = value;
                UpdateDialogContents();
            }
        }

        public string ErrorCodeText
        {
            get { return this.conditionCode; }
            set
            {
                this.conditionCode = value;
                UpdateDialogContents();
            }
        }

        public string BodyText
        {
            get { return this.bodyText; }
            set
            {
                this.bodyText = value;
                UpdateDialogContents();
            }
        }

        public string DismissButtonText
        {
            get { return this.dismissButtonText; }
            set
            {
                this.dismissButtonText = value;
                UpdateDialogContents();
            }
        }

        public static SystemConfiguration ConfigInfo
        {
            get { return m_ConfigInfo; }
            set { m_ConfigInfo = value; }
        }

        /// <summary>
        /// The writer is set back to null so later WriteClientEvent calls return early and
        /// SetupClientEventLog opens a fresh writer.
        /// </summary>
        public static void CloseClientEventLog()
        {
            // teminate logging to file
            try
            {
                if (m_DebugLog != null)
                {
                    m_DebugLog.Close();
                    m_DebugLog.Dispose();
                    m_DebugLog = null;
                }
            }
            catch (Exception exc)
            {
                EventLogThreadException(exc);
            }
        }

        /// <summary>
        /// The writer is reused only while today's computed file already exists; after midnight the
        /// path names a new day's file that does not exist yet, so the old writer is closed and a
        /// new one is opened in append mode.
        /// </summary>
        public static void SetupClientEventLog(string folderTag, string fileTag)
        {
            if (ConfigInfo == null)
            {
                return;
            }
            if (!ConfigInfo.DebugInfo.LogToFile)
            {
                return;
            }
            // If SetupLogFile failed it returns null, File.Exists then gives false, and the
            // StreamWriter constructor throws; the catch below routes that exception to the event
            // log.
            string logFile = SetupLogFile(folderTag, fileTag);
            bool fileExist = File.Exists(logFile);
            if (m_DebugLog != null)
            {
                if (!String.IsNullOrEmpty(logFile) && fileExist)
                {
                    return;
                }
                CloseClientEventLog();
            }
            // create/open log and prepare parameters
            try
            {
                m_DebugLog = new StreamWriter(logFile, true);
                // Header lines are written only when the file is new; m_DebugLog is already
                // assigned at this point, so WriteClientEvent stamps them like any other line.
                if (!fileExist)
                {
                    // Write application version..
                    AssemblyName name = Assembly.GetEntryAssembly().GetName();
                    WriteClientEvent(String.Format("AssembyName={0}", name.Name));
                    WriteClientEvent(String.Format("AssembyVersion={0}", name.Version.ToString()));
                    WriteClientEvent("");
                    WriteClientEvent("Code, Title , Error");
                }
            }
            catch (Exception exc)
            {
                EventLogThreadException(exc);
            }
        }

        public static string SetupLogFile(string sFolderTag, string sFileTag)
        {
            string logFile = null;
            DateTime start_time = DateTime.Now;
            // Add current day to file name
            string date = start_time.ToString("yyyy-MM-dd");
            string subfolder = start_time.ToString("yyyy-MM");
            try
            {
                String appName = Assembly.GetEntryAssembly().GetName().Name;
                String logFolder = String.Format(@"{0}\{1}\{2}\{3}", ConfigInfo.FolderInfo.LogFolder, appName, sFolderTag, subfolder);
                if (!Directory.Exists(logFolder))
                {
                    Directory.CreateDirectory(logFolder);
                }
                // All condition codes for all dates will be stored with a date format: YYYY-MM-DD_ConditionCodes.csv
                logFile = String.Format(@"{0}\{1}_{2}.csv", logFolder, date, sFileTag);
            }
            catch (Exception e)
            {
                EventLogThreadException(e);
                m_Error = String.Format("Failed to setup {0} logging - {1}", sFolderTag, e.Message);
                return null;
            }
            return logFile;
        }


        /// <summary>
        /// Log client event
        /// </summary>
        /// <param name="msg"></param>
        public static void WriteClientEvent(string msg)
        {
            // The three checks make the call a no-op whenever logging is not configured or no
            // writer is open.
            if (ConfigInfo == null)
            {
                return;
            }
            if (!ConfigInfo.DebugInfo.LogToFile)
            {
                return;
            }
            if (m_DebugLog == null)
            {
                return;
            }
            try
            {
                // Locking on the writer serializes lines from several threads, and flushing after
                // each line keeps the file current if the process ends abruptly.
                lock (m_DebugLog)
                {
                    // Each line starts with a "yyyyMMdd HH:mm:ss" timestamp and a comma, so the
                    // message fields follow as further CSV columns.
                    string sMsg = String.Format("{0}, {1}", DateTime.Now.ToString("yyyyMMdd HH:mm:ss"), msg);
                    m_DebugLog.WriteLine(sMsg);
                    m_DebugLog.Flush();
                }
            }
            catch (Exception e)
            {
                EventLogThreadException(e);
            }
        }

        /// <summary>
        /// Log Windows event
        /// </summary>
        /// <param name="e"></param>
        private static void EventLogThreadException(Exception e)
        {
            try
            {
                AssemblyName name = Assembly.GetEntryAssembly().GetName();
                String s_SourceName = name.Name;
                String s_Version = name.Version.ToString();
                if (!EventLog.SourceExists(s_SourceName))
                {
                    EventLog.CreateEventSource(s_SourceName, "Application");
                }
                string errmsg = string.Format("Application: {0}\n" +
                                                         "Version: {1}\n" +
                                                         "Error: {2}\n" +
                                                         "StackTrace:\n{3}",
                                                          s_SourceName, s_Version, e.Message, e.StackTrace);
                using (EventLog evt = new EventLog())
                {
                    evt.Source = s_SourceName;
                    evt.WriteEntry(errmsg, EventLogEntryType.Error);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Builds one CSV line from the code, title and error text; an empty or null code becomes
        /// "&lt;no code&gt;".
        /// </summary>
        private static void LogErrorCode(string code, string title, string error)
        {
            String errLine;
            string sCode = (string.IsNullOrEmpty(code)) ? "<no code>" : code;
            // Remove CR/LF combination since we are trying to create a csv file
            string sError = error;
            // CRLF is replaced before lone LF so each pair becomes a single space; for example,
            // code "", title "Door" and error "Open\r\nCheck" give "<no code>, Door, Open Check".
            sError = sError.Replace("\r\n", " ");
            sError = sError.Replace("\n", " ");
            errLine = String.Format("{0}, {1}, {2}", sCode, title, sError);
            WriteClientEvent(errLine);
        }

        #endregion

        public void Dispose()
        {
            base.Dispose();
            System.GC.SuppressFinalize(this);
        }

        private void UpdateDialogContents()
        {
            this.background.TitleText = title;

            this.labelConditionCode.Text = conditionCode;
            this.labelBodyText.Text = bodyText;

            this.nanoOptionButtonClose.Text = dismissButtonText;
        }

        /// <summary>
        /// Logs the values currently displayed in the controls, not the backing fields, then closes
        /// the form.
        /// </summary>
        private void nanoOptionButtonClose_Click(object sender, EventArgs e)
        {
            LogErrorCode(this.labelConditionCode.Text, this.background.TitleText, this.labelBodyText.Text);
            this.Close();
        }

        /// <summary>
        /// Returning true marks every command key as handled, so keys such as Escape or Enter never
        /// reach the form or its controls, and only the button closes the dialog.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            return true;
        }

        /// <summary>
        /// The owner argument is ignored; the dialog is shown modally without an owner.
        /// </summary>
        public DialogResult ShowDialog(Form owner)
        {
            return ShowDialog();
        }

        #region Automatically generated by code generator, do not alter
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            // The text fields are cleared after the components are disposed and before the base
            // class finishes disposal.
            conditionCode = null;
            title = null;
            bodyText = null;

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.labelConditionCode = new System.Windows.Forms.Label();
            this.labelBodyText = new System.Windows.Forms.Label();
            this.nanoOptionButtonClose = new TalviTo.Touch.Controls.NanoOptionButton();
            this.panelBackgroundImage = new System.Windows.Forms.Panel();
            this.background = new TalviTo.x5.GUI.Controls.DuoFormBackground();
            this.panelBackgroundImage.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelConditionCode
            // 
            this.labelConditionCode.AutoSize = true;
            this.labelConditionCode.BackColor = System.Drawing.Color.Transparent;
            this.labelConditionCode.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelConditionCode.Location = new System.Drawing.Point(14, 16);
            this.labelConditionCode.MaximumSize = new System.Drawing.Size(600, 0);
            this.labelConditionCode.Name = "labelConditionCode";
            this.labelConditionCode.Size = new System.Drawing.Size(181, 29);
            this.labelConditionCode.TabIndex = 6;
            this.labelConditionCode.Text = "Condition Code";
            // 
            // labelBodyText
            // 
            this.labelBodyText.AutoSize = true;
            this.labelBodyText.BackColor = System.Drawing.Color.Transparent;
            this.labelBodyText.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelBodyText.Location = new System.Drawing.Point(14, 60);
            this.labelBodyText.MaximumSize = new System.Drawing.Size(572, 225);
            this.labelBodyText.Name = "labelBodyText";
            this.labelBodyText.Size = new System.Drawing.Size(139, 25);
            this.labelBodyText.TabIndex = 7;
            this.labelBodyText.Text = "Condition Text";
            // 
            // nanoOptionButtonClose
            // 
            this.nanoOptionButtonClose.ButtonType = TalviTo.Touch.NanoButtonImageType.ClearOption;
            this.nanoOptionButtonClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.nanoOptionButtonClose.Location = new System.Drawing.Point(460, 424);
            this.nanoOptionButtonClose.Name = "nanoOptionButtonClose";
            this.nanoOptionButtonClose.TabIndex = 112;
            this.nanoOptionButtonClose.Text = "Continue";
            this.nanoOptionButtonClose.UseVisualStyleBackColor = false;
            this.nanoOptionButtonClose.Click += new System.EventHandler(this.nanoOptionButtonClose_Click);
            // 
            // panelBackgroundImage
            // 
            this.panelBackgroundImage.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(92)))), ((int)(((byte)(186)))));
            this.panelBackgroundImage.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.panelBackgroundImage.Controls.Add(this.labelConditionCode);
            this.panelBackgroundImage.Controls.Add(this.labelBodyText);
            this.panelBackgroundImage.ForeColor = System.Drawing.Color.White;
            this.panelBackgroundImage.Location = new System.Drawing.Point(21, 142);
            this.panelBackgroundImage.Name = "panelBackgroundImage";
            this.panelBackgroundImage.Size = new System.Drawing.Size(600, 279);
            this.panelBackgroundImage.TabIndex = 114;
            // 
            // background
            // 
            this.background.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.background.Name = "background";
            this.background.TabIndex = 115;
            this.background.Text = "background";
            this.background.TitleText = "<TBD>";
            // 
            // InfoDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(10F, 19F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(640, 480);
            this.Controls.Add(this.nanoOptionButtonClose);
            this.Controls.Add(this.panelBackgroundImage);
            this.Controls.Add(this.background);
            this.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Location = new System.Drawing.Point(25, 85);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InfoDialog";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Title";
            this.panelBackgroundImage.ResumeLayout(false);
            this.panelBackgroundImage.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Label labelConditionCode;
        private System.Windows.Forms.Label labelBodyText;
        private TalviTo.Touch.Controls.NanoOptionButton nanoOptionButtonClose;
        private System.Windows.Forms.Panel panelBackgroundImage;

        private TalviTo.x5.GUI.Controls.DuoFormBackground background;


        #endregion
    }
}
