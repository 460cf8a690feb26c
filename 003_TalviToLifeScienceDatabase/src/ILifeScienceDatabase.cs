/*
 * Defines the audit event kinds, the fixed user names and the contract for a store that handles
 * user accounts, audit events and system information. Callers work through ILifeScienceDatabase:
 * they log in and manage accounts as UserAccount objects, append and query EventLog records by
 * time range, and read or update one SystemInfo record. GetError gives the caller a text for an
 * operation that reported failure.
 */
using System;

namespace TalviTo.LifeScience.Database
{
    /// <summary>
    /// Only ScanDefined has an explicit value. Every later member takes the previous value plus
    /// one, so inserting or reordering members changes the numeric value of every member after that
    /// point.
    /// </summary>
    public enum EventTypes
    {
        ScanDefined = 0,
        ScanStart,
        CartridgeStart,
        CartridgeEnds,
        ScanPause,
        ScanResume,
        ScanAbort,
        ScanComplete,
        UserLogin,
        UserLogout,
        UserAutoLock,
        UserUnLock,
        AddAccount,
        EditAccount,
        SystemRestart,
        SystemShutdown,
        SoftwareUpdate,
        CDFCreation,
        CDFUpload,
        RLFUpload,
        RCCDownload,
        DiskCleanup,
        ExtractAuditLogs,
        ConfigArchive,
        ConfigLogin,
        ConfigBarcode,
        ConfigDownload,
        ConfigUpload,
        ConfigChecksum,
        CartridgeBarcodeRead,
        ComputeChecksum,
        AddEmail,
        DeleteEmail,
        SystemSetup,
        ExitToDx,
        SoftwareRestart,
        SoftwareClose,
        SoftwareLaunch,
        ConfigDiskClean,
        LaneStart
    }

    /// <summary>
    /// No explicit values are given, so TalviTo is 0, Administrator 1 and SystemAction 2.
    /// </summary>
    public enum StaticUserNames
    {
        TalviTo,
        Administrator,
        SystemAction
    }
    
    public interface ILifeScienceDatabase
    {
        String GetError();

        UserAccount Login(string username, string Password);

        UserAccount[] GetUserAccounts();

        UserAccount GetUserAccount(string userName);

        UserAccount GetUserAccountByID(int userID);


        UserAccount UpdateUserAccount(UserAccount updates);

        UserAccount ConvertEmailUser(UserAccount updates);


        UserAccount ActivateUserAccount(string username, bool bActivate);

        UserAccount AddUserAccount(UserAccount newAccount);

        UserAccount AddEmailUserAccount(string email);

        bool DeleteUserAccount(string username);


        EventLog[] GetEventLogs(DateTime start, DateTime stop);

        /// <summary>
        /// Takes a numeric user ID, while EventLog records expose a UserName, so the store links
        /// the two.
        /// </summary>
        bool AddEventLog(int userID, EventTypes type, string details);


        SystemInfo GetSystemInformation();
        
        
        bool UpdateSystemInformation(SystemInfo info);
    }
}
