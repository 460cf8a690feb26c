// Stand-in setup of an instrument on this machine: writes the registry values and lays out the
// folders that the programs read, in a working folder.
//   InstrumentSetup.exe dualuse <folder>   the Dual Use manager's x5 System configuration, with
//                                          the stand-in IVD and RUO applications in <folder>
//   InstrumentSetup.exe updatemanager <folder> <dualusemanager folder>
//                                          the same, and the Dual Use manager where the Update
//                                          Manager starts it on exit
using System;
using System.IO;
using Microsoft.Win32;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length == 2 && args[0] == "dualuse")
        {
            SetupDualUse(Path.GetFullPath(args[1]));
            return 0;
        }
        if (args.Length == 3 && args[0] == "updatemanager")
        {
            SetupDualUse(Path.GetFullPath(args[1]));
            SetupDualUseManager(Path.GetFullPath(args[1]), args[2]);
            return 0;
        }
        Console.Error.WriteLine("usage: InstrumentSetup.exe dualuse <folder> | updatemanager <folder> <dualusemanager folder>");
        return 2;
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

    /// <summary>
    /// The Update Manager starts C:\TalviTo\DualUse\Bin\dualusemanager.exe. Mono checks that
    /// /TalviTo/DualUse/Bin/dualusemanager.exe exists, then runs the file named with backslashes in
    /// the working folder, loading its assemblies from there: the program goes to both, with the
    /// files beside it copied into the working folder.
    /// </summary>
    static void SetupDualUseManager(string folder, string programFolder)
    {
        foreach (string file in Directory.GetFiles(programFolder))
            if (Path.GetFileName(file) != "dualusemanager.exe")
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)), true);
        string program = Path.Combine(programFolder, "dualusemanager.exe");
        File.Copy(program, Path.Combine(folder, @"C:\TalviTo\DualUse\Bin\dualusemanager.exe"), true);
        Directory.CreateDirectory("/TalviTo/DualUse/Bin");
        File.Copy(program, "/TalviTo/DualUse/Bin/dualusemanager.exe", true);
        Console.WriteLine("Dual Use manager placed where the Update Manager starts it");
    }
}
