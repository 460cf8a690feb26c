// Stand-in for the nCounter Pro update package (a self-extracting installer bundle), which cannot
// run here. Run as the Update Manager runs it ("/quiet /norestart"), it unpacks the payload folder
// beside it (payload\, in the package's folder) into the working folder where the Update Manager
// reads it, under C:\TalviTo\InstallShell\Installer spelled both ways the code builds that path,
// and registers itself as installed: an Uninstall entry (publisher TalviTo) under its product
// code, and a copy of itself in the package cache. Run with "/uninstall" it removes that entry.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

static class Program
{
    const string Name = "nCounterProUpdatePackage";
    const string ProductCode = "{5b0c5e1a-2f4d-4c8e-9a57-6d3e1f2a7c90}";
    const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + ProductCode;
    const string Target = @"C:\TalviTo\InstallShell";
    const string Cache = @"C:\ProgramData\Package Cache\" + ProductCode + @"\" + Name + ".exe";

    static int Main(string[] args)
    {
        if (Array.IndexOf(args, "/uninstall") >= 0)
        {
            Registry.LocalMachine.DeleteSubKeyTree(UninstallKey, false);
            return 0;
        }
        string self = Assembly.GetEntryAssembly().Location;
        // The package's folder, reading its own path as Windows does.
        string payload = Path.Combine(Path.GetDirectoryName(self.Replace('\\', '/')), "payload");
        if (!Directory.Exists(payload))
        {
            Console.Error.WriteLine("No payload in {0}", payload);
            return 1;
        }
        foreach (string file in Directory.GetFiles(payload, "*", SearchOption.AllDirectories))
        {
            string relative = file.Substring(payload.Length + 1);
            Copy(file, Target + @"\Installer\" + relative.Replace('/', '\\'));
            Copy(file, Path.Combine(Target, "Installer", relative));
        }

        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(UninstallKey))
        {
            key.SetValue("DisplayName", Name);
            key.SetValue("Publisher", "TalviTo");
            key.SetValue("DisplayVersion", FileVersionInfo.GetVersionInfo(self).FileVersion);
        }
        // The Update Manager starts the cache copy as "C:\ProgramData\Package Cache\...", quoted. On
        // Mono that starts the program ""C:/ProgramData/Package in the working folder with the rest
        // as arguments, so a launcher there runs the cached copy's uninstall.
        Copy(self, Cache);
        string launcher = @"""""C:/ProgramData/Package";
        Directory.CreateDirectory(Path.GetDirectoryName(launcher));
        File.WriteAllText(launcher, "#!/bin/sh\nexec mono '" + Path.GetFullPath(Cache) + "' /uninstall\n");
        using (Process chmod = Process.Start("chmod", "+x " + launcher.Replace("\"", "\\\"")))
            chmod.WaitForExit();
        return 0;
    }

    static void Copy(string source, string destination)
    {
        string folder = Path.GetDirectoryName(destination);
        if (!string.IsNullOrEmpty(folder))
            Directory.CreateDirectory(folder);
        File.Copy(source, destination, true);
    }
}
