/*
 * A 320 by 61 space key with fixed normal and pressed images, its text centered horizontally and
 * aligned to the bottom edge. The key is made non-selectable so it cannot take keyboard focus.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TalviTo.Touch.Controls
{
	[Designer(typeof(NanoImageButtonDesigner))]
	public class NanoSpaceKey : NanoImageButtonBase
	{

		public static int KEY_WIDTH = 320;
		public static int KEY_HEIGHT = 61;
		public NanoSpaceKey()
		{
			InitializeProperties();
			// With Selectable turned off, clicking the key does not take focus away from the
			// control that is currently focused.
			SetStyle(ControlStyles.Selectable, false);
		}

        #region "Private Functions"

		private void InitializeProperties()
		{
			m_ForeColorPressed = NanoTouchHelper.TITLE_TEXT_FONT;
			m_ForeColorNormal = NanoTouchHelper.TITLE_TEXT_FONT;

			m_ImageNormal = NanoStaticResources.SpaceNormal;
			m_ImagePressed = NanoStaticResources.SpacePressed;

			m_TextAlignUD = StringAlignment.Far;
			m_TextAlignLR = StringAlignment.Center;

			SuspendLayout();

			BackColor = Color.White;
			BackgroundImage = m_ImageNormal;
			Font = Properties.Settings.Default.FontNavigateButtonBold;
			ForeColor = m_ForeColorNormal;
            Margin = new Padding(0);
			// The bottom padding of NanoKeyButton.TEXT_OFFSET works with the far vertical
			// alignment to lift the text off the bottom edge.
			Padding = new Padding(2, 0, 0, NanoKeyButton.TEXT_OFFSET);
			Size = new Size(KEY_WIDTH, KEY_HEIGHT);

			ResumeLayout();
			PerformLayout();
		}

        #endregion
    }
}
