/*
 * Defines two touch-screen buttons built on NanoImageButtonBase, which paints their background
 * image and text. Each constructor fills the base's protected image, color and alignment fields,
 * then sets the inherited layout properties between SuspendLayout and ResumeLayout.
 * NanoCheckButton flips a Checked flag on each click, swaps which check image counts as normal and
 * which as pressed, and writes a glyph into Control.Text. NanoEnterKey is a fixed-size key that
 * cannot take focus and draws its caption near the bottom.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TalviTo.Touch.Controls
{
    [Designer(typeof(NanoImageButtonDesigner))]
    public class NanoCheckButton : NanoImageButtonBase
    {
        /// <summary>
        /// Size given to each new instance in InitializeProperties; these are public mutable
        /// statics, so changing them affects only buttons constructed afterwards.
        /// </summary>
        public static int KEY_WIDTH = 130;
        public static int KEY_HEIGHT = 45;

        private bool m_Checked;

        /// <summary>
        /// ctor
        /// </summary>
        public NanoCheckButton()
        {
            m_Checked = false;
            InitializeProperties();
        }

        [DefaultValue(false)]
        public bool Checked
        {
            get { return m_Checked; }
            set
            {
                // The state is stored first, so the glyph shows the new state. Writes Control.Text,
                // which the base class paints; the hiding Text below never reaches the drawn glyph.
                SetNormalImage(value);
                base.Text = GetCheckText();
            }
        }

        [DefaultValue("")]
        public new string Text
        {
            get { return ""; }
            set { }
        }

        /// <summary>
        /// Gives the glyph shown while checked and an empty string otherwise; the glyph depends on
        /// the Wingdings 2 font set in InitializeProperties.
        /// </summary>
        private string GetCheckText()
        {
            return m_Checked ? "n" : "";
        }

        protected override void OnClick(EventArgs e)
        {
            // Toggling before base.OnClick matters: the base's HandleMouseUp then restores
            // m_ImageNormal, which SetNormalImage has already switched to match the new state.
            Checked = !m_Checked;
            base.OnClick(e);
        }

        private void InitializeProperties()
        {
            m_ForeColorPressed = NanoTouchHelper.BTN_TEXT_SELECTED_FONT;
            m_ForeColorNormal = NanoTouchHelper.BTN_TEXT_NORMAL_FONT;

            // Control type specific Resources
            m_ImageNormal = NanoStaticResources.CheckNormal;
            m_ImagePressed = NanoStaticResources.CheckPressed;

            // Base Class Resources
            SuspendLayout();
            base.BackColor = Color.White;
            BackgroundImage = m_ImageNormal;
            base.Font = new Font("Wingdings 2", 24);
            ForeColor = m_ForeColorNormal;
            Margin = new Padding(0);
            Padding = Touch.Properties.Settings.Default.NavigateButtonPadding;
            Size = new Size(KEY_WIDTH, KEY_HEIGHT);
            base.Text = GetCheckText();
            ResumeLayout();
            PerformLayout();
        }

        private void SetNormalImage(bool bChecked)
        {
            m_Checked = bChecked;
            // When checked, the two images trade places, so a checked button rests on the pressed
            // artwork and pressing it previews the unchecked look, and the reverse when unchecked.
            if (m_Checked)
            {
                m_ImageNormal = NanoStaticResources.CheckPressed;
                m_ImagePressed = NanoStaticResources.CheckNormal;
            }
            else
            {
                m_ImageNormal = NanoStaticResources.CheckNormal;
                m_ImagePressed = NanoStaticResources.CheckPressed;
            }
            BackgroundImage = m_ImageNormal;
        }
    }

    [Designer(typeof(NanoImageButtonDesigner))]
    public class NanoEnterKey : NanoImageButtonBase
    {
        /// <summary>
        /// NanoEnterKey constructor
        /// </summary>
        public NanoEnterKey()
        {
            InitializeProperties();
            // A non-selectable control does not take focus when clicked or tabbed to, so pressing
            // this key leaves focus on whatever control had it.
            SetStyle(ControlStyles.Selectable, false);
        }

        public static int KEY_WIDTH = 135;
        public static int KEY_HEIGHT = 61;

        /// <summary>
        /// Initialize control properties
        /// </summary>
        private void InitializeProperties()
        {
            m_ForeColorPressed = NanoTouchHelper.TITLE_TEXT_FONT;
            m_ForeColorNormal = NanoTouchHelper.TITLE_TEXT_FONT;

            // Control type specific Resources
            m_ImageNormal = NanoStaticResources.EnterNormal;
            m_ImagePressed = NanoStaticResources.EnterPressed;
            // Far vertical alignment puts the caption at the bottom of the padded rectangle; the
            // bottom padding of NanoKeyButton.TEXT_OFFSET set below lifts it off the edge.
            m_TextAlignUD = StringAlignment.Far;
            m_TextAlignLR = StringAlignment.Center;

            // Base Class Resources
            SuspendLayout();
            base.BackColor = Color.White;
            BackgroundImage = m_ImageNormal;
            base.Font = new Font(Touch.Properties.Settings.Default.FontLabelMediumBold, FontStyle.Underline);
            ForeColor = m_ForeColorNormal;
            Margin = new Padding(0);
            Padding = new Padding(2, 0, 0, NanoKeyButton.TEXT_OFFSET);
            Size = new Size(KEY_WIDTH, KEY_HEIGHT);
            ResumeLayout();
            PerformLayout();
        }
    }
}
