/*
 * Supplies the shared behaviour for image-based touch buttons whose subclasses fill the protected
 * image, color and alignment fields. A mouse press swaps in the pressed image and text color and
 * sets a flag; a release or click restores the normal pair only while that flag is set. Painting
 * clears to the parent's color, optionally copies the matching slice of the parent's background
 * image, draws the button bitmap unscaled at 96 dpi, and then draws Text inside the padded client
 * area. A click also pushes a non-None DialogResult onto the containing form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TalviTo.Touch.Controls
{
    [Designer(typeof(NanoImageButtonDesigner))]
    public abstract class NanoImageButtonBase : Control
    {
        /// <summary>
        /// Set only in OnMouseDown and cleared only in HandleMouseUp, so a release or click without
        /// a preceding press leaves the current image and color alone.
        /// </summary>
        bool m_IsPressed;
        bool m_IsTransparent;
        DialogResult m_DialogResult;

        protected Image m_ImagePressed;
        protected Image m_ImageNormal;
        protected Image m_ImageDisabled;
        protected Color m_ForeColorPressed;
        protected Color m_ForeColorNormal;
        protected StringAlignment m_TextAlignLR;
        protected StringAlignment m_TextAlignUD;

        /// <summary>
        /// ctor
        /// </summary>
        public NanoImageButtonBase()
        {
            m_IsPressed = false;
            m_IsTransparent = false;
            m_DialogResult = DialogResult.None;
            m_TextAlignLR = StringAlignment.Center;
            m_TextAlignUD = StringAlignment.Center;
            InitializeStyles();
        }

        /// <summary>
        /// Gets or sets the value returned to the parent form when the button
        /// is clicked.
        /// </summary>
        [DefaultValue(DialogResult.None)]
        public DialogResult DialogResult
        {
            get { return m_DialogResult; }
            set { m_DialogResult = value; }
        }

        /// <summary>
        /// Re-declared as protected so code holding these button types cannot set the image or
        /// color directly; the press handlers and subclasses own them.
        /// </summary>
        protected new Image BackgroundImage
        {
            get { return base.BackgroundImage; }
            set { base.BackgroundImage = value; }
        }

        protected new Color ForeColor
        {
            get { return base.ForeColor; }
            set { base.ForeColor = value; }
        }

        protected bool IsPressed
        {
            get { return m_IsPressed; }
        }

        [DefaultValue(false)]
        public bool IsTransparent
        {
            get { return m_IsTransparent; }
            set { m_IsTransparent = value; }
        }

        protected override void OnClick(EventArgs e)
        {
            HandleMouseUp();
            // Nothing is written when the value is None or the button is not on a form; setting
            // Form.DialogResult on a modal form closes it.
            if (m_DialogResult != DialogResult.None)
            {
                Form f = FindForm();
                if (f != null)
                {
                    f.DialogResult = m_DialogResult;
                }
            }
            base.OnClick(e);
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            // Routes a double click to OnClick so a rapid second tap counts as another click;
            // base.OnDoubleClick is not called, so DoubleClick handlers are not raised.
            OnClick(e);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            Refresh();
            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            Refresh();
            base.OnLostFocus(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            BackgroundImage = m_ImagePressed;
            ForeColor = m_ForeColorPressed;
            m_IsPressed = true;
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            HandleMouseUp();
            base.OnMouseUp(e);
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            // The base runs first, so EnabledChanged handlers still see the old image. A button
            // with no disabled image keeps its normal one.
            base.OnEnabledChanged(e);
            BackgroundImage = Enabled ? m_ImageNormal : (m_ImageDisabled ?? m_ImageNormal);
            Invalidate();
        }

        /// <summary>
        /// OnPaint event handler
        /// </summary>
        protected override void OnPaint(PaintEventArgs pevent)
        {
            try
            {
            Brush brText = null;
            // Disabled text ignores ForeColor and always uses a fixed gray.
            if (Enabled)
            {
                brText = new SolidBrush(ForeColor);
            }
            else
            {
                brText = new SolidBrush(Color.FromArgb(223, 224, 222));  // light gray
            }
            StringFormat fmt = new StringFormat();
            fmt.Alignment = m_TextAlignLR;
            fmt.LineAlignment = m_TextAlignUD;

            // Called explicitly because the Opaque style stops the framework from painting the
            // background before OnPaint.
            OnPaintBackground(pevent);
            Rectangle dispRect = GetPaddedDispRect();
            // Text is placed with the subclass's alignment inside the padded rectangle, so padding
            // shifts where a centered or far-aligned caption lands.
            pevent.Graphics.DrawString(Text, Font, brText, dispRect, fmt);
            brText.Dispose();
            fmt.Dispose();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// OnPaintBackground event handler
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            // Uses the parent's color unless the parent is Transparent or absent, in which case
            // the button's own BackColor fills behind the image.
            Color colParentBack = BackColor;
            if (Parent != null)
            {
                if (!Parent.BackColor.Equals(Color.Transparent))
                {
                    colParentBack = Parent.BackColor;
                }
            }
            Bitmap bmp = BackgroundImage as Bitmap;
            // When BackgroundImage is not a Bitmap, nothing at all is drawn here, not even the
            // Clear.
            if (bmp != null)
            {
                // Perform native resolution calculation before any rendering occurs.
                float nativeScreenDpi = 96;
                // DrawImageUnscaled sizes by the image's dpi, so a 72 dpi bitmap would be drawn
                // enlarged by 96/72; resetting to 96 maps one image pixel to one pixel at 96 dpi.
                if ((bmp.HorizontalResolution != nativeScreenDpi) || (bmp.VerticalResolution != nativeScreenDpi))
                {
                    bmp.SetResolution(nativeScreenDpi, nativeScreenDpi);
                }
                pevent.Graphics.Clear(colParentBack);
                if (m_IsTransparent && Parent != null)
                {
                    Image imgParent = Parent.BackgroundImage;
                    if (imgParent != null)
                    {
                        // draw the background before we draw the transparent image
                        Rectangle rectImage = new Rectangle(0, 0, imgParent.Width, imgParent.Height);
                        // Location is in parent coordinates, so it also serves as the source
                        // rectangle in the parent image; a 130x45 button at (10,20) copies parent
                        // pixels x 10 to 140, y 20 to 65.
                        Rectangle rectTransparentClient = new Rectangle(Location, Size);
                        Rectangle rectDisplayClient = new Rectangle(new Point(0, 0), Size);
                        // Only when the button lies wholly inside the parent image is the slice
                        // drawn; otherwise only the cleared color shows behind the bitmap.
                        if (rectImage.Contains(rectTransparentClient))
                        {
                            pevent.Graphics.DrawImage(imgParent, rectDisplayClient, rectTransparentClient, GraphicsUnit.Pixel);
                        }
                    }
                }

                // Drawn at the origin without scaling: a bitmap smaller than the control leaves
                // the cleared or copied background showing, and a larger one is clipped.
                pevent.Graphics.DrawImageUnscaled(bmp, 0, 0);
            }
        }

        private Rectangle GetPaddedDispRect()
        {
            Padding pad = Padding;
            // For a 135x61 key with padding (2,0,0,TEXT_OFFSET) this yields a rectangle at (2,0)
            // of 133 by 61 minus TEXT_OFFSET; padding larger than the control gives a negative
            // size.
            int iWidth = Width - pad.Horizontal;
            int iHeight = Height - pad.Vertical;
            return new Rectangle(pad.Left, pad.Top, iWidth, iHeight);
        }

        private void HandleMouseUp()
        {
            if (m_IsPressed)
            {
                // Restores whatever m_ImageNormal holds now, so a subclass that changed it during
                // the press sees the new image applied.
                BackgroundImage = m_ImageNormal;
                ForeColor = m_ForeColorNormal;
                m_IsPressed = false;
            }
        }

        private void InitializeStyles()
        {
            // UserPaint with AllPaintingInWmPaint sends all drawing through OnPaint, buffered to
            // avoid flicker; transparent BackColor is turned off, so see-through buttons rely on
            // IsTransparent and the parent image copy instead.
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.Opaque, true);
            SetStyle(ControlStyles.SupportsTransparentBackColor, false);
            SetStyle(ControlStyles.UserPaint, true);
        }
    }
}
