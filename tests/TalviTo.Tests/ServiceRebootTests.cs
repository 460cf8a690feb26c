/*
 * Drives the service-reboot path of the Dual Use manager's MainForm and its Login dialog inside
 * separate programs. DualUseTests.Start and End bring the manager up with a chosen service account
 * and tear it down. The button scenario checks when the button opens the dialog and when it only
 * hides the form. The dialog scenario covers the Info toggle and how the Reboot button is enabled.
 * It also covers the user-name and password checks, which log numbered warning attempts, and a
 * successful reboot that writes Winlogon auto-logon values and issues a shutdown command. A stubs
 * folder placed first on PATH, together with STUB_COMMAND_LOG, lets that command be recorded in a
 * file.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using TalviTo.DualUse;
using TalviTo.Touch.Controls;
using Xunit;

namespace TalviTo.Tests
{
    /// <summary>
    /// The service reboot of the Dual Use manager, run as a program like DualUseTests.
    /// </summary>
    public class ServiceRebootTests
    {
        /// <summary>
        /// Auto-logon values are read back from this key after a successful reboot, and the key is
        /// removed in finally.
        /// </summary>
        private const string Winlogon = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon";

        [Fact]
        public void ButtonOpensDialogUnlessInMaintenanceWithoutDebug() { ProgramRunner.InProgram(GetType(), nameof(ButtonScenario)); }

        public static void ButtonScenario()
        {
            try
            {
                // Set by the handler that UI.OnDialog registers for the next Login dialog shown.
                bool opened = false;
                // With a service account that differs from the current user, the button opens
                // Login; cancelling it leaves the form visible.
                MainForm form = StartAs("svc");
                UI.OnDialog<Login>(dialog => { opened = true; UI.Click(UI.Find<Control>(dialog, "nanoOptionButtonCancel")); });
                UI.Click(UI.Find<Control>(form, "nanoOptionButtonServiceReboot"));
                Assert.True(opened);
                Assert.True(form.Visible);
                form.Close();

                opened = false;
                // With the current user as the service account, the button hides the form without
                // any dialog; UI.Pump(200) gives a dialog time to appear before asserting that
                // none did.
                form = StartAs(Environment.UserName);
                UI.OnDialog<Login>(dialog => opened = true);
                UI.Click(UI.Find<Control>(form, "nanoOptionButtonServiceReboot"));
                UI.Pump(200);
                Assert.False(opened);
                Assert.False(form.Visible);
            }
            finally { End(); }
        }

        /// <summary>
        /// Both scenarios share DualUseTests' setup, changing only the service account.
        /// </summary>
        private static MainForm StartAs(string serviceAccount)
        {
            return DualUseTests.Start(serviceAccount: serviceAccount);
        }

        private static void End()
        {
            DualUseTests.End();
        }

        [Fact]
        public void DialogChecksThePairAndRebootsIntoTheAccount() { ProgramRunner.InProgram(GetType(), nameof(DialogScenario)); }

        public static void DialogScenario()
        {
            // The manager is started once and closed so its setup has run before the Login dialog
            // is built on its own; End still runs in finally.
            StartAs("svc").Close();
            string commands = Path.Combine(Directory.GetCurrentDirectory(), "commands.log");
            Environment.SetEnvironmentVariable("STUB_COMMAND_LOG", commands);
            // Uses a colon separator; placing stubs first means the reboot command resolves to the
            // stub, which writes to the log file named above.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));
            try
            {
                // The dialog is given the expected account and password; every check below
                // compares against these two strings.
                using (var dialog = new Login("svc", "Secret1"))
                {
                    dialog.Show();
                    var user = UI.Find<TextBox>(dialog, "textBoxUserName");
                    var password = UI.Find<TextBox>(dialog, "textBoxPassword");
                    var reboot = UI.Find<Control>(dialog, "nanoOptionButtonReboot");
                    var info = UI.Find<Control>(dialog, "nanoOptionButtonInfo");
                    var panel = UI.Find<Panel>(dialog, "panelMessage");
                    var message = UI.Find<Label>(dialog, "labelMessage");
                    var keyboard = UI.Find<NanoKeyboardControl>(dialog, "nanoKeyboard");

                    // The message panel starts visible, and Info toggles both the panel and its
                    // caption. The third click leaves the panel hidden, so the failed check below
                    // can be seen opening it again.
                    Assert.True(panel.Visible);
                    UI.Click(info);
                    Assert.False(panel.Visible);
                    Assert.Equal("Show Info", info.Text);
                    UI.Click(info);
                    Assert.True(panel.Visible);
                    UI.Click(info);

                    // Reboot is enabled only once both boxes hold text.
                    Assert.False(reboot.Enabled);
                    user.Text = "admin";
                    Assert.False(reboot.Enabled);
                    password.Text = "Secret1";
                    Assert.True(reboot.Enabled);
                    UI.Click(reboot);
                    Assert.True(panel.Visible);
                    Assert.EndsWith("Invalid service user name.", message.Text);

                    // "SVC" passes the user-name check, so the name is compared without case,
                    // while "secret1" fails against "Secret1", so the password comparison is
                    // case-sensitive.
                    user.Text = "SVC";
                    password.Text = "secret1";
                    UI.Click(reboot);
                    Assert.EndsWith("Invalid service password.", message.Text);
                    // Each failed attempt is logged as a warning with a running count from 1, and
                    // no command has been run yet.
                    string log = ManagerLog();
                    Assert.Contains("warningLog, Service Reboot, Invalid service user name. Attempt 1", log);
                    Assert.Contains("warningLog, Service Reboot, Invalid service password. Attempt 2", log);
                    Assert.False(File.Exists(commands));

                    // The keyboard types into the box last tapped; its Enter reboots.
                    UI.Click(info);
                    // The boxes are emptied so that the text below comes only from the on-screen
                    // keyboard.
                    user.Clear();
                    password.Clear();
                    UI.Click(user);
                    TypeKeys(keyboard, "svc");
                    UI.Click(password);
                    TypeKeys(keyboard, "Secret1");
                    Assert.Equal("svc", user.Text);
                    Assert.Equal("Secret1", password.Text);
                    UI.Tap(UI.Find<Control>(keyboard, "enterBtn"));

                    // The reboot may finish after the tap returns, so WaitFor polls until the stub
                    // log exists.
                    Assert.True(UI.WaitFor(() => File.Exists(commands)));
                    Assert.Equal("shutdown /r /t 0", File.ReadAllText(commands).Trim());
                    // The Registry64 view reads the 64-bit Winlogon key whatever the bitness of
                    // the process.
                    using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(Winlogon))
                    {
                        Assert.Equal("1", key.GetValue("AutoAdminLogon"));
                        Assert.Equal("svc", key.GetValue("DefaultUserName"));
                        Assert.Equal("Secret1", key.GetValue("DefaultPassword"));
                    }
                    // The successful attempt is counted as the third, after the two failures.
                    Assert.Contains("infoLog, Service Reboot, Reboot Attempt=3", ManagerLog());

                    UI.Click(UI.Find<Control>(dialog, "nanoOptionButtonCancel"));
                    Assert.Equal(DialogResult.Cancel, dialog.DialogResult);
                }
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(Winlogon, false);
                End();
            }
        }

        private static string ManagerLog()
        {
            // The log is read from a Logs folder under the current directory, with the file name
            // joined by a backslash.
            return File.ReadAllText(Path.Combine(Directory.GetCurrentDirectory(), "Logs") + "\\DualUseManager.log");
        }

        /// <summary>
        /// Keys are found by face text, ignoring case; an upper-case letter is wrapped in caps taps
        /// on and off. For "Secret1", that is caps, s, caps, then e, c, r, e, t, 1.
        /// </summary>
        private static void TypeKeys(NanoKeyboardControl keyboard, string text)
        {
            foreach (char c in text)
            {
                bool upper = char.IsUpper(c);
                if (upper) UI.Tap(UI.Find<Control>(keyboard, "capsBtn"));
                UI.Tap(keyboard.Controls.OfType<NanoKeyButton>().First(k => string.Equals(k.Text, c.ToString(), StringComparison.OrdinalIgnoreCase)));
                if (upper) UI.Tap(UI.Find<Control>(keyboard, "capsBtn"));
            }
        }
    }
}
