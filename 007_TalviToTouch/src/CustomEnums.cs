/*
 * Declares the shared enums and the scroll-event delegate used in the TalviTo.Touch namespace:
 * alert, tube and slot states, button image and scroll settings, and custom color, font, font
 * style and image choices.
 */
using System;

namespace TalviTo.Touch
{
    /// <summary>
    /// Handlers receive only the event arguments, with no sender parameter.
    /// </summary>
    public delegate void NanoScrollEventHandler(NanoScrollEventArgs args);

    public enum NanoAlertState
    {
        /// <summary>
        /// Later members count up from -2, so Warning is -1 and Normal is 0, which makes Normal the
        /// value of an unset field.
        /// </summary>
        Critical = -2,
        Warning,
        Normal
    }

    public enum NanoTubeStatus
    {
        Idle,
        Selected,
        InfoEntered,
    }

    public enum NanoButtonImageSize
    {
        Normal,
        TileLarge,
        TileMedium,
        TileSmall,
        Large,
    }

    public enum NanoButtonImageType
    {
        DualUse,
        Diagnostics,
        LifeSciences,
        Neutral,
        Red,
        DiagnosticsTile,
        LifeSciencesTile,
        ClearOption,
        Info,
    }

    public enum NanoScrollAmount
    {
        /// <summary>
        /// None is 0, so it is the value when no amount has been set.
        /// </summary>
        None,
        Single,
        Page,
        All,
        PageMulti,
    }

    public enum NanoScrollDirection
    {
        /// <summary>
        /// Down is 0 and so is the default direction.
        /// </summary>
        Down,
        Up,
    }

    /// <summary>
    /// Enum to store the slot states
    /// </summary>
    public enum E_SLOT_STATE
    {
        /// <summary>
        /// The explicit zero makes SLOT_IDLE the default, and the later states take 1, 2 and 3.
        /// </summary>
        SLOT_IDLE = 0,
        SLOT_INFO_ENTERED,
        SLOT_RUN_STARTED,
        SLOT_RUN_COMPLETED,
    }

    public enum ControlPropertyType
    {
        BackColor,
        ForeColor,
        Font,
    }

    public enum CustomColorType
    {
        None,
        White,
        Black,
        Blue,
        Title,
        NAS,
        Diagnostics,
        LifeSciences,
        InputText,
        DarkBlue,
        Green,
        LightBlue,
    }

    public enum CustomFontType
    {
        None,
        XSmall,
        Small,
        Medium,
        Large,
        XLarge,
        Jumbo,
        Title,
        NCounter,
        AnalysisSystem,
        Diagnostics,
        LifeSciences,
        Dx2,
        Dx3,
        Droid,
        DroidSans,
        Roboto,
        NanoNetRegular,
    }

    public enum CustomFontStyleType
    {
        None,
        Regular,
        Bold,
        Medium,
    }

    /// <summary>
    /// The scroll buttons of a list, from the top to the bottom.
    /// </summary>
    public enum NanoScrollButtonType
    {
        Head,
        PageUp,
        Up,
        Down,
        PageDown,
        Tail,
    }

    public enum CustomImageType
    {
        None,
        Alert,
    }
}
