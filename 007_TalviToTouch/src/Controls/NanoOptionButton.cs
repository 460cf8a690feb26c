/*
 * A flat WinForms option button whose font, padding and colors come from application settings and
 * whose size is one of two fixed width/height pairs. The constructor sets default field values,
 * then InitializeProperties applies the styling and the size inside a suspended layout. Setting
 * ButtonSize resizes the button at once, while ButtonType only stores its value here.
 * OnEnabledChanged swaps between active and inactive color sets whenever the button is enabled or
 * disabled.
 */
using System.ComponentModel;

using System.Drawing;
using System.Windows.Forms;

namespace TalviTo.Touch.Controls
{
	[Designer(typeof(NanoImageButtonDesigner))]
	public class NanoOptionButton : Button
	{
		/// <summary>
		/// These sizes are public and mutable and are read only when UpdateSize runs, so changing
		/// them affects buttons sized afterwards, not ones already sized.
		/// </summary>
		public static int KEY_WIDTH = 172;
		public static int KEY_HEIGHT = 54;

		public static int KEY_WIDTH_LARGE = 225;
		public static int KEY_HEIGHT_LARGE = 54;

		private NanoButtonImageType m_ImageType;
		private NanoButtonImageSize m_ImageSize;

		public NanoOptionButton()
		{
			// The fields must be set before InitializeProperties, because UpdateSize reads
			// m_ImageSize to pick the initial size.
			m_ImageType = NanoButtonImageType.Diagnostics;
			m_ImageSize = NanoButtonImageSize.Normal;

			InitializeProperties();
		}

		[DefaultValue(NanoButtonImageType.Diagnostics)]
		public NanoButtonImageType ButtonType
		{
			get
			{
				return m_ImageType;
			}
			set
			{
				m_ImageType = value;
			}
		}

		public NanoButtonImageSize ButtonSize
		{
			get
			{
				return m_ImageSize;
			}
			set
			{
				m_ImageSize = value;
				// Resizes immediately; for example, Large gives 225 by 54 and Normal gives 172 by
				// 54.
				UpdateSize(m_ImageSize);
			}
		}

		private void InitializeProperties()
		{
			SuspendLayout();

			Font = Properties.Settings.Default.FontMenuButtonBold;
			ForeColor = Properties.Settings.Default.ColorWhite;
			Margin = new Padding(0);
			Padding = Properties.Settings.Default.MenuButtonPadding;
			FlatStyle = FlatStyle.Flat;
			BackColor = Properties.Settings.Default.BackgroundColor;
			FlatAppearance.MouseDownBackColor = Properties.Settings.Default.BackgroundPressColor;
			// Hover uses the same color as the background, so the mouse passing over the button
			// shows no color change.
			FlatAppearance.MouseOverBackColor = Properties.Settings.Default.BackgroundColor;

			UpdateSize(m_ImageSize);

			ResumeLayout();
			PerformLayout();
		}
		
		protected override void OnEnabledChanged(System.EventArgs e)
		{
			base.OnEnabledChanged(e);

			if (Enabled)
			{
				ForeColor = Properties.Settings.Default.ColorWhite;
				BackColor = Properties.Settings.Default.BackgroundColor;
				FlatAppearance.MouseDownBackColor = Properties.Settings.Default.BackgroundPressColor;
			}
			else
			{
				ForeColor = Properties.Settings.Default.FontLabelInactiveColor;
				BackColor = Properties.Settings.Default.BackgroundDisabledColor;
				// The pressed color equals the disabled background, so clicking a disabled button
				// shows no visual change.
				FlatAppearance.MouseDownBackColor = Properties.Settings.Default.BackgroundDisabledColor;
			}
		}

        private void UpdateSize(NanoButtonImageSize newBtnSize)
        {
            // Every value other than Large falls back to the normal 172 by 54 size.
            if (newBtnSize == NanoButtonImageSize.Large)
            {
                Size = new System.Drawing.Size(KEY_WIDTH_LARGE, KEY_HEIGHT_LARGE);
            }
            else
            {
                Size = new System.Drawing.Size(KEY_WIDTH, KEY_HEIGHT);
            }

            Invalidate();
        }
    }
}
