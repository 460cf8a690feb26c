using System;
using System.IO;

// Ionic
using Ionic.Zip;

namespace ArchiveUtilities
{
    /// <summary>
    /// Archives the instrument before an update: the registry and the folders the default
    /// manifest names, in one zip file in the default archive folder.
    /// </summary>
    public static class ArchiveRestoreHelper
    {
        public const string DefaultManifest = @"C:\TalviTo\Archive\ArchiveManifest.xml";
        public const string DefaultArchiveFolder = @"C:\TalviTo\Archive";
        private const string REGISTRY_FILE = "savedRegistry.reg";

        public static string Error { get; private set; } = String.Empty;

        public static bool createDefaultArchive()
        {
            Error = String.Empty;
            ManifestHelper.ArchiveDirectory[] directories = null;
            ManifestHelper.RestoreFile[] restoreFiles = null;
            ManifestHelper.RestoreRegistry[] registryFilter = null;
            ManifestHelper.VersionChecker versionsSupported = null;
            string manifestInfo = String.Empty;
            string workArea = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string currentDirectory = Directory.GetCurrentDirectory();
            try
            {
                // XDocument.Load reads a path as a URI, where a backslash separates folders on any
                // system, so the manifest is named with this system's separator (on Windows the same).
                string manifest = Path.GetFullPath(DefaultManifest.Replace('\\', Path.DirectorySeparatorChar));
                bool manifestRead = ManifestHelper.ArchiveManifest(manifest, ref directories, ref restoreFiles,
                    ref registryFilter, ref manifestInfo, ref versionsSupported);
                // ArchiveManifest moves the process into the manifest's folder; the caller's is restored.
                Directory.SetCurrentDirectory(currentDirectory);
                if (!manifestRead)
                {
                    Error = String.Format("Default archive manifest {0} is not valid: {1}", DefaultManifest, manifestInfo.Trim());
                    return false;
                }

                SettingsHelper.Instrument instrument = SettingsHelper.Instrument.GetInstrument();
                Directory.CreateDirectory(workArea);
                string registryFile = Path.Combine(workArea, REGISTRY_FILE);
                SettingsHelper.saveRegistry(registryFile, instrument);

                Directory.CreateDirectory(DefaultArchiveFolder);
                string archiveFile = Path.Combine(DefaultArchiveFolder,
                    String.Format("Archive_{0}.zip", DateTime.Now.ToString("yyyyMMdd_HHmmss")));
                using (ZipFile zip = new ZipFile())
                {
                    zip.AddFile(registryFile, String.Empty);
                    foreach (ManifestHelper.ArchiveDirectory directory in directories)
                    {
                        string location = directory.MachineLocation(instrument);
                        if (directory.ArchiveExclude || String.IsNullOrEmpty(location) || !Directory.Exists(location))
                            continue;
                        // Entries keep the folder path without its drive, as ExtractDirectory reads them.
                        string pathInArchive = location.Contains(":\\") ? location.Substring(location.IndexOf(":\\") + 2) : location;
                        // The manifest's *.* is every file, as Directory.GetFiles reads it; DotNetZip's *.* wants a dot.
                        string filter = directory.FileFilter == "*.*" ? "*" : directory.FileFilter;
                        zip.AddSelectedFiles("name = " + filter, location, pathInArchive, directory.Recursive);
                    }
                    zip.Save(archiveFile);
                }
                return true;
            }
            catch (Exception ex)
            {
                Error = String.Format("Failed to create the default archive: {0}", ex.Message);
                return false;
            }
            finally
            {
                if (Directory.Exists(workArea))
                    Directory.Delete(workArea, true);
            }
        }
    }
}
