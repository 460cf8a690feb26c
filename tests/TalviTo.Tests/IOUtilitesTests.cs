/*
 * Checks SystemSoftwareUtilities and USBControl against the real machine. The registry test writes
 * uniquely named entries under both the native and the WOW6432Node uninstall roots, reads them
 * back through GetInstalledAppList, and deletes them in finally. It does this so that a failed run
 * leaves nothing that later runs could collide with. USBControl looks up its script relative to
 * the entry program, so those tests run their static bodies through ProgramRunner.InProgram. In
 * one case there is no script; in the other, a program folder with a space in its path holds an
 * echoing script.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using TalviTo.IOUtilites;
using Xunit;

namespace TalviTo.Tests
{
    public class SystemSoftwareUtilitiesTests
    {
        /// <summary>
        /// The two uninstall roots that GetInstalledAppList is expected to read: the native view
        /// here and the 32-bit WOW6432Node view below.
        /// </summary>
        private const string Native = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
        private const string Wow = "SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall";

        /// <summary>
        /// Creates or opens the subkey under HKLM and writes the three values; a null publisher
        /// leaves the Publisher value out entirely, which is how the hidden entry is built.
        /// </summary>
        private static void AddEntry(string root, string subKey, string publisher, string name, string version)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(root + "\\" + subKey))
            {
                if (publisher != null) key.SetValue("Publisher", publisher);
                key.SetValue("DisplayName", name);
                key.SetValue("DisplayVersion", version);
            }
        }

        [Fact]
        public void InstalledAppListReadsBothUninstallKeys()
        {
            // A braced GUID as the key name is what comes back as the entry's GUID; the plain name
            // used for the Wow entry gives a null GUID instead.
            string guid = "{" + Guid.NewGuid() + "}";
            // The "N" format gives 32 hex digits without dashes, so every run uses fresh key
            // names.
            string plain = "TestApp" + Guid.NewGuid().ToString("N");
            string noPublisher = "NoPublisher" + Guid.NewGuid().ToString("N");
            try
            {
                AddEntry(Native, guid, "TalviTo", "Native App", "1.2.3");
                AddEntry(Wow, plain, "TalviTo", "Wow App", "4.5.6");
                AddEntry(Native, noPublisher, null, "Hidden App", "0.1");

                var apps = SystemSoftwareUtilities.GetInstalledAppList();

                // Single also fails if the same name were reported twice, for example once from
                // each registry view.
                var native = apps.Single(a => a.Name == "Native App");
                Assert.Equal(guid, native.GUID);
                Assert.Equal("1.2.3", native.Version);
                Assert.Equal("TalviTo", native.Publisher);
                var wow = apps.Single(a => a.Name == "Wow App");
                Assert.Null(wow.GUID);
                Assert.Equal("4.5.6", wow.Version);
                // An entry with no Publisher value is left out of the list, even though it has a
                // name and version.
                Assert.DoesNotContain(apps, a => a.Name == "Hidden App");
            }
            finally
            {
                // The false argument stops DeleteSubKeyTree from throwing on a missing key, so
                // cleanup still runs when seeding failed partway.
                Registry.LocalMachine.DeleteSubKeyTree(Native + "\\" + guid, false);
                Registry.LocalMachine.DeleteSubKeyTree(Wow + "\\" + plain, false);
                Registry.LocalMachine.DeleteSubKeyTree(Native + "\\" + noPublisher, false);
            }
        }

        [Fact]
        public void HotFixesWithoutWmiGiveEmptyListAndError()
        {
            // Where WMI cannot be reached, GetHotFixes catches the exception, returns an empty
            // list and puts the message into the static Error, prefixed with its own name.
            var list = SystemSoftwareUtilities.GetHotFixes();
            Assert.Empty(list);
            Assert.StartsWith("GetHotFixes: Exception=", SystemSoftwareUtilities.Error);
        }
    }

    public class USBControlTests
    {
        // USBControl looks for Resources/USBControl.ps1 beside the entry program, so it runs in one.
        [Fact]
        public void WithoutScriptHubControlGivesMinusThreeAndNoDriveIsFound()
        {
            ProgramRunner.InProgram(GetType(), nameof(WithoutScript));
        }

        public static void WithoutScript()
        {
            // With no script, ControlUSBHub returns the string "-3" rather than throwing, and
            // FindUSBDrive reports false.
            Assert.Equal("-3", USBControl.Instance.ControlUSBHub(true, "Maker's"));
            Assert.Equal("Cannot find usb control", USBControl.Instance.Error);
            Assert.False(USBControl.Instance.FindUSBDrive());
        }

        [Fact]
        public void HubControlRunsTheScriptOfAProgramInstalledUnderASpace()
        {
            using (var folder = new TempFolder())
            {
                // The space in the folder name checks that the script path is quoted when the
                // script is started.
                string host = Path.Combine(folder.Path, "usb host");
                // The script prints the arguments it was given.
                string script = folder.Write(Path.Combine(host, "Resources", "USBControl.ps1"), "echo \"$1|$2\"\n");
                // Marks the script executable so it can be started directly; WaitForExit makes
                // sure the mode is set before the program runs.
                System.Diagnostics.Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
                // Copying the host program and its config here makes this folder the entry
                // program's folder, so Resources/USBControl.ps1 is found beside it.
                foreach (string file in new[] { "ProgramHost.exe", "ProgramHost.exe.config" })
                    File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(host, file));
                ProgramRunner.InProgram(GetType(), nameof(WithScript), host);
            }
        }

        public static void WithScript()
        {
            // Shows the argument order: the name comes first, then "1" when enabling and an empty
            // string when disabling; the apostrophe passes through unchanged.
            Assert.Equal("Maker's|1", USBControl.Instance.ControlUSBHub(true, "Maker's"));
            Assert.Equal("Maker's|", USBControl.Instance.ControlUSBHub(false, "Maker's"));
        }
    }
}
