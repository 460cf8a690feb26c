// Stand-in setup of an instrument on this machine: writes the registry values and lays out the
// folders that the programs read, in a working folder that holds the code's Windows paths.
//   InstrumentSetup.exe dualuse <folder>
//       the Dual Use manager's x5 System configuration, with the stand-in IVD and RUO
//       applications in <folder>
//   InstrumentSetup.exe updatemanager <folder> <dualusemanager folder> <nCProUpdateManager.exe.config>
//       the same, the Dual Use manager where the Update Manager starts it on exit, and a Digital
//       Analyzer with the stand-in update package on a USB folder, <folder>/usb, set as USBSimPath
using System;
using System.Configuration;
using System.IO;
using Microsoft.Win32;

public static class InstrumentSetup
{
    public const string InstallShellKey = @"SOFTWARE\WOW6432Node\TalviTo\InstallShell";
    public const string DigitalAnalyzerKey = @"SOFTWARE\WOW6432Node\TalviTo\nCounter\DigitalAnalyzer";
    public const string PackageName = "nCounterProUpdatePackage.exe";
    public const string PackageFolder = "Installer";

    static int Main(string[] args)
    {
        if (args.Length == 2 && args[0] == "dualuse")
        {
            SetupDualUse(Path.GetFullPath(args[1]));
            return 0;
        }
        if (args.Length == 4 && args[0] == "updatemanager")
        {
            string folder = Path.GetFullPath(args[1]);
            SetupDualUse(folder);
            SetupDualUseManager(folder, args[2]);
            string usb = SetupDigitalAnalyzer(folder);
            Configuration config = ConfigurationManager.OpenExeConfiguration(args[3].Substring(0, args[3].Length - ".config".Length));
            config.AppSettings.Settings.Remove("USBSimPath");
            config.AppSettings.Settings.Add("USBSimPath", usb);
            config.Save();
            Console.WriteLine("Digital Analyzer laid out in {0}; update package in {1}", folder, usb);
            return 0;
        }
        Console.Error.WriteLine("usage: InstrumentSetup.exe dualuse <folder> | updatemanager <folder> <dualusemanager folder> <nCProUpdateManager.exe.config>");
        return 2;
    }

    public static void SetupDualUse(string folder)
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
                Copy(standIn, path);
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
    public static void SetupDualUseManager(string folder, string programFolder)
    {
        foreach (string file in Directory.GetFiles(programFolder))
            if (Path.GetFileName(file) != "dualusemanager.exe")
                Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        string program = Path.Combine(programFolder, "dualusemanager.exe");
        Copy(program, Path.Combine(folder, @"C:\TalviTo\DualUse\Bin\dualusemanager.exe"));
        Copy(program, "/TalviTo/DualUse/Bin/dualusemanager.exe");
    }

    /// <summary>
    /// A Digital Analyzer at software version 1.0.0.0 that keeps its logs in folder/Logs and its
    /// audit database in the local PostgreSQL (talvito/talvito, lifescience); C:\TalviTo\ncounter,
    /// C:\nswdac with the current WDAC policy, the default archive manifest; and the USB folder
    /// folder/usb with the update package. Returns the USB folder.
    /// </summary>
    public static string SetupDigitalAnalyzer(string folder)
    {
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(InstallShellKey))
        {
            key.SetValue("InstallerFileName", PackageName);
            key.SetValue("InstallerFolderName", PackageFolder);
            key.SetValue("UpdateInProgress", 0, RegistryValueKind.DWord);
        }
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(DigitalAnalyzerKey))
            key.SetValue("LSVersion", "1.0.0.0");
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(DigitalAnalyzerKey + @"\Configuration2\Folders"))
            key.SetValue("Logs", Path.Combine(folder, "Logs"));
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(DigitalAnalyzerKey + @"\Configuration2\Database"))
        {
            key.SetValue("Name", "lifescience");
            key.SetValue("Datasource", "localhost");
            key.SetValue("Port", "5432");
            key.SetValue("User", "talvito");
            key.SetValue("Password", TalviTo.LifeScience.Database.NanoCryptography.Encrypt("talvito"));
            key.SetValue("ConnectionTimeout", "15");
            key.SetValue("IntegratedSecurity", "False");
        }

        Directory.CreateDirectory(Path.Combine(folder, @"C:\TalviTo\ncounter"));
        foreach (string policy in new[] { "NSDAWDACPolicy.enforce", "NSDAWDACPolicy.audit", "NSDAWDACPolicy.bin" })
            Write(Path.Combine(folder, @"C:\nswdac", policy), "current policy");
        Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ArchiveManifest.xml"),
            Path.Combine(folder, ArchiveUtilities.ArchiveRestoreHelper.DefaultManifest.Replace('\\', '/')));

        // A fresh instrument: the package is not installed yet.
        using (System.Diagnostics.Process uninstall = System.Diagnostics.Process.Start(
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, PackageName), "/uninstall"))
            uninstall.WaitForExit();

        string usb = Path.Combine(folder, "usb");
        WritePackage(usb);
        return usb;
    }

    /// <summary>
    /// The package and its default payload in the USB folder. The Update Manager looks for
    /// usb\Installer/<package>, Mono checks usb/Installer/<package> and runs usb\Installer\<package>,
    /// so the package goes to all three; its payload lies in usb/Installer/payload.
    /// </summary>
    public static void WritePackage(string usb)
    {
        string package = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, PackageName);
        Copy(package, Path.Combine(usb + @"\" + PackageFolder, PackageName));
        Copy(package, Path.Combine(usb, PackageFolder, PackageName));
        Copy(package, usb + @"\" + PackageFolder + @"\" + PackageName);

        string payload = Path.Combine(usb, PackageFolder, "payload");
        Write(Path.Combine(payload, "SWManifest_DA.json"), @"{
  ""Version"": ""2.0.0.0"",
  ""Stage"": [
    { ""FileList"": [
      { ""FileName"": ""CorePatch.msi"", ""Version"": ""2.0.0.0"", ""DisplayName"": ""Core Patch 2.0"", ""Removable"": ""yes"" },
      { ""FileName"": ""windows10.0-kb5005565-x64.msu"", ""Version"": """", ""DisplayName"": ""Windows Update KB5005565"", ""Removable"": ""yes"" },
      { ""FileName"": ""NSDAWDACPolicy.enforce"", ""Version"": ""2.0.0.0"", ""DisplayName"": ""WDAC Policy"", ""Removable"": ""yes"" }
    ] }
  ]
}
");
        Write(Path.Combine(payload, "ReleaseNotes.txt"), "nCounter Pro update 2.0.0.0\nCore patch 2.0, Windows update KB5005565 and a WDAC policy.\n");
        Write(Path.Combine(payload, "CorePatch.msi"), "stand-in MSI\n");
        Write(Path.Combine(payload, "OSKB", "windows10.0-kb5005565-x64.msu"), "stand-in MSU\n");
        Write(Path.Combine(payload, "Policy", "NSDAWDACPolicy.enforce"), "new policy\n");
        Write(Path.Combine(payload, "Policy", "NSDAWDACPolicy.audit"), "new policy\n");
    }

    static void Write(string path, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    static void Copy(string source, string destination)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(destination));
        File.Copy(source, destination, true);
    }
}
