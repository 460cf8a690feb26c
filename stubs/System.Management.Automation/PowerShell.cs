// Stand-in for the Windows PowerShell host (System.Management.Automation), which is not served
// for net48 and cannot run here. Only what the project calls: a script text is run as a command
// line through /bin/sh, as is a command (a script file) with its arguments, each quoted for sh;
// each line it prints comes back as a PSObject.
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace System.Management.Automation
{
    public sealed class PowerShell : IDisposable
    {
        private string script = "";

        public static PowerShell Create()
        {
            return new PowerShell();
        }

        public PowerShell AddScript(string script)
        {
            this.script = script;
            return this;
        }

        public PowerShell AddCommand(string command)
        {
            script = Quote(command);
            return this;
        }

        public PowerShell AddArgument(object value)
        {
            script += " " + Quote(value.ToString());
            return this;
        }

        // A single-quoted sh word holds a quote as quote, escaped quote, quote.
        private static string Quote(string text)
        {
            return "'" + text.Replace("'", "'\\''") + "'";
        }

        public Collection<PSObject> Invoke()
        {
            var output = new Collection<PSObject>();
            // The script goes through a file so that no quoting of it is needed.
            string file = IO.Path.GetTempFileName();
            IO.File.WriteAllText(file, script + "\n");
            try
            {
                var info = new ProcessStartInfo("/bin/sh", "\"" + file + "\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                };
                using (Process process = Process.Start(info))
                {
                    string line;
                    while ((line = process.StandardOutput.ReadLine()) != null)
                        output.Add(new PSObject(line));
                    process.WaitForExit();
                }
            }
            finally
            {
                IO.File.Delete(file);
            }
            return output;
        }

        public void Dispose()
        {
        }
    }

    public class PSObject
    {
        private readonly object value;

        public PSObject(object value)
        {
            this.value = value;
        }

        public static implicit operator PSObject(int value)
        {
            return new PSObject(value);
        }

        public override string ToString()
        {
            return value == null ? "" : value.ToString();
        }
    }
}
