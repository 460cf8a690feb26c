/*
 * Checks DatabaseManager against a live PostgreSQL database. Each test seeds the system registry's
 * database section through SystemDatabaseTests and builds a manager that logs into a temp folder.
 * It then reads the resulting rows back with Query, which connects directly rather than through
 * the manager. xUnit creates a new instance for every test, so each test gets its own logs folder,
 * and Dispose removes both the section and that folder.
 */
using System;
using System.IO;
using Npgsql;
using TalviTo.LifeScience.Database;
using Xunit;

namespace TalviTo.Tests
{
    /// <summary>
    /// Against the PostgreSQL database that .ci/run creates (role and password talvito, database
    /// lifescience, LifeScienceSchema.sql applied).
    /// </summary>
    public class DatabaseManagerTests : IDisposable
    {
        public const string Database = "lifescience", User = "talvito", Password = "talvito";
        /// <summary>
        /// Holds the same values as the constants above and is used only by Query.
        /// </summary>
        private const string ConnectionString = "Host=localhost;Port=5432;Database=lifescience;Username=talvito;Password=talvito";
        private readonly TempFolder logs = new TempFolder();

        public void Dispose()
        {
            SystemDatabaseTests.RemoveDatabaseSection();
            logs.Dispose();
        }

        internal static object Query(string sql, string parameter)
        {
            using (var connection = new NpgsqlConnection(ConnectionString))
            using (var command = new NpgsqlCommand(sql, connection))
            {
                command.Parameters.AddWithValue("p", parameter);
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        [Fact]
        public void AuditEventIsStoredWithTypeAndDetails()
        {
            SystemDatabaseTests.SeedDatabaseSection(Database, "localhost", 5432, User, Password);
            // A fresh GUID makes the details unique, so the lookup below finds this run's row even
            // when rows from earlier runs remain.
            string details = "<details><Version>" + Guid.NewGuid() + "</Version></details>";
            var manager = new DatabaseManager(logs.Path);

            Assert.True(manager.AddEventLog(1, EventTypes.SoftwareUpdate, details), manager.GetError());
            // The type column stores the enum's integer value.
            Assert.Equal((int)EventTypes.SoftwareUpdate, Query("SELECT type FROM eventlog WHERE details = @p", details));
        }

        [Fact]
        public void SoftwareVersionOfNamedSystemIsUpdated()
        {
            SystemDatabaseTests.SeedDatabaseSection(Database, "localhost", 5432, User, Password);
            // An eight-character hex suffix keeps the system name from clashing with existing
            // rows.
            string name = "DA-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Query("INSERT INTO systeminfo (name, softwareversion) VALUES (@p, '1.0')", name);
            try
            {
                var manager = new DatabaseManager(logs.Path);
                Assert.True(manager.UpdateSystemInformation_SWVersion("2.0.1", DateTime.Now, name), manager.GetError());
                Assert.Equal("2.0.1", Query("SELECT softwareversion FROM systeminfo WHERE name = @p", name));

                // An unknown system name gives false, with that name in the error.
                Assert.False(manager.UpdateSystemInformation_SWVersion("2.0.1", DateTime.Now, name + "x"));
                Assert.Contains(name + "x", manager.GetError());
            }
            finally
            {
                // The inserted row is deleted even when an assert fails.
                Query("DELETE FROM systeminfo WHERE name = @p", name);
            }
        }

        [Fact]
        public void UnreachableDatabaseOrMissingSettingsGiveFalseWithError()
        {
            // Port 1 is unreachable. The error starts with the method name and is also appended to
            // DatabaseManager.log in the folder given to the constructor.
            SystemDatabaseTests.SeedDatabaseSection(Database, "127.0.0.1", 1, User, Password);
            var manager = new DatabaseManager(logs.Path);
            Assert.False(manager.AddEventLog(1, EventTypes.SystemRestart, "<details></details>"));
            Assert.StartsWith("AddEventLog: ", manager.GetError());
            Assert.Contains(manager.GetError(), File.ReadAllText(logs.Path + "\\DatabaseManager.log"));

            // Without the section, the manager is still constructed, but calls fail with this
            // exact message.
            SystemDatabaseTests.RemoveDatabaseSection();
            manager = new DatabaseManager(logs.Path);
            Assert.False(manager.UpdateSystemInformation_SWVersion("2.0", DateTime.Now, "DA"));
            Assert.Equal("Failed to open Database section key of x5 system registry.", manager.GetError());
        }
    }
}
