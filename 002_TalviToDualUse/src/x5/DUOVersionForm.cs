/*
 * Shows a borderless 640 by 480 window with the instrument id and the file versions of two
 * applications, each under a caption label. Both caption labels start empty and get their text
 * only through LabelVersionIVD and LabelVersionNonIVD once the form exists. AddLabel stacks the
 * labels at fixed tops. GetVersion turns a missing version or a failed read into text to display
 * instead of throwing.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using TalviTo.Touch.Controls;
using TalviTo.x5.GUI.Controls;

namespace TalviTo.x5
{
    public static class SampleTrackingMgr
    {
        public enum InstrumentClassType
        {
            Duo,
            DxDuo,
        }
    }
}

namespace TalviTo.x5.GUI
{
    /// <summary>
    /// Shows the instrument id and the file version of the IVD and the RUO application, under the
    /// captions LabelVersionIVD and LabelVersionNonIVD; closed by its button.
    /// </summary>
    public class DUOVersionForm : Form
    {
        private readonly Label labelCaptionIVD;
        private readonly Label labelCaptionRUO;

        /// <summary>
        /// The instrument class only selects the system the versions belong to; both show alike.
        /// </summary>
        public DUOVersionForm(SampleTrackingMgr.InstrumentClassType instrumentClass, string title, string idLabel,
            string instrumentID, string appPathIVD, string appPathRUO)
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(640, 480);
            BackColor = Color.White;
            Text = title;

            AddLabel("labelInstrument", 110, string.Format("{0} {1}", idLabel, instrumentID));
            // The caption stays blank until the caller sets LabelVersionIVD; the RUO caption works
            // the same way through LabelVersionNonIVD.
            labelCaptionIVD = AddLabel("labelCaptionIVD", 170, "");
            AddLabel("labelVersionIVD", 210, GetVersion(appPathIVD));
            labelCaptionRUO = AddLabel("labelCaptionRUO", 270, "");
            AddLabel("labelVersionRUO", 310, GetVersion(appPathRUO));

            NanoOptionButton buttonClose = new NanoOptionButton();
            buttonClose.Name = "buttonClose";
            buttonClose.Text = "Close";
            buttonClose.Location = new Point(460, 424);
            buttonClose.Click += (sender, e) => Close();
            Controls.Add(buttonClose);
            // It is added last, so it sits at the back of the z-order and fills the form behind
            // the labels and the button.
            Controls.Add(new DuoFormBackground { TitleText = title });
        }

        public string LabelVersionIVD
        {
            get { return labelCaptionIVD.Text; }
            set { labelCaptionIVD.Text = value; }
        }

        public string LabelVersionNonIVD
        {
            get { return labelCaptionRUO.Text; }
            set { labelCaptionRUO.Text = value; }
        }

        private Label AddLabel(string name, int top, string text)
        {
            Label label = new Label();
            label.Name = name;
            label.Location = new Point(40, top);
            label.Size = new Size(560, 36);
            label.Font = new Font("Lexend", 14.25F);
            label.Text = text;
            Controls.Add(label);
            return label;
        }

        /// <summary>
        /// The file version of the application, or why there is none.
        /// </summary>
        private static string GetVersion(string path)
        {
            try
            {
                // A file without a version resource gives a null FileVersion, which is shown as
                // "Unknown". A missing file throws, and the catch shows that error's message in
                // place of a version.
                return FileVersionInfo.GetVersionInfo(path).FileVersion ?? "Unknown";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
