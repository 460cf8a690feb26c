/*
 * Covers Logger and SystemDatabase. Logger is initialised through an instance but written to
 * through the static RecordEvent, so Initialize must come first. Each RecordEvent call is checked
 * to append exactly one time-stamped line. SystemDatabase.Read loads connection settings from a
 * Database subkey under SystemDatabase.RootRegKey in HKLM. The tests seed that subkey themselves,
 * with the password encrypted. xUnit creates a new instance for every test, so Dispose removes the
 * section after each one.
 */
using System;
using System.IO;
using Microsoft.Win32;
using TalviTo.LifeScience.Database;
using Xunit;

namespace TalviTo.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void RecordEventAppendsTimeStampedLine()
        {
            string folder = Path.Combine(Path.GetTempPath(), "logger" + Guid.NewGuid().ToString("N"));
            string file = folder + "\\" + "events.log";
            try
            {
                var logger = new Logger();
                Assert.True(logger.Initialize(folder, "events.log"));
                Logger.RecordEvent("first");
                Logger.RecordEvent("second");
                string[] lines = File.ReadAllLines(file);
                Assert.Equal(2, lines.Length);
                // Each line is an eight-digit date, a space, the time as hh:mm:ss, then a comma, a
                // space and the message.
                Assert.Matches(@"^\d{8} \d\d:\d\d:\d\d, first$", lines[0]);
                Assert.EndsWith(", second", lines[1]);
            }
            finally
            {
                File.Delete(file);
                // A recursive delete removes the folder even if Logger left other files in it.
                Directory.Delete(folder, true);
            }
        }
    }

    public class SystemDatabaseTests : IDisposable
    {
        /// <summary>
        /// Public and static, so other test classes can seed and remove the same section.
        /// </summary>
        public static readonly string SectionKey = SystemDatabase.RootRegKey + "\\Database";

        /// <summary>
        /// Every value is stored as a string; Read is expected to parse Port and ConnectionTimeout
        /// into integers and IntegratedSecurity into a bool.
        /// </summary>
        public static void SeedDatabaseSection(string database, string host, int port, string user, string password)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SectionKey))
            {
                key.SetValue("Name", database);
                key.SetValue("Datasource", host);
                key.SetValue("Port", port.ToString());
                key.SetValue("User", user);
                // The password is stored through NanoCryptography.Encrypt, so Read must decrypt it
                // to give back "s3cret".
                key.SetValue("Password", NanoCryptography.Encrypt(password));
                key.SetValue("ConnectionTimeout", "5");
                key.SetValue("IntegratedSecurity", "False");
            }
        }

        public static void RemoveDatabaseSection()
        {
            Registry.LocalMachine.DeleteSubKeyTree(SectionKey, false);
        }

        public void Dispose()
        {
            RemoveDatabaseSection();
        }

        [Fact]
        public void ReadGivesValuesWithPasswordDecrypted()
        {
            SeedDatabaseSection("lifescience", "localhost", 5432, "nano", "s3cret");
            var settings = new SystemDatabase();
            // Passing Error as the assert message shows why Read returned false when it fails.
            Assert.True(settings.Read(), settings.Error);
            Assert.Equal("lifescience", settings.Database);
            Assert.Equal("localhost", settings.DataSource);
            Assert.Equal(5432, settings.Port);
            Assert.Equal("nano", settings.User);
            Assert.Equal("s3cret", settings.Password);
            Assert.Equal(5, settings.ConnectionTimeout);
            Assert.False(settings.IntegratedSecurity);
        }

        [Fact]
        public void ReadFailsOnMissingSectionOrValue()
        {
            // The section is removed first, so the missing-section case does not depend on which
            // test ran before.
            RemoveDatabaseSection();
            var settings = new SystemDatabase();
            Assert.False(settings.Read());
            Assert.Equal("Failed to open Database section key of x5 system registry.", settings.Error);

            SeedDatabaseSection("lifescience", "localhost", 5432, "nano", "s3cret");
            // CreateSubKey opens the existing key for writing; removing only User checks that one
            // missing value is enough to fail Read.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SectionKey))
                key.DeleteValue("User");
            // The same instance is read again; Error is replaced with a message that starts with
            // the name of the missing value.
            Assert.False(settings.Read());
            Assert.StartsWith("User-", settings.Error);
        }
    }
}
