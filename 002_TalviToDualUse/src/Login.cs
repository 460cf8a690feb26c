/*
 * A borderless touch-screen form asks for a service account name and password and checks them
 * against the pair given to its constructor. On a match, it passes the typed pair to
 * NanoServiceMgr as the autologon account and requests a reboot. The constructor stores the
 * expected pair and builds the instructions, then InitializeGUI applies the title, button
 * visibility and texts, message, keyboard mode and fonts. The Reboot button, the keyboard's Enter
 * key and a physical Enter all lead to Reboot, which counts, validates and logs each attempt.
 * Failures leave text in m_Error, which SetMessage appends below the instructions.
 */
using System;
using System.ComponentModel;
using System.ServiceProcess;
using Microsoft.Win32;
using System.Drawing;
using System.Windows.Forms;
using TalviTo.Touch;
using TalviTo.Touch.Controls;
using TalviTo.x5.GUI.Controls;
using TalviTo.Net;
using TalviTo.DualUse.BL;
using NanoShutdownType = TalviTo.Net.Constants.NanoShutdownType;

namespace TalviTo.DualUse
{
    public class Login : Form
    {
        /// <summary>
        /// These two values are the only credentials Reboot accepts: the user name is matched
        /// ignoring case, the password exactly.
        /// </summary>
        public Login(string userExpected, string pwdExpected)
        {
            InitializeComponent();

            // Do not paint the form background.
            SetStyle(ControlStyles.Opaque, true);

            m_UsrExp = userExpected;
            m_PwdExp = pwdExpected;
            // The attempt count lives as long as the form and is written into every log entry
            // Reboot makes.
            m_RebootAttempt = 0;

            // These texts, with m_CancelShow false and m_RebootShow true from the field
            // initializers, go to InitializeGUI, so by default the Cancel button is hidden.
            m_TitleText = "IVD Service Reboot";
            m_CancelText = "Cancel";
            m_RebootText = "Service Reboot";
            // The steps begin with 'Hide Info' because the message panel, shown at start, spans
            // the area holding the text boxes and the keyboard.
            m_MsgText = "The custom shell failed to start.";
            m_MsgText += "\n\n";
            m_MsgText += "1) Tap the 'Hide Info' button.";
            m_MsgText += "\n";
            m_MsgText += "2) Enter the windows service account credentials.";
            m_MsgText += "\n";
            m_MsgText += "3) Tap the 'Service Reboot' button to reboot the system.";

            // Set the info message.
            SetMessage();

            // Set the GUI view.
            InitializeGUI(m_TitleText, m_MsgText, m_CancelShow, m_CancelText, m_RebootShow, m_RebootText);
        }
        /// <summary>
        /// Overrides the designer fonts and colours; InitializeGUI calls it last, once all controls
        /// exist.
        /// </summary>
        private void InitializeControlProperties()
        {
            NanoTouchHelper.SetControlFont(labelUser, CustomFontType.Droid, CustomFontStyleType.Bold);
            NanoTouchHelper.SetControlFont(labelPwd, CustomFontType.Droid, CustomFontStyleType.Bold);
            NanoTouchHelper.SetControlFont(labelMessage, CustomFontType.DroidSans, CustomFontStyleType.Bold);
            // User User Name TextBox.
            NanoTouchHelper.SetControlFont(this.textBoxUserName, CustomFontType.Droid, CustomFontStyleType.Bold);
            NanoTouchHelper.SetControlColor(this.textBoxUserName, ControlPropertyType.BackColor, CustomColorType.White);
            // User Password TextBox.
            NanoTouchHelper.SetControlFont(this.textBoxPassword, CustomFontType.Droid, CustomFontStyleType.Bold);
            NanoTouchHelper.SetControlColor(this.textBoxPassword, ControlPropertyType.BackColor, CustomColorType.White);
        }
        /// <summary>
        /// Can be called again after construction: it replaces m_MsgText, rebuilds the label with
        /// the current m_Error and always reopens the message panel.
        /// </summary>
        public void InitializeGUI(string titleText, string msgText,
            bool cancelShow, string cancelText, bool rebootShow, string rebootText)
        {
            this.background.TitleText = titleText;

            this.nanoOptionButtonCancel.Visible = cancelShow;
            this.nanoOptionButtonCancel.Text = cancelText;
            this.nanoOptionButtonReboot.Visible = rebootShow;
            this.nanoOptionButtonReboot.Text = rebootText;

            m_MsgText = msgText;
            SetMessage();
            ShowMessage();

            // x5 NanoTouch Keys.
            this.nanoKeyboard.SetMode(NanoKeyboardMode.TextKeysOnly);

            // x5 NanoTouch Control Properties (call after graphic intialization).
            InitializeControlProperties();
        }
        /// <summary>
        /// While m_Error is null, string.Format renders it as empty, so the instructions are
        /// followed only by two blank lines.
        /// </summary>
        private void SetMessage()
        {
            this.labelMessage.Text = m_MsgText;
            this.labelMessage.Text += string.Format("\n\n{0}", m_Error);
        }
        /// <summary>
        /// The log entry is written before anything is attempted and whatever sdType is. Only a
        /// reboot sets the autologon account, and that happens before the shutdown request. A
        /// failure of either manager call copies its Error into m_Error and returns false.
        /// </summary>
        private bool SystemShutDown(NanoShutdownType sdType, string user, string pwd)
        {
            const string szMethod = "SystemShutDown";

            string logMsg = "User is rebooting into service account.";
            Program.duoBL.WriteToLog(MessageLogType.infoLog, logMsg, szMethod);

            // The manager is disposed on every return path, including both early false returns.
            using (NanoServiceMgr svcMgr = new NanoServiceMgr())
            {
                if (NanoShutdownType.nanoShutdownReboot == sdType)
                {
                    // Set autologon account credentials.
                    if (!svcMgr.SetAutoLogonAccount(user, pwd))
                    {
                        m_Error = svcMgr.Error;
                        return false;
                    }
                }

                if (!svcMgr.Shutdown(sdType))
                {
                    m_Error = svcMgr.Error;
                    return false;
                }
            }

            return true;
        }
        private bool ServiceReboot(string typedUser, string typedPwd, string expectedUser, string expectedPwd)
        {
            try
            {
                // For example "Service" matches "service" here, while a password that differs only
                // in case fails the next check.
                if (String.Compare(typedUser, expectedUser, true) != 0)
                {
                    m_Error = "Invalid service user name.";
                    return false;
                }
                if (String.Compare(typedPwd, expectedPwd, false) != 0)
                {
                    m_Error = "Invalid service password.";
                    return false;
                }

                // The user name passed on is the one typed, so its case can differ from the
                // expected one. On failure SystemShutDown leaves the manager's error in m_Error.
                if (!SystemShutDown(NanoShutdownType.nanoShutdownReboot, typedUser, typedPwd))
                {
                    return false;
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Trace: a first try with a wrong password logs a warning "Invalid service password.
        /// Attempt 1"; a correct pair logs info "Reboot Attempt=1" after the shutdown has been
        /// requested.
        /// </summary>
        void Reboot()
        {
            this.m_RebootAttempt++;

            MessageLogType msgType = MessageLogType.infoLog;
            string szMethod = "Service Reboot";
            string logMsg = String.Format("Reboot Attempt={0}", m_RebootAttempt);

            string usrInput = this.textBoxUserName.Text;
            string pwdInput = this.textBoxPassword.Text;

            // The text is used as typed, with no trimming, so a trailing space makes the user name
            // fail.
            if (!ServiceReboot(usrInput, pwdInput, m_UsrExp, m_PwdExp))
            {
                msgType = MessageLogType.warningLog;
                logMsg = String.Format("{0} Attempt {1}", m_Error, m_RebootAttempt);

                // Set the info message.
                SetMessage();
                // Reopening the panel shows the error but covers the text boxes again, so the user
                // taps Hide Info before retrying.
                ShowMessage();
            }

            // Runs after ServiceReboot returns, so on success the entry follows the shutdown
            // request.
            Program.duoBL.WriteToLog(msgType, logMsg, szMethod);
        }
        private void nanoKeyboard_EnterClick(object sender, EventArgs e)
        {
            Reboot();
        }
        private void nanoOptionButtonReboot_Click(object sender, EventArgs e)
        {
            Reboot();
        }
        /// <summary>
        /// This is the only place the form closes itself, and its button shows only if
        /// InitializeGUI is called with cancelShow true.
        /// </summary>
        private void nanoOptionButtonCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            Close();
        }
        /// <summary>
        /// Clearing the boxes raises TextChanged, and the Reboot button's state is then set
        /// explicitly, so it starts disabled. Any exception here is swallowed.
        /// </summary>
        private void x5ServiceReboot_Load(object sender, EventArgs e)
        {
            try
            {
                // Wire up the keyboard and textboxes.
                this.nanoKeyboard.ActiveTextBox = this.textBoxUserName;
                this.textBoxPassword.Text = "";
                this.textBoxUserName.Text = "";
                this.textBoxUserName.Focus();
                this.nanoOptionButtonReboot.Enabled = EnableReboot();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// KeyPreview is true, so the form sees Enter before the focused control. The click handler
        /// is called directly, without checking whether the Reboot button is enabled.
        /// </summary>
        private void x5ServiceReboot_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                // Virtual press the enter key.
                nanoOptionButtonReboot_Click(null, null);
            }
        }

        #region HideShowInfo
        /// <summary>
        /// The button's own text holds the toggle state: "Show Info" means the panel is hidden.
        /// </summary>
        private void nanoOptionButtonInfo_Click(object sender, EventArgs e)
        {
            if (this.nanoOptionButtonInfo.Text == szShowInfo)
            {
                ShowMessage();
            }
            else
            {
                HideMessage();
            }
        }
        private void HideMessage()
        {
            this.panelMessage.Visible = false;

            // Update button Text.
            this.nanoOptionButtonInfo.Text = szShowInfo;
            this.nanoOptionButtonInfo.Invalidate();
        }
        private void ShowMessage()
        {
            this.panelMessage.Visible = true;

            // Update button Text.
            this.nanoOptionButtonInfo.Text = szHideInfo;
            this.nanoOptionButtonInfo.Invalidate();
        }
        #endregion

        /// <summary>
        /// Whitespace counts as content: a single space in each box enables the button.
        /// </summary>
        private bool EnableReboot()
        {
            if ((!String.IsNullOrEmpty(this.textBoxUserName.Text)) &&
                (!String.IsNullOrEmpty(this.textBoxPassword.Text)))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// The keyboard types into the box tapped last; the Load handler starts it on the user name
        /// box.
        /// </summary>
        private void textBoxUserName_Click(object sender, EventArgs e)
        {
            nanoKeyboard.ActiveTextBox = this.textBoxUserName;
        }
        private void textBoxPassword_Click(object sender, EventArgs e)
        {
            nanoKeyboard.ActiveTextBox = this.textBoxPassword;
        }
        /// <summary>
        /// Both TextChanged handlers recheck, so the button state follows every keystroke in either
        /// box.
        /// </summary>
        private void textBoxUserName_TextChanged(object sender, EventArgs e)
        {
            this.nanoOptionButtonReboot.Enabled = EnableReboot();
        }
        private void textBoxPassword_TextChanged(object sender, EventArgs e)
        {
            this.nanoOptionButtonReboot.Enabled = EnableReboot();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.labelUser = new System.Windows.Forms.Label();
            this.labelPwd = new System.Windows.Forms.Label();
            this.textBoxUserName = new System.Windows.Forms.TextBox();
            this.background = new TalviTo.x5.GUI.Controls.x5FormBackground();
            this.nanoOptionButtonCancel = new TalviTo.Touch.Controls.NanoOptionButton();
            this.nanoOptionButtonReboot = new TalviTo.Touch.Controls.NanoOptionButton();
            this.nanoKeyboard = new TalviTo.Touch.Controls.NanoKeyboardControl();
            this.nanoOptionButtonInfo = new TalviTo.Touch.Controls.NanoOptionButton();
            this.panelMessage = new System.Windows.Forms.Panel();
            this.labelMessage = new System.Windows.Forms.Label();
            this.panelMessage.SuspendLayout();
            this.SuspendLayout();
            // textBoxPassword
            this.textBoxPassword.Font = new System.Drawing.Font("Droid Sans", 12F);
            this.textBoxPassword.Location = new System.Drawing.Point(428, 84);
            this.textBoxPassword.MaxLength = 40;
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.PasswordChar = '*';
            this.textBoxPassword.Size = new System.Drawing.Size(205, 26);
            this.textBoxPassword.TabIndex = 1;
            this.textBoxPassword.UseSystemPasswordChar = true;
            this.textBoxPassword.Click += new System.EventHandler(this.textBoxPassword_Click);
            this.textBoxPassword.TextChanged += new System.EventHandler(this.textBoxPassword_TextChanged);
            // labelUser
            this.labelUser.AutoSize = true;
            this.labelUser.Font = new System.Drawing.Font("Droid Sans", 12F);
            this.labelUser.Location = new System.Drawing.Point(12, 88);
            this.labelUser.Name = "labelUser";
            this.labelUser.Size = new System.Drawing.Size(94, 19);
            this.labelUser.TabIndex = 2;
            this.labelUser.Text = "User Name:";
            // labelPwd
            this.labelPwd.AutoSize = true;
            this.labelPwd.Font = new System.Drawing.Font("Droid Sans", 12F);
            this.labelPwd.Location = new System.Drawing.Point(335, 87);
            this.labelPwd.Name = "labelPwd";
            this.labelPwd.Size = new System.Drawing.Size(81, 19);
            this.labelPwd.TabIndex = 3;
            this.labelPwd.Text = "Password:";
            // textBoxUserName
            this.textBoxUserName.Font = new System.Drawing.Font("Droid Sans", 12F);
            this.textBoxUserName.Location = new System.Drawing.Point(117, 84);
            this.textBoxUserName.MaxLength = 40;
            this.textBoxUserName.Name = "textBoxUserName";
            this.textBoxUserName.Size = new System.Drawing.Size(205, 26);
            this.textBoxUserName.TabIndex = 0;
            this.textBoxUserName.Click += new System.EventHandler(this.textBoxUserName_Click);
            this.textBoxUserName.TextChanged += new System.EventHandler(this.textBoxUserName_TextChanged);
            // background
            this.background.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.background.Name = "background";
            this.background.TabIndex = 13;
            this.background.Text = "x5FormBackground1";
            this.background.TitleText = "<TBD>";
            // nanoOptionButtonCancel
            this.nanoOptionButtonCancel.Location = new System.Drawing.Point(236, 424);
            this.nanoOptionButtonCancel.Name = "nanoOptionButtonCancel";
            this.nanoOptionButtonCancel.TabIndex = 127;
            this.nanoOptionButtonCancel.Text = "Cancel";
            this.nanoOptionButtonCancel.Click += new System.EventHandler(this.nanoOptionButtonCancel_Click);
            // nanoOptionButtonReboot
            this.nanoOptionButtonReboot.Location = new System.Drawing.Point(460, 424);
            this.nanoOptionButtonReboot.Name = "nanoOptionButtonReboot";
            this.nanoOptionButtonReboot.TabIndex = 128;
            this.nanoOptionButtonReboot.Text = "Service Reboot";
            this.nanoOptionButtonReboot.Click += new System.EventHandler(this.nanoOptionButtonReboot_Click);
            // nanoKeyboard
            this.nanoKeyboard.ActiveTextBox = null;
            this.nanoKeyboard.BackColor = System.Drawing.Color.White;
            this.nanoKeyboard.CapAlphaKeysOnClick = true;
            this.nanoKeyboard.Location = new System.Drawing.Point(1, 116);
            this.nanoKeyboard.Name = "nanoKeyboard";
            this.nanoKeyboard.Size = new System.Drawing.Size(640, 307);
            this.nanoKeyboard.TabIndex = 129;
            this.nanoKeyboard.EnterClick += new System.EventHandler(this.nanoKeyboard_EnterClick);
            // nanoOptionButtonInfo
            this.nanoOptionButtonInfo.Location = new System.Drawing.Point(12, 424);
            this.nanoOptionButtonInfo.Name = "nanoOptionButtonInfo";
            this.nanoOptionButtonInfo.TabIndex = 130;
            this.nanoOptionButtonInfo.Text = "Hide Info";
            this.nanoOptionButtonInfo.Click += new System.EventHandler(this.nanoOptionButtonInfo_Click);
            // panelMessage
            this.panelMessage.Controls.Add(this.labelMessage);
            this.panelMessage.Location = new System.Drawing.Point(1, 84);
            this.panelMessage.Name = "panelMessage";
            this.panelMessage.Size = new System.Drawing.Size(635, 339);
            this.panelMessage.TabIndex = 131;
            // labelMessage
            this.labelMessage.Font = new System.Drawing.Font("Droid Sans", 12F);
            this.labelMessage.Location = new System.Drawing.Point(27, 32);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Size = new System.Drawing.Size(573, 248);
            this.labelMessage.TabIndex = 36;
            this.labelMessage.Text = "TBD";
            // Login
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(640, 480);
            this.Controls.Add(this.panelMessage);
            this.Controls.Add(this.nanoOptionButtonInfo);
            this.Controls.Add(this.nanoKeyboard);
            this.Controls.Add(this.nanoOptionButtonReboot);
            this.Controls.Add(this.nanoOptionButtonCancel);
            this.Controls.Add(this.textBoxUserName);
            this.Controls.Add(this.labelPwd);
            this.Controls.Add(this.labelUser);
            this.Controls.Add(this.textBoxPassword);
            this.Controls.Add(this.background);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.KeyPreview = true;
            this.Name = "Login";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "IVD System Log on Screen";
            this.Load += new System.EventHandler(this.x5ServiceReboot_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.x5ServiceReboot_KeyDown);
            this.panelMessage.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private TextBox textBoxPassword;
        private Label labelUser;
        private Label labelPwd;
        private TextBox textBoxUserName;
        private x5FormBackground background;
        private NanoOptionButton nanoOptionButtonCancel;
        private NanoOptionButton nanoOptionButtonReboot;
        private NanoKeyboardControl nanoKeyboard;
        private NanoOptionButton nanoOptionButtonInfo;
        private Panel panelMessage;
        private Label labelMessage;

        #region private data.
        private IContainer components;

        static string x5RegKeyConfig = SystemConfiguration.RegKey;

        /// <summary>
        /// nanoOptionButtonInfo_Click compares the button text with szShowInfo, so these must match
        /// what ShowMessage, HideMessage and the designer set.
        /// </summary>
        static string szShowInfo = "Show Info";
        static string szHideInfo = "Hide Info";

        private string m_TitleText = "";
        private string m_MsgText = "";
        private bool m_CancelShow = false;
        private string m_CancelText = "";
        /// <summary>
        /// Null until the first failure; it is never cleared, so each failure overwrites it and
        /// later messages still carry the last error.
        /// </summary>
        private string m_Error;

        private bool m_RebootShow = true;
        private string m_RebootText = "";
        /// <summary>
        /// The expected pair is set only in the constructor and compared on every attempt.
        /// </summary>
        private string m_UsrExp;
        private string m_PwdExp;
        private int m_RebootAttempt;
        #endregion
    }
}
