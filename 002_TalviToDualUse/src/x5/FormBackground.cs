using System.Drawing;
using System.Windows.Forms;

namespace TalviTo.x5.GUI.Controls
{
    /// <summary>
    /// The background of an x5 screen: fills its form (the forms give it no size) with white and
    /// a title band showing TitleText. It paints its whole client area, as the forms set the Opaque
    /// style and draw nothing themselves.
    /// </summary>
    public class x5FormBackground : Control
    {
        private const int TitleHeight = 80;
        private string m_TitleText = "";

        public x5FormBackground()
        {
            Dock = DockStyle.Fill;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
        }

        public string TitleText
        {
            get { return m_TitleText; }
            set { m_TitleText = value ?? ""; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(Color.White);
            Rectangle band = new Rectangle(0, 0, ClientSize.Width, TitleHeight);
            using (SolidBrush brush = new SolidBrush(Color.FromArgb(0, 92, 186)))
                e.Graphics.FillRectangle(brush, band);
            using (Font font = new Font("Lexend", 20F, FontStyle.Bold))
                TextRenderer.DrawText(e.Graphics, m_TitleText, font, band, Color.White,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
        }
    }

    /// <summary>
    /// The background of the Dual Use screens.
    /// </summary>
    public class DuoFormBackground : x5FormBackground
    {
    }
}
