/*
 * A square 65 by 65 scroll button that picks a normal and a pressed image from its ScrollType
 * (Head, Up, Down or Tail) and stores them in the base class image fields. The constructor applies
 * Head before InitializeProperties, so a normal image already exists when it is assigned to
 * BackgroundImage. Setting ScrollType reselects both images and shows the new normal one.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TalviTo.Touch.Controls
{
	[Designer(typeof(NanoImageButtonDesigner))]
	public class NanoScrollButton : NanoImageButtonBase
	{
		public static int KEY_WIDTH = 65;
		public static int KEY_HEIGHT = 65;
		private NanoScrollButtonImage m_Type;

		public NanoScrollButton()
		{
			ApplyScrollType(NanoScrollButtonImage.Head);
			// This order matters: InitializeProperties copies m_ImageNormal into BackgroundImage,
			// which would be unset if ApplyScrollType had not run first.
			InitializeProperties();
		}

		public NanoScrollButtonImage ScrollType
		{
			get
			{
				return m_Type;
			}
			set
			{
				ApplyScrollType(value);
				// ApplyScrollType only updates the stored images, so the displayed background is
				// refreshed here explicitly.
				BackgroundImage = m_ImageNormal;
			}
		}

		private void ApplyScrollType(NanoScrollButtonImage scrollType)
		{
			m_Type = scrollType;

			SetVisualStateUp(m_Type);
			SetVisualStateDown(m_Type);
		}

		private void InitializeProperties()
		{
			m_ForeColorPressed = NanoTouchHelper.BTN_TEXT_SELECTED_FONT;
			m_ForeColorNormal = NanoTouchHelper.BTN_TEXT_NORMAL_FONT;

			SuspendLayout();
			
			BackColor = Color.White;
			BackgroundImage = m_ImageNormal;
			Margin = new Padding(0);
			Size = new Size(KEY_WIDTH, KEY_HEIGHT);

			ResumeLayout();
			PerformLayout();
		}

		/// <summary>
		/// Any value not listed in the cases leaves m_ImagePressed as it was.
		/// </summary>
		private void SetVisualStateDown(NanoScrollButtonImage task)
		{
			switch (task)
			{
				case NanoScrollButtonImage.Head:
					m_ImagePressed = NanoStaticResources.ScrollTopSel;
					break;
				case NanoScrollButtonImage.Up:
					m_ImagePressed = NanoStaticResources.ScrollUpSel;
					break;
				case NanoScrollButtonImage.Down:
					m_ImagePressed = NanoStaticResources.ScrollDownSel;
					break;
				case NanoScrollButtonImage.Tail:
					m_ImagePressed = NanoStaticResources.ScrollBottomSel;
					break;
			}
		}

		/// <summary>
		/// Any value not listed in the cases leaves m_ImageNormal as it was.
		/// </summary>
		private void SetVisualStateUp(NanoScrollButtonImage task)
		{
			switch (task)
			{
				case NanoScrollButtonImage.Head:
					m_ImageNormal = NanoStaticResources.ScrollTop;
					break;
				case NanoScrollButtonImage.Up:
					m_ImageNormal = NanoStaticResources.ScrollUp;
					break;
				case NanoScrollButtonImage.Down:
					m_ImageNormal = NanoStaticResources.ScrollDown;
					break;
				case NanoScrollButtonImage.Tail:
					m_ImageNormal = NanoStaticResources.ScrollBottom;
					break;
			}
		}
	}
}
