using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace nCProUpdateManager
{
    /// <summary>
    /// A screen showing a page that describes it.
    /// </summary>
    public class uctlDescriptionScreen : uctlScreen
    {
        private readonly WebBrowser webDescription = new WebBrowser();

        protected uctlDescriptionScreen(string exitText) : base(exitText)
        {
            webDescription.Name = "webDescription";
            AddContent(webDescription);
        }

        /// <summary>
        /// The page given to SetDescTarget.
        /// </summary>
        internal Uri DescTarget { get; private set; }

        public void SetDescTarget(Uri target)
        {
            DescTarget = target;
            webDescription.Url = target;
        }
    }

    /// <summary>
    /// The main menu: Check for Update, Installed Software, Help and Exit, with a page describing
    /// them.
    /// </summary>
    public class uctlMainMenu : uctlDescriptionScreen
    {
        private readonly Button btnStart;

        public event EventHandler HelpButtonClicked;
        public event EventHandler InfoButtonClicked;
        public event EventHandler StartButtonClicked;

        public uctlMainMenu() : base("Exit")
        {
            AddButton("btnHelp", "Help", (sender, e) => HelpButtonClicked?.Invoke(this, e));
            AddButton("btnInfo", "Installed Software", (sender, e) => InfoButtonClicked?.Invoke(this, e));
            btnStart = AddButton("btnStart", "Check for Update", (sender, e) => StartButtonClicked?.Invoke(this, e));
        }

        public void DisableStartBtn()
        {
            btnStart.Enabled = false;
        }
    }

    /// <summary>
    /// Help: a page describing the Update Manager and the program's version.
    /// </summary>
    public class uctlHelpScreen : uctlDescriptionScreen
    {
        private readonly Label lblVersion = new Label();

        public uctlHelpScreen() : base("Main Menu")
        {
            lblVersion.Name = "lblVersion";
            lblVersion.AutoSize = true;
            lblVersion.Dock = DockStyle.Bottom;
            Controls.Add(lblVersion);
        }

        public void SetVersionLabel(string version)
        {
            lblVersion.Text = "Version " + version;
        }
    }

    /// <summary>
    /// The installed software, one line each.
    /// </summary>
    public class uctlInfoScreen : uctlScreen
    {
        private readonly ListBox lstVersions = new ListBox();

        public uctlInfoScreen() : base("Main Menu")
        {
            lstVersions.Name = "lstVersions";
            AddContent(lstVersions);
        }

        public void FillVersionList(List<string> versions)
        {
            lstVersions.Items.Clear();
            lstVersions.Items.AddRange(versions.ToArray());
        }
    }

    /// <summary>
    /// The release notes of the update package.
    /// </summary>
    public class uctlReleaseNotesScreen : uctlScreen
    {
        private readonly TextBox txtNotes;

        public uctlReleaseNotesScreen() : base("Back")
        {
            txtNotes = AddTextContent("txtNotes");
        }

        public void SetNotesText(string[] lines)
        {
            txtNotes.Lines = lines;
        }

        public void SetNotesText(string text)
        {
            txtNotes.Text = text;
        }
    }
}
