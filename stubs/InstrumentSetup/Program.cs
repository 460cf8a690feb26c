// Stand-in setup of an instrument on this machine: writes the registry values and lays out the
// folders that the programs read, in a working folder.
//   InstrumentSetup.exe dualuse <folder>   the Dual Use manager's x5 System configuration, with
//                                          the stand-in IVD and RUO applications in <folder>
using System;
using System.IO;
using Microsoft.Win32;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 2 || args[0] != "dualuse")
        {
            Console.Error.WriteLine("usage: InstrumentSetup.exe dualuse <folder>");
            return 2;
        }
        SetupDualUse(Path.GetFullPath(args[1]));
        return 0;
    }

    static void SetupDualUse(string folder)
    {
        string standIn = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StandInApplication.exe");
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\WOW6432Node\TalviTo\x5\System"))
        {
            key.SetValue("LogToFile", "True");
            key.SetValue("LogFolder", Path.Combine(folder, "Logs"));
            key.SetValue("LogDataFolder", Path.Combine(folder, "LogData"));
            key.SetValue("InstrumentID", "DUO-0001");
            key.SetValue("IsDebugMode", "False");
            key.SetValue("ServiceAccount", "nanoservice");
            key.SetValue("Hardware", "DxDuo");
            key.SetValue("DualUseEnabled", "True");
            key.SetValue("DefaultAppType", "Instrument");
            foreach (string[] app in new[] { new[] { "Instrument", "IVD", "IvdApplication.exe" }, new[] { "Scanner", "RUO", "RuoApplication.exe" } })
            {
                string path = Path.Combine(folder, app[1], app[2]);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.Copy(standIn, path, true);
                using (RegistryKey appKey = key.CreateSubKey(app[0]))
                    appKey.SetValue("ApplicationPath", path);
            }
        }
        Console.WriteLine("Dual Use configuration written; applications in {0}", folder);
    }
}
