namespace TalviTo.DualUse.BL
{
    /// <summary>
    /// The sections of the string table.
    /// </summary>
    public enum WorkflowType
    {
        Title,
        Button,
        Label,
        Error,
    }

    public enum TitleID
    {
        DualUseLabel,
        SystemInformationTitle,
        LaunchFailed,
    }

    public enum ButtonID
    {
        SystemInfo,
        Dual,
    }

    public enum LabelID
    {
        Instructions,
        TagDiagnostics,
        TagLifeSciences,
        SysInfoIVD,
        SysInfoRUO,
    }

    /// <summary>
    /// The applications the manager launches: Instrument is the IVD application, Scanner the RUO
    /// one; each is a subkey of the x5 System registry key.
    /// </summary>
    public enum SystemType
    {
        Instrument,
        Scanner,
    }

    public enum HardwareType
    {
        Duo,
        DxDuo,
    }

    public enum MessageLogType
    {
        Error,
        infoLog,
        warningLog,
    }

    /// <summary>
    /// Modifier sets of a key sequence: States1 is Alt, States110 Shift+Ctrl, States111
    /// Shift+Ctrl+Alt.
    /// </summary>
    public enum KeyState
    {
        States1,
        States110,
        States111,
    }
}

namespace TalviTo.DualUse.IO
{
    /// <summary>
    /// Condition codes of failures, shown in the error dialog and keyed in the string table.
    /// </summary>
    public enum ErrorID
    {
        None,
        ConfigurationMissing,
        ApplicationNotConfigured,
        ApplicationLaunchFailed,
    }
}
