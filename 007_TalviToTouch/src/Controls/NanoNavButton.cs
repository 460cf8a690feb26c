/*
 * Flat navigation button that is styled entirely from application settings in its constructor and
 * given a fixed size from two static fields.
 */
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using TalviTo.Touch.Properties;

namespace TalviTo.Touch.Controls
{	
	[Designer(typeof(NanoImageButtonDesigner))]
	public class NanoNavButton : Button
	{
		public NanoNavButton()
		{
			InitializeProperties();
		}

		private void InitializeProperties()
		{
			this.SuspendLayout();

            Font = TalviTo.Touch.Properties.Settings.Default.FontLabelMediumRegular;
			ForeColor = TalviTo.Touch.Properties.Settings.Default.ColorWhite;
			this.Margin = new Padding(0);
			this.Padding = TalviTo.Touch.Properties.Settings.Default.MenuButtonPadding;
			this.FlatStyle = FlatStyle.Flat;
			this.BackColor = TalviTo.Touch.Properties.Settings.Default.BackgroundColor;
			this.FlatAppearance.MouseDownBackColor = TalviTo.Touch.Properties.Settings.Default.BackgroundPressColor;
			// Hover colour equals the background, so only a press changes how the button looks.
			this.FlatAppearance.MouseOverBackColor = TalviTo.Touch.Properties.Settings.Default.BackgroundColor;
			this.Size = new Size(KEY_WIDTH, KEY_HEIGHT);

			this.ResumeLayout();
			this.PerformLayout();
		}

		#region Private Members

		/// <summary>
		/// These are writable statics: a new value applies only to buttons constructed afterwards.
		/// </summary>
		public static int KEY_WIDTH = 92; 
		public static int KEY_HEIGHT = 54; 
		#endregion
	}
}
