using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace TalviTo.Tests
{
    public static class ProgramRunner
    {
        /// <summary>
        /// Runs the public static method as the program ProgramHost (from folder, by default the
        /// tests' own), so the code under test has an entry program as it has when its users run
        /// it; fails with what the method threw.
        /// </summary>
        public static void InProgram(Type type, string method, string folder = null)
        {
            folder = folder ?? AppDomain.CurrentDomain.BaseDirectory;
            var info = new ProcessStartInfo("mono", string.Format("\"{0}\" \"{1}\" {2} {3}",
                Path.Combine(folder, "ProgramHost.exe"), new Uri(type.Assembly.CodeBase).LocalPath, type.FullName, method))
            { UseShellExecute = false, RedirectStandardOutput = true };
            // The event log is real, as the start commands make it.
            string eventLog = Path.Combine(Path.GetTempPath(), "eventlog" + Guid.NewGuid().ToString("N"));
            info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + eventLog;
            try
            {
                using (Process process = Process.Start(info))
                {
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    Assert.True(process.ExitCode == 0, output);
                }
            }
            finally
            {
                if (Directory.Exists(eventLog))
                    Directory.Delete(eventLog, true);
            }
        }
    }
}
