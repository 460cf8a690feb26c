/*
 * Flat menu button whose font, padding and colours come from application settings and whose size
 * is chosen from three fixed presets. The constructor sets the image type to Diagnostics and
 * applies the styling. Setting ButtonSize resizes the control immediately, while ButtonType only
 * stores its value. Enabling or disabling the button swaps text, background and pressed colours
 * between active and inactive settings values.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using TalviTo.Touch.Properties;

namespace TalviTo.Touch.Controls
{
	[Designer(typeof(NanoImageButtonDesigner))]
    public class NanoMenuButton : System.Windows.Forms.Button
    {
        public NanoMenuButton()
        {
            // m_ImageSize keeps its field default here, so the first size comes from whichever
            // UpdateSize case that value selects.
            m_ImageType = NanoButtonImageType.Diagnostics;
            InitializeProperties();
        }

        [DefaultValue(NanoButtonImageType.Diagnostics)]
		public NanoButtonImageType ButtonType
		{
            get { return m_ImageType; }
            set 
            {
                m_ImageType = value;
            }
		}

		[DefaultValue(NanoButtonImageSize.Normal)]
        public NanoButtonImageSize ButtonSize
		{
            get { return m_ImageSize; }
            // Resizes at once, overwriting any Size set earlier.
            set
            {
                m_ImageSize = value;
                UpdateSize();
            }
		}

		#region Private Methods

		private void InitializeProperties()
		{
			// Layout is suspended so the property changes are batched, and PerformLayout below
			// runs a single layout pass afterwards.
			this.SuspendLayout();

			Font = TalviTo.Touch.Properties.Settings.Default.FontMenuButtonBold;
			// The initial text colour comes from NanoTouchHelper, but once Enabled changes,
			// OnEnabledChanged switches it to the settings' ColorWhite.
			ForeColor = NanoTouchHelper.BTN_TEXT_NORMAL_FONT;
			this.Margin = new Padding(0);
			this.Padding = TalviTo.Touch.Properties.Settings.Default.MenuButtonPadding;
			this.FlatStyle = FlatStyle.Flat;
			this.BackColor = TalviTo.Touch.Properties.Settings.Default.BackgroundColor;
			this.FlatAppearance.MouseDownBackColor = TalviTo.Touch.Properties.Settings.Default.BackgroundPressColor;
			// Hover colour equals the normal background, so only pressing gives visual feedback.
			this.FlatAppearance.MouseOverBackColor = TalviTo.Touch.Properties.Settings.Default.BackgroundColor;
			UpdateSize();

			this.ResumeLayout();
			this.PerformLayout();
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			// The base call raises EnabledChanged first, so handlers run before the colours below
			// are swapped.
			base.OnEnabledChanged(e);
			if (this.Enabled)
			{
				ForeColor = TalviTo.Touch.Properties.Settings.Default.ColorWhite;
				BackColor = TalviTo.Touch.Properties.Settings.Default.BackgroundColor;
				this.FlatAppearance.MouseDownBackColor = TalviTo.Touch.Properties.Settings.Default.BackgroundPressColor;
			}
			else
			{
				ForeColor = TalviTo.Touch.Properties.Settings.Default.FontLabelInactiveColor;
				BackColor = TalviTo.Touch.Properties.Settings.Default.BackgroundDisabledColor;
				// The pressed colour matches the disabled background, so pressing a disabled
				// button shows no change.
				this.FlatAppearance.MouseDownBackColor = TalviTo.Touch.Properties.Settings.Default.BackgroundDisabledColor;
			}
		}

		/// <summary>
		/// For example, Large gives 500x54, TileLarge gives 170x148, and Normal or any other value
		/// falls to the default branch, giving 248x54.
		/// </summary>
		private void UpdateSize()
		{
			switch (m_ImageSize)
			{
				case NanoButtonImageSize.Large:
					this.Size = new Size(KEY_WIDTH_LARGE, KEY_HEIGHT_LARGE);
					break;
				case NanoButtonImageSize.TileLarge:
					this.Size = new Size(KEY_WIDTH_TILE_LARGE, KEY_HEIGHT_TILE_LARGE);
					break;
				default:
					this.Size = new Size(KEY_WIDTH_NORMAL, KEY_HEIGHT_NORMAL);
					break;
			}
			this.Invalidate();
		}

		#endregion

		#region Private Members

		private NanoButtonImageType m_ImageType;
		private NanoButtonImageSize m_ImageSize;


		/// <summary>
		/// These are writable statics, so a change affects only later UpdateSize calls and not
		/// buttons already sized.
		/// </summary>
		public static int KEY_WIDTH_NORMAL = 248;  
		public static int KEY_HEIGHT_NORMAL = 54;
		public static int KEY_WIDTH_LARGE = 500;  
		public static int KEY_HEIGHT_LARGE = 54;
		public static int KEY_WIDTH_TILE_LARGE = 170;
		public static int KEY_HEIGHT_TILE_LARGE = 148;
		#endregion
	}
}
