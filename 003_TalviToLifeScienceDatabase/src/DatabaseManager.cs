/*
 * Writes audit rows to a PostgreSQL database through Npgsql. The constructor reads the connection
 * settings and builds one connection string. Each public method then passes its SQL and a
 * parameter callback to Execute, which opens a fresh connection for each statement. Every failure
 * goes through SetError, which keeps the latest message for GetError and records the event.
 * Methods report failure as false rather than throwing.
 */
using System;
using Npgsql;

namespace TalviTo.LifeScience.Database
{
    /// <summary>
    /// The audit database (PostgreSQL, schema in LifeScienceSchema.sql), reached with the
    /// connection settings SystemDatabase reads from the registry. Failures return false and are
    /// kept for GetError and written to the log.
    /// </summary>
    public class DatabaseManager
    {
        private const string LOG_NAME = "DatabaseManager.log";
        private readonly Logger m_Logger = new Logger();
        /// <summary>
        /// Stays null when the settings cannot be read or applied, and then every later Execute
        /// returns -1 without touching the database.
        /// </summary>
        private readonly string m_ConnectionString;
        /// <summary>
        /// Holds only the most recent failure; successful calls never clear it.
        /// </summary>
        private string m_Error = string.Empty;

        #region "Constructors"
        public DatabaseManager(string logFolder)
        {
            m_Logger.Initialize(logFolder, LOG_NAME);
            SystemDatabase settings = new SystemDatabase();
            try
            {
                // When Read fails, the connection string stays null and the message comes from
                // SystemDatabase.
                if (!settings.Read())
                {
                    SetError(settings.Error);
                    return;
                }
                NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder();
                builder.Host = settings.DataSource;
                builder.Port = settings.Port;
                builder.Database = settings.Database;
                builder.Username = settings.User;
                builder.Password = settings.Password;
                // ConnectionTimeout feeds the Npgsql Timeout, the seconds allowed to establish a
                // connection.
                builder.Timeout = settings.ConnectionTimeout;
                builder.IntegratedSecurity = settings.IntegratedSecurity;
                m_ConnectionString = builder.ConnectionString;
            }
            catch (Exception xp)
            {
                // Any exception while reading or applying the settings lands here and leaves the
                // connection string null.
                SetError(string.Format("Invalid database settings - {0}", xp.Message));
            }
        }
        #endregion

        #region "Public methods"
        public string GetError()
        {
            return m_Error;
        }

        public bool AddEventLog(int userID, EventTypes type, string details)
        {
            // Success means exactly one inserted row. -1 from Execute, or any other count, gives
            // false.
            return Execute("AddEventLog",
                "INSERT INTO eventlog (createtime, userid, type, details) VALUES (@createtime, @userid, @type, @details)",
                command =>
                {
                    // The timestamp comes from the local clock of this machine at the moment the
                    // parameters are added, not from the database server.
                    command.Parameters.AddWithValue("createtime", DateTime.Now);
                    command.Parameters.AddWithValue("userid", userID);
                    command.Parameters.AddWithValue("type", (int)type);
                    // A null details string is sent as DBNull, so the column gets SQL NULL.
                    command.Parameters.AddWithValue("details", (object)details ?? DBNull.Value);
                }) == 1;
        }

        public bool UpdateSystemInformation_SWVersion(string swVersion, DateTime updated, string systemName)
        {
            int rows = Execute("UpdateSystemInformation_SWVersion",
                "UPDATE systeminfo SET softwareversion = @version, updateddate = @updated WHERE name = @name",
                command =>
                {
                    command.Parameters.AddWithValue("version", (object)swVersion ?? DBNull.Value);
                    command.Parameters.AddWithValue("updated", updated);
                    command.Parameters.AddWithValue("name", (object)systemName ?? DBNull.Value);
                });
            // Zero rows means no row has that name. -1 has already recorded its own error, so only
            // zero sets one here.
            if (rows == 0)
                SetError(string.Format("UpdateSystemInformation_SWVersion: no system information named '{0}'.", systemName));
            // A name matching several rows still counts as success.
            return rows > 0;
        }
        #endregion

        #region "Private methods"
        /// <summary>
        /// Runs one statement; the rows it changed, or -1 with the error recorded.
        /// </summary>
        private int Execute(string caller, string sql, Action<NpgsqlCommand> addParameters)
        {
            // No connection string means the constructor has already recorded why, so nothing new
            // is recorded.
            if (m_ConnectionString == null)
                return -1;
            try
            {
                using (NpgsqlConnection connection = new NpgsqlConnection(m_ConnectionString))
                using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
                {
                    // Parameters are added before Open, so a callback that throws never opens a
                    // connection.
                    addParameters(command);
                    connection.Open();
                    // The using blocks close the connection on both return and exception, so no
                    // connection outlives one statement.
                    return command.ExecuteNonQuery();
                }
            }
            catch (Exception xp)
            {
                // The caller name prefixes the driver message, giving for example AddEventLog:
                // followed by the exception text.
                SetError(string.Format("{0}: {1}", caller, xp.Message));
                return -1;
            }
        }

        private void SetError(string error)
        {
            m_Error = error;
            Logger.RecordEvent(error);
        }
        #endregion
    }
}
