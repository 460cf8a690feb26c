/*
 * Drives the Dual Use main form. Each scenario writes the x5 System registry key, copies
 * StandInApplication.exe into Ivd and Ruo folders as the two configured applications, calls
 * Program.Initialize and shows MainForm. End then closes the client event log and removes the key
 * and the folder. Every [Fact] passes its static scenario method to ProgramRunner.InProgram.
 * Because folder is static and is set by Start and cleared by End, only one scenario may run
 * between those calls at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using TalviTo.DualUse;
using TalviTo.DualUse.BL;
using TalviTo.x5.GUI;
using TalviTo.x5.GUI.Controls;
using Xunit;

namespace TalviTo.Tests
{
    /// <summary>
    /// The Dual Use manager as Program joins it, each scenario run as a program (its log paths
    /// and service reboot read the entry program), on a stand-in configuration in a temp folder.
    /// </summary>
    public class DualUseTests
    {
        /// <summary>
        /// Set by Start and disposed by End. StartedFile and ManagerLog are only valid in between.
        /// </summary>
        private static TempFolder folder;

        /// <summary>
        /// The file whose appearance the launch scenarios wait for, beside the application in its
        /// folder.
        /// </summary>
        private static string StartedFile(string app)
        {
            return Path.Combine(folder.Path, app, app + "Application.started");
        }

        /// <summary>
        /// Writes the x5 System configuration with the stand-in applications, then starts as Main.
        /// </summary>
        internal static MainForm Start(bool enabled = true, string defaultApp = "Instrument", string serviceAccount = "svc",
            string debug = "False", string scannerPath = null)
        {
            folder = new TempFolder();
            string standIn = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StandInApplication.exe");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SystemConfiguration.RegKey))
            {
                key.SetValue("LogToFile", "True");
                key.SetValue("LogFolder", Path.Combine(folder.Path, "Logs"));
                key.SetValue("LogDataFolder", Path.Combine(folder.Path, "LogData"));
                key.SetValue("InstrumentID", "DUO-T1");
                key.SetValue("IsDebugMode", debug);
                key.SetValue("ServiceAccount", serviceAccount);
                key.SetValue("Hardware", "DxDuo");
                key.SetValue("DualUseEnabled", enabled.ToString());
                key.SetValue("DefaultAppType", defaultApp);
                // Each pair is the registry subkey name and the folder and exe prefix: Instrument
                // uses Ivd, Scanner uses Ruo.
                foreach (var app in new[] { new[] { "Instrument", "Ivd" }, new[] { "Scanner", "Ruo" } })
                {
                    string path = Path.Combine(folder.Path, app[1], app[1] + "Application.exe");
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.Copy(standIn, path);
                    using (RegistryKey appKey = key.CreateSubKey(app[0]))
                        appKey.SetValue("ApplicationPath", app[0] == "Scanner" && scannerPath != null ? scannerPath : path);
                }
            }
            // Called after the key is written. The missing-configuration scenario calls it again
            // after deleting the key.
            Program.Initialize();
            var form = new MainForm();
            form.Show();
            // Lets pending messages run, so load-time behaviour such as the disabled-mode launch
            // has begun before the asserts.
            Application.DoEvents();
            return form;
        }

        internal static void End()
        {
            // Closed before the folder that holds the logs is disposed.
            InfoDialog.CloseClientEventLog();
            Registry.LocalMachine.DeleteSubKeyTree(SystemConfiguration.RegKey, false);
            folder.Dispose();
        }

        private static string ManagerLog()
        {
            return File.ReadAllText(Path.Combine(folder.Path, "Logs") + "\\DualUseManager.log");
        }

        [Fact]
        public void StartShowsTitleInstructionsAndTags() { ProgramRunner.InProgram(GetType(), nameof(StartScenario)); }

        public static void StartScenario()
        {
            var form = Start();
            try
            {
                // Controls are found by their Name.
                Assert.Equal("Dual Use System", UI.Find<x5FormBackground>(form, "background").TitleText);
                Assert.Equal("Tap the application to start.", UI.Find<Label>(form, "labelInst").Text);
                Assert.Equal("TalviTo® Diagnostics", UI.Find<Label>(form, "labelDiagnostics").Text);
                Assert.Equal("TalviTo® Life Sciences", UI.Find<Label>(form, "labelLifeSciences").Text);
                Assert.Equal("System Info", UI.Find<Control>(form, "nanoOptionButtonVersion").Text);
            }
            finally { End(); }
        }

        [Fact]
        public void TileStartsItsApplicationAndManagerExits() { ProgramRunner.InProgram(GetType(), nameof(LaunchScenario)); }

        public static void LaunchScenario()
        {
            var form = Start();
            try
            {
                // Clicking the IVD tile starts only the Ivd application, hides the form and logs
                // "Started " with the full path.
                UI.Click(UI.Find<Control>(form, "nanoMenuButtonIVD"));
                Assert.True(UI.WaitFor(() => File.Exists(StartedFile("Ivd"))));
                Assert.True(UI.WaitFor(() => !form.Visible));
                Assert.False(File.Exists(StartedFile("Ruo")));
                Assert.Contains("Started " + Path.Combine(folder.Path, "Ivd", "IvdApplication.exe"), ManagerLog());
            }
            finally { End(); }
        }

        [Fact]
        public void FailedLaunchShowsErrorAndLogsItsConditionCode() { ProgramRunner.InProgram(GetType(), nameof(LaunchFailedScenario)); }

        public static void LaunchFailedScenario()
        {
            var form = Start(scannerPath: "/nonexistent/RuoApplication.exe");
            try
            {
                string title = null, code = null;
                // The handler is registered before the click that opens the dialog. It captures
                // the texts and presses Close itself.
                UI.OnDialog<InfoDialog>(dialog =>
                {
                    title = dialog.TitleText;
                    code = dialog.ErrorCodeText;
                    UI.Click(UI.Find<Control>(dialog, "nanoOptionButtonClose"));
                });
                UI.Click(UI.Find<Control>(form, "nanoMenuButtonRUO"));
                Assert.Equal("Life Sciences Launch Failed", title);
                Assert.Equal("ApplicationLaunchFailed", code);
                // After a failed launch the manager stays visible.
                Assert.True(form.Visible);
                InfoDialog.CloseClientEventLog();

                // Condition codes go to a per-month folder under Logs\ProgramHost\ConditionCodes,
                // in a file named by the day.
                string csv = string.Format(@"{0}\ProgramHost\ConditionCodes\{1:yyyy-MM}\{1:yyyy-MM-dd}_ConditionCodes.csv",
                    Path.Combine(folder.Path, "Logs"), DateTime.Now);
                // The last line is the newest entry, the one this launch wrote.
                string line = File.ReadAllLines(csv).Last();
                Assert.Contains(", ApplicationLaunchFailed, Life Sciences Launch Failed, Failed to start /nonexistent/RuoApplication.exe", line);
            }
            finally { End(); }
        }

        [Fact]
        public void WithDualUseDisabledDefaultApplicationStartsOnLoad() { ProgramRunner.InProgram(GetType(), nameof(DisabledScenario)); }

        public static void DisabledScenario()
        {
            // With Dual Use off, the default Scanner application starts on load without any click,
            // and the form hides.
            var form = Start(enabled: false, defaultApp: "Scanner");
            try
            {
                Assert.True(UI.WaitFor(() => File.Exists(StartedFile("Ruo"))));
                Assert.True(UI.WaitFor(() => !form.Visible));
                Assert.False(File.Exists(StartedFile("Ivd")));
            }
            finally { End(); }
        }

        [Fact]
        public void SystemInfoShowsIdAndVersions() { ProgramRunner.InProgram(GetType(), nameof(SystemInfoScenario)); }

        public static void SystemInfoScenario()
        {
            var form = Start();
            try
            {
                string[] texts = null;
                UI.OnDialog<DUOVersionForm>(dialog => texts = new[] { "labelInstrument", "labelCaptionIVD", "labelVersionIVD", "labelCaptionRUO", "labelVersionRUO" }
                    .Select(name => UI.Find<Label>(dialog, name).Text).ToArray());
                UI.Click(UI.Find<Control>(form, "nanoOptionButtonVersion"));
                Assert.Equal(new[] { "Instrument ID: DUO-T1", "Diagnostics (IVD) Version:", "1.0.0.0", "Life Sciences (RUO) Version:", "1.0.0.0" }, texts);
            }
            finally { End(); }
        }

        [Fact]
        public void SystemInfoNamesAMissingApplicationOrConfiguration() { ProgramRunner.InProgram(GetType(), nameof(SystemInfoMissingScenario)); }

        public static void SystemInfoMissingScenario()
        {
            // An empty Scanner path is reported as not configured when System Info is opened.
            var form = Start(scannerPath: "");
            try
            {
                string[] shown = null;
                UI.OnDialog<InfoDialog>(dialog => shown = new[] { dialog.ErrorCodeText, dialog.TitleText, dialog.BodyText });
                UI.Click(UI.Find<Control>(form, "nanoOptionButtonVersion"));
                Assert.Equal(new[] { "ApplicationNotConfigured", "Life Sciences Launch Failed", "The Scanner application is not configured." }, shown);
                Assert.Contains("Failed to get RUO application information.", ManagerLog());

                // With the whole key gone and Program reinitialized, the dialog reports
                // ConfigurationMissing and names the key path.
                Registry.LocalMachine.DeleteSubKeyTree(SystemConfiguration.RegKey);
                Program.Initialize();
                form = new MainForm();
                form.Show();
                UI.OnDialog<InfoDialog>(dialog => shown = new[] { dialog.ErrorCodeText, dialog.BodyText });
                UI.Click(UI.Find<Control>(form, "nanoOptionButtonVersion"));
                Assert.Equal(new[] { "ConfigurationMissing", @"The x5 System registry key Software\WOW6432Node\TalviTo\x5\System is missing." }, shown);
            }
            finally { End(); }
        }

        [Fact]
        public void MainScreenStartsWithoutTheStringTable() { ProgramRunner.InProgram(GetType(), nameof(NoStringTableScenario)); }

        public static void NoStringTableScenario()
        {
            // The string table is moved aside and always moved back in finally. Without it the
            // labels keep only their fixed text, such as "TalviTo® ".
            string strings = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringTable.FileName);
            File.Move(strings, strings + ".aside");
            try
            {
                var form = Start();
                Assert.True(form.Visible);
                Assert.Equal("TalviTo® ", UI.Find<Label>(form, "labelDiagnostics").Text);
                End();
            }
            finally { File.Move(strings + ".aside", strings); }
        }

        [Fact]
        public void AcceptKeyCmdFollowsTheModifierRules()
        {
            // The codes are the Win32 WM_KEYDOWN, WM_SYSKEYDOWN and WM_KEYUP messages.
            Message down = Message.Create(IntPtr.Zero, 0x0100, IntPtr.Zero, IntPtr.Zero);
            Message sysDown = Message.Create(IntPtr.Zero, 0x0104, IntPtr.Zero, IntPtr.Zero);
            Message up = Message.Create(IntPtr.Zero, 0x0101, IntPtr.Zero, IntPtr.Zero);

            // Under States110, Control and Shift are required and an extra Alt is tolerated.
            // Control alone, no modifiers, a key-up message or a different key are all rejected.
            Assert.True(MainForm.AcceptKeyCmd(ref down, Keys.F12 | Keys.Control | Keys.Shift, Keys.F12, KeyState.States110));
            Assert.True(MainForm.AcceptKeyCmd(ref down, Keys.F12 | Keys.Control | Keys.Shift | Keys.Alt, Keys.F12, KeyState.States110));
            Assert.False(MainForm.AcceptKeyCmd(ref down, Keys.F12 | Keys.Control, Keys.F12, KeyState.States110));
            // Under States1, Alt+F4 is accepted on a system key-down. Under States111, Alt is also
            // required alongside Control and Shift.
            Assert.True(MainForm.AcceptKeyCmd(ref sysDown, Keys.F4 | Keys.Alt, Keys.F4, KeyState.States1));
            Assert.False(MainForm.AcceptKeyCmd(ref down, Keys.F4 | Keys.Control | Keys.Shift, Keys.F4, KeyState.States111));
            Assert.True(MainForm.AcceptKeyCmd(ref down, Keys.F4 | Keys.Control | Keys.Shift | Keys.Alt, Keys.F4, KeyState.States111));
            Assert.False(MainForm.AcceptKeyCmd(ref down, Keys.F12, Keys.F12, KeyState.States110));
            Assert.False(MainForm.AcceptKeyCmd(ref up, Keys.F12 | Keys.Control | Keys.Shift, Keys.F12, KeyState.States110));
            Assert.False(MainForm.AcceptKeyCmd(ref down, Keys.F11 | Keys.Control | Keys.Shift, Keys.F12, KeyState.States110));
        }

        [Fact]
        public void RenameSubKeyMovesSubkeysWithUnexpandedValues()
        {
            const string parent = @"SOFTWARE\TalviToTests";
            try
            {
                using (RegistryKey root = Registry.LocalMachine.CreateSubKey(parent))
                {
                    // An ExpandString value with an environment reference checks that the copy
                    // does not expand it.
                    using (RegistryKey source = root.CreateSubKey(@"from\sub"))
                        source.SetValue("Path", @"%HOME%\logs", RegistryValueKind.ExpandString);
                    // RenameSubKey copies the subtree under the new name and removes the old key.
                    Assert.True(new RegistryUtilities().RenameSubKey(root, "from", "to"));
                    Assert.Null(root.OpenSubKey("from"));
                    using (RegistryKey copy = root.OpenSubKey(@"to\sub"))
                    {
                        Assert.Equal(RegistryValueKind.ExpandString, copy.GetValueKind("Path"));
                        // DoNotExpandEnvironmentNames reads the raw stored text, proving the value
                        // was copied unexpanded.
                        Assert.Equal(@"%HOME%\logs", copy.GetValue("Path", null, RegistryValueOptions.DoNotExpandEnvironmentNames));
                    }
                }
            }
            finally { Registry.LocalMachine.DeleteSubKeyTree(parent, false); }
        }
    }
}
