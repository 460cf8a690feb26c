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
        /// Critical is fixed at -2, so Warning is -1 and Normal is 0. Normal is therefore the
        /// default value, and Critical compares lowest.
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
    }

    public enum NanoScrollAmount
    {
        None,
        Single,
        Page,
        All,
    }

    public enum NanoScrollDirection
    {
        Down,
        Up,
    }

    /// <summary>
    /// Enum to store the slot states
    /// </summary>
    public enum E_SLOT_STATE
    {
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
        /// <summary>
        /// None is 0, the value an unset field holds.
        /// </summary>
        None,
        White,
        Black,
        Blue,
        Title,
        NAS,
        Diagnostics,
        LifeSciences,
        InputText,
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
    }

    public enum CustomFontStyleType
    {
        None,
        Regular,
        Bold,
    }

    public enum CustomImageType
    {
        None,
        Alert,
    }
}
