/*
 * Runs the nCProUpdateManager update flow end to end through its screens. Each scenario starts
 * MainForm in its own program through UpdateManagerTests.Start, lays out the Digital Analyzer with
 * InstrumentSetup, can edit the payload on the usb folder, and sets systeminfo to version 1.0.0.0.
 * CheckForUpdate, Contents and Apply must be called in that order, since each presses Continue on
 * the screen the previous one left showing. Results are read from the status box, the unpacked
 * installer folder, the registry, the database, the report files on usb and commands.log. End
 * removes the keys the setup and package create before UpdateManagerTests.End.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using nCProUpdateManager;
using Xunit;

namespace TalviTo.Tests
{
    /// <summary>
    /// The update flow through UpdateManagerWorker as MainForm drives it, on the stand-in Digital
    /// Analyzer that the start command lays out (InstrumentSetup), with the USB folder usb.
    /// </summary>
    public class UpdateFlowTests
    {
        private const string Manifest = @"C:\TalviTo\InstallShell\Installer\SWManifest_DA.json";
        /// <summary>
        /// Mixed separators, matching the paths that appear in the recorded msiexec and wusa
        /// commands.
        /// </summary>
        private const string PayloadFolder = @"C:\TalviTo\InstallShell/Installer";
        /// <summary>
        /// The update package's uninstall entry: Cancel removes it, and seeding it with the
        /// package's own version makes the check refuse.
        /// </summary>
        private const string PackageKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{5b0c5e1a-2f4d-4c8e-9a57-6d3e1f2a7c90}";
        private static readonly string Payload = Path.Combine("usb", "Installer", "payload");

        /// <summary>
        /// The payload callback gets usb/Installer/payload under the laid-out folder; path is
        /// passed through, and the staged scenario sets it to StagedFolder.
        /// </summary>
        private static MainForm Start(Action<string> payload = null, string path = null)
        {
            return UpdateManagerTests.Start(folder =>
            {
                InstrumentSetup.SetupDigitalAnalyzer(folder);
                payload?.Invoke(Path.Combine(folder, Payload));
                Sql("INSERT INTO systeminfo (name, softwareversion) VALUES (@p, '1.0.0.0') ON CONFLICT (name) DO UPDATE SET softwareversion = '1.0.0.0'", Environment.MachineName);
            }, path);
        }

        private static void End()
        {
            Registry.LocalMachine.DeleteSubKeyTree(InstrumentSetup.InstallShellKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(InstrumentSetup.DigitalAnalyzerKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(PackageKey, false);
            UpdateManagerTests.End();
        }

        private static object Sql(string sql, string parameter)
        {
            return DatabaseManagerTests.Query(sql, parameter);
        }

        private static string Status(Control screen)
        {
            return UI.Find<TextBox>(screen, "txtStatus").Text;
        }

        private static string LSVersion()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(InstrumentSetup.DigitalAnalyzerKey))
                return (string)key.GetValue("LSVersion");
        }

        /// <summary>
        /// Gives an empty string when nothing ran, so the Contains checks fail with a message
        /// rather than an exception.
        /// </summary>
        private static string Commands()
        {
            return File.Exists("commands.log") ? File.ReadAllText("commands.log") : "";
        }

        /// <summary>
        /// Main menu, Check for Update; true when the package is ready.
        /// </summary>
        private static bool CheckForUpdate(MainForm form)
        {
            // The check is finished when btnExit becomes enabled, and it may take up to 30 s; it
            // succeeds only when the status says the package is ready.
            UpdateManagerTests.Press(UpdateManagerTests.Screen<uctlMainMenu>(form), "btnStart");
            var start = UpdateManagerTests.Screen<uctlStartUpdateScreen>(form);
            Assert.True(UI.WaitFor(() => UI.Find<Button>(start, "btnExit").Enabled, 30000));
            return Status(start).Contains("Update Package Ready");
        }

        private static uctlPackageContentsScreen Contents(MainForm form)
        {
            UpdateManagerTests.Press(UpdateManagerTests.Screen<uctlStartUpdateScreen>(form), "btnContinue");
            var contents = UpdateManagerTests.Screen<uctlPackageContentsScreen>(form);
            Assert.True(contents.Visible);
            return contents;
        }

        private static uctlUpdateProgressScreen Apply(MainForm form)
        {
            UpdateManagerTests.Press(UpdateManagerTests.Screen<uctlPackageContentsScreen>(form), "btnContinue");
            var progress = UpdateManagerTests.Screen<uctlUpdateProgressScreen>(form);
            // Applying may take up to 60 s to reach the final prompt; the status text is passed as
            // the failure message.
            Assert.True(UI.WaitFor(() => Status(progress).Contains("Press 'Main Menu' to return to the menu."), 60000), Status(progress));
            Assert.True(Status(progress).Length > 0, Status(progress) + Commands());
            return progress;
        }

        [Fact]
        public void CheckForUpdateUnpacksNewPackageOnly() { ProgramRunner.InProgram(GetType(), nameof(CheckScenario)); }

        public static void CheckScenario()
        {
            var form = Start();
            try
            {
                Assert.True(CheckForUpdate(form), Status(UpdateManagerTests.Screen<uctlStartUpdateScreen>(form)));
                // A successful check unpacks the manifest and the msi into PayloadFolder and
                // enables Continue.
                Assert.True(File.Exists(Manifest));
                Assert.True(File.Exists(Path.Combine(PayloadFolder, "CorePatch.msi")));
                Assert.True(UI.Find<Button>(UpdateManagerTests.Screen<uctlStartUpdateScreen>(form), "btnContinue").Enabled);

                // Cancel removes the unpacked payload and the package's registration.
                UpdateManagerTests.Press(UpdateManagerTests.Screen<uctlStartUpdateScreen>(form), "btnExit");
                Assert.False(Directory.Exists(PayloadFolder));
                Assert.Null(Registry.LocalMachine.OpenSubKey(PackageKey));

                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(PackageKey))
                {
                    key.SetValue("DisplayName", "nCounterProUpdatePackage");
                    key.SetValue("Publisher", "TalviTo");
                    key.SetValue("DisplayVersion", "2.0.0.0");
                }
                Assert.False(CheckForUpdate(form));
                string status = Status(UpdateManagerTests.Screen<uctlStartUpdateScreen>(form));
                Assert.Contains("Newer or same package is already installed", status);
                UpdateManagerTests.Press(UpdateManagerTests.Screen<uctlStartUpdateScreen>(form), "btnExit");

                // The USB folder without the package, in each spelling the setup gave it.
                Directory.Delete(@"usb\Installer", true);
                File.Delete(@"usb\Installer\" + InstrumentSetup.PackageName);
                File.Delete(Path.Combine("usb", "Installer", InstrumentSetup.PackageName));
                // With no package on usb, the check fails and Continue stays disabled.
                Assert.False(CheckForUpdate(form));
                Assert.Contains("Package file not found", Status(UpdateManagerTests.Screen<uctlStartUpdateScreen>(form)));
                Assert.False(UI.Find<Button>(UpdateManagerTests.Screen<uctlStartUpdateScreen>(form), "btnContinue").Enabled);
            }
            finally { End(); }
        }

        [Fact]
        public void PackageContentsListsStageNotesAndUpToDate() { ProgramRunner.InProgram(GetType(), nameof(ContentsScenario)); }

        public static void ContentsScenario()
        {
            // An extra audit file is put into the payload's Policy folder before the package is
            // checked.
            var form = Start(payload => File.WriteAllText(Path.Combine(payload, "Policy", "NSDAWDACSupplemental.audit"), "audit"));
            try
            {
                Assert.True(CheckForUpdate(form));
                var contents = Contents(form);
                // StringSplitOptions.None keeps blank lines, so the header is at index 0 and the
                // three items at indexes 2 to 4.
                string[] lines = Status(contents).Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                Assert.Equal("Update package 2.0.0.0", lines[0]);
                Assert.Equal(new[] { "  • Core Patch 2.0", "  • Windows Update KB5005565", "  • WDAC Policy" }, lines.Skip(2).Take(3));
                Assert.Contains("  • Press 'Release Notes' for information on this update package", lines);

                UpdateManagerTests.Press(contents, "btnNotes");
                var notes = UpdateManagerTests.Screen<uctlReleaseNotesScreen>(form);
                Assert.StartsWith("nCounter Pro update 2.0.0.0", UI.Find<TextBox>(notes, "txtNotes").Text);
                UpdateManagerTests.Press(notes, "btnExit");
                Assert.True(contents.Visible);

                // Cancel here removes the payload too.
                UpdateManagerTests.Press(contents, "btnExit");
                Assert.False(Directory.Exists(PayloadFolder));

                File.Delete(Path.Combine(Payload, "ReleaseNotes.txt"));
                File.Delete(@"C:\TalviTo\InstallShell\Installer\ReleaseNotes.txt");
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(InstrumentSetup.DigitalAnalyzerKey, true))
                    key.SetValue("LSVersion", "10.0.0.0");
                Assert.True(CheckForUpdate(form));
                contents = Contents(form);
                Assert.Contains("Current software version is at or above supplied update", Status(contents));
                Assert.False(UI.Find<Button>(contents, "btnContinue").Enabled);
                Assert.False(UI.Find<Button>(contents, "btnNotes").Enabled);
                Assert.Contains(new System.Diagnostics.EventLog("Application").Entries.Cast<System.Diagnostics.EventLogEntry>(),
                    entry => entry.Source == "nCProUpdateManager" && entry.Message == "Your system is already up to date");
            }
            finally { End(); }
        }

        [Fact]
        public void ApplyArchivesInstallsRecordsAndAsksForReboot() { ProgramRunner.InProgram(GetType(), nameof(ApplyScenario)); }

        public static void ApplyScenario()
        {
            // One second earlier, so the audit row's createtime, compared at second precision, is
            // not missed.
            DateTime before = DateTime.Now.AddSeconds(-1);
            // A backup left by an earlier policy update.
            var form = Start(payload =>
            {
                // An older backup is already present. After the update, the backup holds the
                // policy that was in place before this update, and the new policy is written to
                // NSDAWDACPolicy.bin.
                Directory.CreateDirectory(Path.Combine(@"C:\nswdac", "PolicyBackup"));
                File.WriteAllText(Path.Combine(@"C:\nswdac", "PolicyBackup", "NSDAWDACPolicy.enforce"), "older policy");
            });
            try
            {
                Assert.True(CheckForUpdate(form));
                Contents(form);
                var progress = Apply(form);

                Assert.Contains("System archive complete.", Status(progress));
                Assert.Contains("Update complete", Status(progress));
                // Exactly one archive zip is made before the installs.
                Assert.Single(Directory.GetFiles(@"C:\TalviTo\Archive", "*.zip"));
                string commands = Commands();
                Assert.Contains(@"msiexec /qn /i C:\TalviTo\InstallShell/Installer/CorePatch.msi ALLUSERS=1", commands);
                Assert.Contains(@"wusa C:\TalviTo\InstallShell/Installer/OSKB/windows10.0-kb5005565-x64.msu /quiet /norestart", commands);
                Assert.Equal("new policy\n", File.ReadAllText(Path.Combine(@"C:\nswdac", "NSDAWDACPolicy.bin")));
                Assert.Equal("current policy", File.ReadAllText(Path.Combine(@"C:\nswdac", "PolicyBackup", "NSDAWDACPolicy.enforce")));

                Assert.Equal("2.0.0.0", LSVersion());
                Assert.Equal("2.0.0.0", Sql("SELECT softwareversion FROM systeminfo WHERE name = @p", Environment.MachineName));
                // The newest eventlog row of this type since the start holds the audit XML,
                // including the status and each installed file with its version.
                string audit = (string)Sql("SELECT details FROM eventlog WHERE type = 16 AND createtime >= @p::timestamp ORDER BY id DESC LIMIT 1", before.ToString("yyyy-MM-dd HH:mm:ss"));
                Assert.Contains("<SWUpdateStatus>Success</SWUpdateStatus>", audit);
                Assert.Contains("CorePatch.msi:2.0.0.0", audit);

                string report = File.ReadAllText(Path.Combine("usb", "Update_Manager_Output", "UpdateReport.txt"));
                Assert.Contains("Version, 2.0.0.0", report);
                Assert.Contains("MSI, CorePatch.msi, 2.0.0.0", report);
                Assert.Contains("WDAC, NSDAWDACPolicy.enforce, 2.0.0.0", report);
                Assert.Contains("nCProUpdateManager,Update in progress...", File.ReadAllText(Path.Combine("usb", "Update_Manager_Output") + "\\UpdateManager.evt"));

                // A successful update that needs a restart shows both the reboot label and the
                // banner in the status.
                Assert.True(UI.Find<Label>(form, "RebootLbl").Visible);
                Assert.Contains("--REBOOT REQUIRED--", Status(progress));
            }
            finally { End(); }
        }

        [Fact]
        public void FailingFileRollsBackRemovableItemsAndVersion() { ProgramRunner.InProgram(GetType(), nameof(RollBackScenario)); }

        public static void RollBackScenario()
        {
            var form = Start(payload =>
            {
                string manifest = Path.Combine(payload, "SWManifest_DA.json");
                // Appends a Failing.msi entry after the last removable item by replacing the
                // manifest's exact closing text. If the whitespace differs, Replace changes
                // nothing and the scenario runs without the failing file.
                File.WriteAllText(manifest, File.ReadAllText(manifest).Replace(@"""Removable"": ""yes"" }
    ] }", @"""Removable"": ""yes"" },
      { ""FileName"": ""Failing.msi"", ""Version"": ""2.0.0.0"", ""DisplayName"": ""Failing"", ""Removable"": ""yes"" }
    ] }"));
                // This file's content makes its install fail, so items installed before it are
                // rolled back.
                File.WriteAllText(Path.Combine(payload, "Failing.msi"), "exit=1603\n");
            });
            try
            {
                Assert.True(CheckForUpdate(form));
                Contents(form);
                var progress = Apply(form);

                Assert.Contains("Update was unsuccessful.", Status(progress));
                Assert.Contains("There was an error with this update.", Status(progress));
                string commands = Commands();
                Assert.Contains(@"msiexec /qn /x C:\TalviTo\InstallShell/Installer/CorePatch.msi", commands);
                Assert.Contains("wusa /uninstall /kb:5005565 /norestart", commands);
                Assert.False(Directory.Exists(Path.Combine(@"C:\nswdac", "PolicyBackup")));
                Assert.Equal("current policy", File.ReadAllText(Path.Combine(@"C:\nswdac", "NSDAWDACPolicy.bin")));
                Assert.Equal("1.0.0.0", LSVersion());
                Assert.False(Directory.Exists(PayloadFolder));
            }
            finally { End(); }
        }

        [Fact]
        public void PolicyUpdateWithoutPolicyFolderReportsNoPolicyFiles()
        {
            // With no Policy folder, UpdateWDAC still returns true and only records the message in
            // Error.
            using (var folder = new TempFolder())
            using (var helper = new UpdateInstallHelper(new InstallerSettings { InstallerPath = folder.Path }))
            {
                Assert.True(helper.UpdateWDAC(true));
                Assert.Equal("No WDAC Policy files found", helper.Error);
            }
        }

        /// <summary>
        /// A fixed folder under temp, so the second program finds the state the first one left; the
        /// first stage deletes it before starting.
        /// </summary>
        private static readonly string StagedFolder = Path.Combine(Path.GetTempPath(), "talvito-staged-update");

        [Fact]
        public void StagedUpdateStoresNextStageRebootsAndResumes()
        {
            // The first program applies the first stage and asks for a reboot; the second starts
            // afresh on the same folder, as after that reboot.
            ProgramRunner.InProgram(GetType(), nameof(FirstStageScenario));
            ProgramRunner.InProgram(GetType(), nameof(ResumeScenario));
        }

        public static void FirstStageScenario()
        {
            if (Directory.Exists(StagedFolder))
                Directory.Delete(StagedFolder, true);
            var form = Start(payload =>
            {
                string manifest = Path.Combine(payload, "SWManifest_DA.json");
                // Closes the first FileList and adds a second FileList holding Stage2.msi, turning
                // the package into two stages.
                File.WriteAllText(manifest, File.ReadAllText(manifest).Replace(@"""Removable"": ""yes"" }
    ] }", @"""Removable"": ""yes"" }
    ] },
    { ""FileList"": [
      { ""FileName"": ""Stage2.msi"", ""Version"": ""2.0.0.0"", ""DisplayName"": ""Second Stage"", ""Removable"": ""no"" }
    ] }"));
                File.WriteAllText(Path.Combine(payload, "Stage2.msi"), "stage two\n");
            }, StagedFolder);
            Assert.True(CheckForUpdate(form));
            Contents(form);
            var progress = Apply(form);
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(InstrumentSetup.InstallShellKey))
                Assert.True(1.Equals(key.GetValue("UpdateInProgress")), Status(progress));
            Assert.Equal("1.0.0.0", LSVersion());
            Assert.True(UI.Find<Label>(form, "RebootLbl").Visible);
            // Leaving the progress screen and then the main menu issues the reboot, which WaitFor
            // then sees recorded.
            UpdateManagerTests.Press(UpdateManagerTests.Screen<uctlUpdateProgressScreen>(form), "btnExit");
            UpdateManagerTests.Press(UpdateManagerTests.Screen<uctlMainMenu>(form), "btnExit");
            Assert.True(UI.WaitFor(() => Commands().Contains("shutdown /r /t 0")));
        }

        public static void ResumeScenario()
        {
            // No setup callback here: the program starts on the same path and reuses the first
            // stage's state, opening directly on the package contents screen.
            var form = UpdateManagerTests.Start(path: StagedFolder);
            try
            {
                var contents = UpdateManagerTests.Screen<uctlPackageContentsScreen>(form);
                Assert.True(contents.Visible);
                Assert.Contains("  • Second Stage", Status(contents));
                // Back to the menu and Check for Update: the unloaded payload is ready.
                UpdateManagerTests.Press(contents, "btnExit");
                Assert.True(CheckForUpdate(form));
                Assert.Contains("  • Second Stage", Status(Contents(form)));
                var progress = Apply(form);
                Assert.True(Status(progress).Contains("Update complete"), Status(progress) + Commands());
                Assert.Equal("2.0.0.0", LSVersion());
                // After the final stage, UpdateInProgress is back to 0.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(InstrumentSetup.InstallShellKey))
                    Assert.Equal(0, key.GetValue("UpdateInProgress"));
            }
            finally { End(); }
        }
    }
}
