// Stand-in for the instrument's IVD and RUO applications, which cannot run here. It has a file
// version (shown by the Dual Use manager's System Info) and records each start in <exe>.started
// beside itself.
using System;
using System.IO;
using System.Reflection;

static class Program
{
    static void Main(string[] args)
    {
        string exe = Assembly.GetEntryAssembly().Location;
        File.AppendAllText(Path.ChangeExtension(exe, ".started"),
            string.Format("{0:yyyy-MM-dd HH:mm:ss} started {1}{2}", DateTime.Now, string.Join(" ", args), Environment.NewLine));
    }
}
