using System;
using System.Drawing;
using System.Windows.Forms;

namespace nCProUpdateManager
{
    /// <summary>
    /// What the Update Manager's screens share: the area under the form's header and a row of
    /// buttons along the bottom, the last of which leaves the screen (ExitButtonClicked).
    /// </summary>
    public class uctlScreen : UserControl
    {
        private const int HeaderHeight = 121;
        private readonly FlowLayoutPanel pnlButtons = new FlowLayoutPanel();

        public event EventHandler ExitButtonClicked;

        protected uctlScreen(string exitText)
        {
            Size = new Size(640, 480 - HeaderHeight);
            BackColor = Color.White;
            Font = new Font("Segoe UI", 12F);
            pnlButtons.Dock = DockStyle.Bottom;
            pnlButtons.Height = 64;
            pnlButtons.FlowDirection = FlowDirection.RightToLeft;
            pnlButtons.Padding = new Padding(6);
            Controls.Add(pnlButtons);
            ExitButton = AddButton("btnExit", exitText, (sender, e) => ExitButtonClicked?.Invoke(this, e));
        }

        protected Button ExitButton { get; private set; }

        /// <summary>
        /// Fills the form below its header (y 121 of 480), whatever scale the form took.
        /// </summary>
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            if (Parent == null)
                return;
            Parent.Resize += (sender, args) => FitParent();
            FitParent();
        }

        private void FitParent()
        {
            int top = Parent.ClientSize.Height * HeaderHeight / 480;
            Bounds = new Rectangle(0, top, Parent.ClientSize.Width, Parent.ClientSize.Height - top);
        }

        /// <summary>
        /// Adds a button to the row along the bottom, right to left: the exit button sits at the right.
        /// </summary>
        protected Button AddButton(string name, string text, EventHandler click)
        {
            Button button = new Button();
            button.Name = name;
            button.Text = text;
            button.Size = new Size(128, 50);
            button.FlatStyle = FlatStyle.Flat;
            button.BackColor = Color.FromArgb(0, 92, 186);
            button.ForeColor = Color.White;
            button.Click += click;
            pnlButtons.Controls.Add(button);
            return button;
        }

        /// <summary>
        /// Puts the control in the area above the buttons.
        /// </summary>
        protected void AddContent(Control content)
        {
            content.Dock = DockStyle.Fill;
            Controls.Add(content);
            content.BringToFront();
        }

        /// <summary>
        /// Puts a read-only text box of several lines in the area above the buttons.
        /// </summary>
        protected TextBox AddTextContent(string name)
        {
            TextBox text = new TextBox();
            text.Name = name;
            text.Multiline = true;
            text.ReadOnly = true;
            text.ScrollBars = ScrollBars.Vertical;
            text.BackColor = Color.White;
            AddContent(text);
            return text;
        }

        /// <summary>
        /// Runs the action on the UI thread, as callers may be on a worker thread.
        /// </summary>
        protected void OnUIThread(Action action)
        {
            if (InvokeRequired)
                Invoke(action);
            else
                action();
        }
    }

    /// <summary>
    /// A screen that reports progress in a status box; its exit button cancels.
    /// </summary>
    public class uctlStatusScreen : uctlScreen
    {
        private readonly TextBox txtStatus;

        protected uctlStatusScreen(string exitText) : base(exitText)
        {
            txtStatus = AddTextContent("txtStatus");
        }

        protected void SetStatusText(string text)
        {
            OnUIThread(() => txtStatus.Text = text + Environment.NewLine);
        }

        public void AppendStatusMsg(string text)
        {
            OnUIThread(() => txtStatus.AppendText(text + Environment.NewLine));
        }

        public void AppendNewLine()
        {
            AppendStatusMsg("");
        }

        public void EnableCancelBtn()
        {
            OnUIThread(() => ExitButton.Enabled = true);
        }

        public void DisableCancelBtn()
        {
            OnUIThread(() => ExitButton.Enabled = false);
        }
    }

    /// <summary>
    /// A status screen with a Continue button that is enabled when the next step can start.
    /// </summary>
    public class uctlContinueScreen : uctlStatusScreen
    {
        private readonly Button btnContinue;

        public event EventHandler ContinueButtonClicked;

        protected uctlContinueScreen() : base("Cancel")
        {
            btnContinue = AddButton("btnContinue", "Continue", (sender, e) => ContinueButtonClicked?.Invoke(this, e));
        }

        public void SetStatus(string text)
        {
            SetStatusText(text);
        }

        public void EnableContinueBtn()
        {
            OnUIThread(() => btnContinue.Enabled = true);
        }

        public void DisableContinueBtn()
        {
            OnUIThread(() => btnContinue.Enabled = false);
        }
    }
}
