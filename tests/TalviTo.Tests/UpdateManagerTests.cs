/*
 * Runs the Update Manager's main window through four scenarios, each started inside its own
 * program by ProgramRunner.InProgram from an xUnit fact. Start makes a temp folder, copies
 * StandInApplication.exe to both forms of the dual-use manager path, points the command log
 * variable and PATH at the stubs folder, and shows a MainForm. End undoes those file, registry and
 * database changes and disposes the folder. Scenarios drive the form through Screen and Press, and
 * each calls End in finally, so every End must follow a Start.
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
    /// The Update Manager as Program starts it, each scenario run as a program (MainForm reads its
    /// Resources folder beside the entry program), in a temp working folder that holds the code's
    /// Windows paths.
    /// </summary>
    public class UpdateManagerTests
    {
        // Mono starts a program named C:\a\b when /a/b exists, running the file named C:\a\b in the
        // working folder, so the stand-in lies at both.
        private const string DUMPath = @"C:\TalviTo\DualUse\Bin\dualusemanager.exe";
        /// <summary>
        /// Unlike DUMPath, a file already here is moved to .saved by Start and moved back by End.
        /// </summary>
        private const string DUMCheckedPath = "/TalviTo/DualUse/Bin/dualusemanager.exe";
        /// <summary>
        /// End deletes these keys without throwing if they are missing, so it works whether or not
        /// the scenario created them.
        /// </summary>
        private const string FoldersKey = @"SOFTWARE\WOW6432Node\TalviTo\nCounter\DigitalAnalyzer\Configuration2\Folders";
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{0c8d2a51-0000-4000-8000-000000000001}";
        /// <summary>
        /// Holds the folder from the latest Start for End to dispose; a second Start before End
        /// would lose the first folder.
        /// </summary>
        private static TempFolder folder;

        internal static MainForm Start(Action<string> prepare = null, string path = null)
        {
            // A non-null path also skips the registry cleanup below, so a caller reusing a path
            // keeps its earlier install state.
            folder = new TempFolder(path);
            string standIn = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StandInApplication.exe");
            // The .saved check keeps the first saved copy if an earlier run never restored it, so
            // that copy is not overwritten by a second save.
            if (File.Exists(DUMCheckedPath) && !File.Exists(DUMCheckedPath + ".saved"))
                File.Move(DUMCheckedPath, DUMCheckedPath + ".saved");
            // The Unix-style folder must exist before the copy into it can succeed.
            Directory.CreateDirectory(Path.GetDirectoryName(DUMCheckedPath));
            File.Copy(standIn, DUMCheckedPath, true);
            File.Copy(standIn, DUMPath, true);
            // The log lies in the temp folder; ExitScenario reads it as the relative
            // "commands.log", which relies on the working folder being that temp folder.
            Environment.SetEnvironmentVariable("STUB_COMMAND_LOG", Path.Combine(folder.Path, "commands.log"));
            // The stubs folder is prepended with the Unix ':' separator, so its programs are found
            // before the system ones of the same name.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));
            // No update is left in progress from an earlier run of this machine.
            if (path == null)
                Registry.LocalMachine.DeleteSubKeyTree(InstrumentSetup.InstallShellKey, false);
            // Runs after the environment is set and before MainForm exists, so it can seed files
            // and keys the form will read.
            prepare?.Invoke(folder.Path);
            var form = new MainForm();
            form.Show();
            // Lets the messages queued by Show be handled before the caller asserts.
            Application.DoEvents();
            return form;
        }

        internal static void End()
        {
            File.Delete(DUMCheckedPath);
            if (File.Exists(DUMCheckedPath + ".saved"))
                File.Move(DUMCheckedPath + ".saved", DUMCheckedPath);
            Registry.LocalMachine.DeleteSubKeyTree(UninstallKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(FoldersKey, false);
            SystemDatabaseTests.RemoveDatabaseSection();
            folder.Dispose();
        }

        internal static T Screen<T>(Form form) where T : Control
        {
            // Single throws unless exactly one direct child of the form has type T.
            return form.Controls.OfType<T>().Single();
        }

        internal static void Press(Control screen, string button)
        {
            UI.Click(UI.Find<Button>(screen, button));
            // Lets the screen changes caused by the click be handled before the caller checks
            // visibility.
            Application.DoEvents();
        }

        [Fact]
        public void StartShowsMainMenuWithItsDescription() { ProgramRunner.InProgram(GetType(), nameof(StartScenario)); }

        public static void StartScenario()
        {
            var form = Start();
            try
            {
                var menu = Screen<uctlMainMenu>(form);
                Assert.True(menu.Visible);
                Assert.Equal("Main Menu", UI.Find<Label>(form, "lblPageTitle").Text);
                Uri page = menu.DescTarget;
                Assert.EndsWith("/Resources/Description_MainMenu.html", page.AbsolutePath);
                Assert.True(File.Exists(page.LocalPath));
                // The menu must fit in the client area and start at most 2 pixels above the bottom
                // of pictureBox1; a picture bottom of 80 allows a top of 78.
                Assert.True(menu.Bottom <= form.ClientSize.Height && menu.Top >= UI.Find<PictureBox>(form, "pictureBox1").Bottom - 2);
            }
            finally { End(); }
        }

        [Fact]
        public void HelpShowsDescriptionAndVersionThenReturns() { ProgramRunner.InProgram(GetType(), nameof(HelpScenario)); }

        public static void HelpScenario()
        {
            var form = Start();
            try
            {
                Press(Screen<uctlMainMenu>(form), "btnHelp");
                var help = Screen<uctlHelpScreen>(form);
                Assert.True(help.Visible);
                Assert.False(Screen<uctlMainMenu>(form).Visible);
                Assert.Equal("Help", UI.Find<Label>(form, "lblPageTitle").Text);
                Assert.EndsWith("/Resources/Description_Help.html", help.DescTarget.AbsolutePath);
                Assert.Equal("Version " + form.ProductVersion, UI.Find<Label>(help, "lblVersion").Text);

                Press(help, "btnExit");
                Assert.True(Screen<uctlMainMenu>(form).Visible);
                Assert.Equal("Main Menu", UI.Find<Label>(form, "lblPageTitle").Text);
            }
            finally { End(); }
        }

        [Fact]
        public void InstalledSoftwareListsRegistryApplications() { ProgramRunner.InProgram(GetType(), nameof(InstalledScenario)); }

        public static void InstalledScenario()
        {
            // Seeds one uninstall entry before the form is created; End deletes the key.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(UninstallKey))
            {
                key.SetValue("Publisher", "TalviTo");
                key.SetValue("DisplayName", "LS Digital Analyzer Instrument Application");
                key.SetValue("DisplayVersion", "2.1.0.7");
            }
            var form = Start();
            try
            {
                Press(Screen<uctlMainMenu>(form), "btnInfo");
                var info = Screen<uctlInfoScreen>(form);
                Assert.True(info.Visible);
                Assert.Equal("Installed Software Information", UI.Find<Label>(form, "lblPageTitle").Text);
                var items = UI.Find<ListBox>(info, "lstVersions").Items.Cast<string>().ToList();
                // Each entry is expected as "[DisplayVersion] DisplayName".
                Assert.Contains("[2.1.0.7] LS Digital Analyzer Instrument Application", items);
                Assert.DoesNotContain(items, item => item.StartsWith("[") && item.Contains("KB"));
                Press(info, "btnExit");
                Assert.True(Screen<uctlMainMenu>(form).Visible);
            }
            finally { End(); }
        }

        [Fact]
        public void ExitStartsDualUseManagerOrRebootsWithAuditEvent() { ProgramRunner.InProgram(GetType(), nameof(ExitScenario)); }

        public static void ExitScenario()
        {
            var form = Start();
            try
            {
                Press(Screen<uctlMainMenu>(form), "btnExit");
                Assert.False(form.Visible);
                // A .started file beside DUMPath shows the copied program ran; WaitFor is used
                // because it may appear after the click returns.
                Assert.True(UI.WaitFor(() => File.Exists(Path.ChangeExtension(DUMPath, ".started"))));
                // With the reboot label hidden, exiting runs no logged command.
                Assert.False(File.Exists("commands.log"));

                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(FoldersKey))
                    key.SetValue("Logs", Path.Combine(folder.Path, "Logs"));
                SystemDatabaseTests.SeedDatabaseSection(DatabaseManagerTests.Database, "localhost", 5432, DatabaseManagerTests.User, DatabaseManagerTests.Password);
                // The time is taken one second early and then formatted to whole seconds, so an
                // event created in the same second still matches.
                DateTime before = DateTime.Now.AddSeconds(-1);
                // Removing the marker lets the second exit prove it did not start the manager.
                File.Delete(Path.ChangeExtension(DUMPath, ".started"));

                // This form is created without Start, so it reuses the first run's folder, stubs
                // and environment.
                form = new MainForm();
                form.Show();
                // Showing RebootLbl makes exit take the reboot path instead of launching the
                // manager.
                UI.Find<Label>(form, "RebootLbl").Visible = true;
                Press(Screen<uctlMainMenu>(form), "btnExit");
                Assert.True(UI.WaitFor(() => File.Exists("commands.log")));
                Assert.Equal("shutdown /r /t 0", File.ReadAllText("commands.log").Trim());
                Assert.False(File.Exists(Path.ChangeExtension(DUMPath, ".started")));
                // Exactly one type 14 event whose details start with "<details>" must have been
                // written since before.
                Assert.Equal(1L, DatabaseManagerTests.Query("SELECT count(*) FROM eventlog WHERE type = 14 AND createtime >= @p::timestamp AND details LIKE '<details>%'",
                    before.ToString("yyyy-MM-dd HH:mm:ss")));
            }
            finally { End(); }
        }
    }
}
