/*
 * Applies the touch screens' fonts and colours to WinForms controls. SetControlFont starts from
 * the control's current font, replaces face, size and style only where the enums ask, then assigns
 * a new Font. SetControlColor maps a colour name to a Color and writes it to the back or fore
 * colour. The public colour fields are read from the application settings once, when the class is
 * first used.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TalviTo.Touch
{
    /// <summary>
    /// The touch screens' shared text colours, and the fonts and colours that CustomFontType and
    /// CustomColorType name.
    /// </summary>
    public static class NanoTouchHelper
    {
        /// <summary>
        /// Public and not readonly, so assigning a new value changes the colour SetControlColor
        /// uses for Title from then on.
        /// </summary>
        public static Color TITLE_TEXT_FONT = Properties.Settings.Default.ForeColorLabelTitle;
        public static Color BTN_TEXT_NORMAL_FONT = Properties.Settings.Default.ColorWhite;
        public static Color BTN_TEXT_SELECTED_FONT = Color.FromArgb(223, 224, 222);

        /// <summary>
        /// Gives the control the face and size of fontType in fontStyle; None keeps the control's
        /// own face and size, or its own style.
        /// </summary>
        public static void SetControlFont(Control control, CustomFontType fontType, CustomFontStyleType fontStyle)
        {
            // The current face and size are the fallback for None and for any enum value not
            // listed below.
            string family = control.Font.FontFamily.Name;
            float size = control.Font.Size;
            switch (fontType)
            {
                case CustomFontType.XSmall: family = "Lexend"; size = 9F; break;
                case CustomFontType.Small: family = "Lexend"; size = 11.25F; break;
                case CustomFontType.Medium: family = "Lexend"; size = 12F; break;
                case CustomFontType.Large: family = "Lexend"; size = 14.25F; break;
                case CustomFontType.XLarge: family = "Lexend"; size = 15.75F; break;
                case CustomFontType.Jumbo: family = "Lexend"; size = 24F; break;
                case CustomFontType.Title: family = "Lexend"; size = 18F; break;
                case CustomFontType.NCounter: family = "Lexend"; size = 20.25F; break;
                case CustomFontType.AnalysisSystem: family = "Lexend"; size = 14.25F; break;
                case CustomFontType.Diagnostics: family = "Lexend"; size = 14.25F; break;
                case CustomFontType.LifeSciences: family = "Lexend"; size = 14.25F; break;
                case CustomFontType.Dx2: family = "Lexend"; size = 14.25F; break;
                case CustomFontType.Dx3: family = "Lexend"; size = 18F; break;
                case CustomFontType.Droid: family = "Droid Sans"; size = 14.25F; break;
                case CustomFontType.DroidSans: family = "Droid Sans"; size = 12F; break;
                case CustomFontType.Roboto: family = "Roboto"; size = 15.75F; break;
                case CustomFontType.NanoNetRegular: family = "Lexend"; size = 12F; break;
            }
            // Bold gives bold and None keeps the current style; every other value gives Regular,
            // which drops italic or underline. For example, Title with Bold gives 18-point bold.
            FontStyle style = control.Font.Style;
            if (fontStyle == CustomFontStyleType.Bold)
                style = FontStyle.Bold;
            else if (fontStyle != CustomFontStyleType.None)
                style = FontStyle.Regular;
            // A new Font is built on each call. If the face is not installed, the Font constructor
            // substitutes a default face.
            control.Font = new Font(family, size, style);
        }

        /// <summary>
        /// Gives the control's back or fore colour the colour that colorType names; None, and the
        /// Font property, leave the control as it is.
        /// </summary>
        public static void SetControlColor(Control control, ControlPropertyType property, CustomColorType colorType)
        {
            Color color;
            switch (colorType)
            {
                case CustomColorType.White: color = Color.White; break;
                case CustomColorType.Black: color = Color.Black; break;
                // Read from the settings on every call, unlike the static fields above.
                case CustomColorType.Blue: color = Properties.Settings.Default.BackgroundColor; break;
                case CustomColorType.Title: color = TITLE_TEXT_FONT; break;
                case CustomColorType.NAS: color = Color.FromArgb(0, 92, 186); break;
                case CustomColorType.Diagnostics: color = Color.FromArgb(0, 150, 57); break;
                case CustomColorType.LifeSciences: color = Color.FromArgb(0, 161, 222); break;
                case CustomColorType.InputText: color = Color.FromArgb(51, 51, 51); break;
                case CustomColorType.DarkBlue: color = Color.FromArgb(0, 45, 114); break;
                case CustomColorType.Green: color = Color.FromArgb(0, 150, 57); break;
                case CustomColorType.LightBlue: color = Color.FromArgb(0, 161, 222); break;
                // None and any unlisted value return before the control is touched.
                default: return;
            }
            // Any property other than BackColor or ForeColor, such as Font, is ignored after the
            // colour is chosen.
            if (property == ControlPropertyType.BackColor)
                control.BackColor = color;
            else if (property == ControlPropertyType.ForeColor)
                control.ForeColor = color;
        }
    }
}
