/*
 * Swaps the picture a Button shows according to its state. The three image properties only store
 * their images. ShowImage chooses one and assigns it to the base Image. It runs on every image
 * change, press, release and enable change, so the shown picture always follows the state.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TalviTo.Touch
{
    /// <summary>
    /// Button showing Image at rest, ImagePressed while pressed and ImageDisabled while disabled;
    /// a state without an image of its own shows Image.
    /// </summary>
    public class NanoImageButton : Button
    {
        private Image m_Image;
        private Image m_ImagePressed;
        private Image m_ImageDisabled;
        private bool m_IsPressed;

        /// <summary>
        /// Hides Button.Image. A picture set through a Button reference bypasses this property and
        /// is replaced at the next state change.
        /// </summary>
        public new Image Image
        {
            get { return m_Image; }
            set { m_Image = value; ShowImage(); }
        }

        public Image ImagePressed
        {
            get { return m_ImagePressed; }
            set { m_ImagePressed = value; ShowImage(); }
        }

        public Image ImageDisabled
        {
            get { return m_ImageDisabled; }
            set { m_ImageDisabled = value; ShowImage(); }
        }

        protected override void OnMouseDown(MouseEventArgs mevent)
        {
            // The state changes before the base raises MouseDown, so handlers already see the
            // pressed image.
            m_IsPressed = true;
            ShowImage();
            base.OnMouseDown(mevent);
        }

        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            m_IsPressed = false;
            ShowImage();
            base.OnMouseUp(mevent);
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            ShowImage();
        }

        private void ShowImage()
        {
            // Disabled wins over pressed. A button disabled while held shows ImageDisabled, or
            // Image if ImageDisabled is null.
            if (!Enabled && m_ImageDisabled != null)
                base.Image = m_ImageDisabled;
            else if (m_IsPressed && m_ImagePressed != null)
                base.Image = m_ImagePressed;
            else
                base.Image = m_Image;
        }
    }
}
