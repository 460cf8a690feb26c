/*
 * Exercises the ArchiveUtilities helpers: manifest parsing and the diagnostic manifest check,
 * registry save and restore through .reg-style text, telling instruments apart by registry
 * markers, zip packing and extraction, building the default archive, and the database helpers'
 * failure messages. Each test works inside a TempFolder and writes real keys under
 * HKEY_LOCAL_MACHINE. A finally block deletes those keys, so a failed assert leaves nothing behind
 * for the next test. Registry sections are passed as bracketed "[HKEY_LOCAL_MACHINE\...]" headers,
 * with quoted value names and .reg-style data such as "dword:" and "hex:".
 */
using System;
using System.IO;
using System.Linq;
using ArchiveUtilities;
using Ionic.Zip;
using Microsoft.Win32;
using Xunit;

namespace TalviTo.Tests
{
    public class ManifestTests
    {
        [Fact]
        public void ArchiveManifestParsesEntriesAndKeepsThemPastUnknownElement()
        {
            using (var folder = new TempFolder())
            {
                // The first directory gives only Default and an Archive element with
                // Recursive='false'. The second gives DuoLocation, a logs classification, Exclude
                // and a filter. Bogus comes after every known element, so the asserts below show
                // that parsing keeps what it read before it.
                string manifest = folder.Write("manifest.xml", @"<ArchiveManifest>
  <ArchiveDirectory><Default>Data</Default><Archive Recursive='false'/></ArchiveDirectory>
  <ArchiveDirectory><DuoLocation>Logs</DuoLocation><Classification>logs</Classification><Archive Exclude='true'/><FileFilter>*.log</FileFilter></ArchiveDirectory>
  <RestoreSettings><Default>Settings</Default><PassFilter>pass.ini</PassFilter><LsFilter>ls.ini</LsFilter></RestoreSettings>
  <RestoreRegistry><PassFilter>reg.ini</PassFilter></RestoreRegistry>
  <VersionSupport><DxImage>1.0</DxImage><DuoImage>2.0</DuoImage></VersionSupport>
  <Bogus/>
</ArchiveManifest>");
                // The ref arguments start as null and are filled by the call.
                ManifestHelper.ArchiveDirectory[] directories = null;
                ManifestHelper.RestoreFile[] restoreFiles = null;
                ManifestHelper.RestoreRegistry[] registry = null;
                ManifestHelper.VersionChecker versions = null;
                string info = null;

                // The call returns false only because of the unknown element. Only the bare file
                // name is passed here, while the missing-file case below passes a full path.
                Assert.False(ManifestHelper.ArchiveManifest(Path.GetFileName(manifest), ref directories, ref restoreFiles, ref registry, ref info, ref versions));
                Assert.Contains("Manifest Error: Unknown Test Bogus", info);

                // MachineLocation and FilterLocation resolve against an instrument. With the
                // default instrument, the Default element comes back as written.
                var instrument = SettingsHelper.Instrument.GetDefault();
                Assert.Equal(2, directories.Length);
                Assert.Equal("Data", directories[0].MachineLocation(instrument));
                Assert.Equal(ManifestHelper.restoreClassifcation.data, directories[0].restoreType);
                Assert.False(directories[0].Recursive);
                // With no FileFilter element, the filter is "*.*". With no classification, the
                // type is data.
                Assert.Equal("*.*", directories[0].FileFilter);
                Assert.Equal("Logs", directories[1].DuoLocation);
                Assert.Equal(ManifestHelper.restoreClassifcation.log, directories[1].restoreType);
                // When the Archive element omits Recursive, the directory is recursive.
                Assert.True(directories[1].Recursive);
                Assert.True(directories[1].ArchiveExclude);
                Assert.Equal("*.log", directories[1].FileFilter);

                // RestoreSettings yields exactly one entry. PassFilter is read through
                // FilterLocation and LsFilter through LifeFilter.
                Assert.Equal("Settings", Assert.Single(restoreFiles).MachineLocation(instrument));
                Assert.Equal("pass.ini", restoreFiles[0].FilterLocation(instrument));
                Assert.Equal("ls.ini", restoreFiles[0].LifeFilter);
                Assert.Equal("reg.ini", Assert.Single(registry).filterFile.FilterLocation(instrument));
                // A RestoreRegistry entry with no classification is typed settings.
                Assert.Equal(ManifestHelper.restoreClassifcation.settings, registry[0].restoreType);
                Assert.NotNull(versions);

                // A missing manifest returns false with this exact message. It resets directories
                // to an empty array rather than leaving the two entries parsed above.
                Assert.False(ManifestHelper.ArchiveManifest(Path.Combine(folder.Path, "none.xml"), ref directories, ref restoreFiles, ref registry, ref info, ref versions));
                Assert.Equal("Manifest File does not exist", info);
                Assert.Empty(directories);
            }
        }

        [Fact]
        public void CheckManifestComparesRepairsAndSummarises()
        {
            // A throwaway key under HKEY_LOCAL_MACHINE; the finally block removes its parent.
            const string regKey = @"SOFTWARE\TalviToTests\diag";
            using (var folder = new TempFolder())
            {
                try
                {
                    // The gold file holds expected values, and the pass filter names the keys to
                    // compare, with their values left blank. The system file is the live file. It
                    // adds a comment, an indented A, a wrong B and an extra C, which lets the
                    // repair step prove it changes only B.
                    folder.Write("gold.ini", "[Group]\nA=1\nB=2\n");
                    folder.Write("pass.ini", "[Group]\nA=\nB=\n");
                    string systemIni = folder.Write("system.ini", "; settings\n[Group]\n  A=1\nB=3\nC=9\n");
                    // The XML check selects the Item attribute by name. inst.xml lists Speed as an
                    // instrument filter, and after repair Speed keeps its live value of 7.
                    folder.Write("gold.xml", "<Settings><Item name='x' value='1'/><Speed>5</Speed></Settings>");
                    folder.Write("pass.xml", "<Settings><Item name='x' value=''/></Settings>");
                    folder.Write("inst.xml", "<Settings><Speed>keep</Speed></Settings>");
                    string systemXml = folder.Write("system.xml", "<Settings><Item name='x' value='2'/><Speed>7</Speed></Settings>");
                    // The gold registry file expects Mode=Fast while the live value is Slow, so
                    // the registry test fails as well.
                    folder.Write("gold.reg", "[HKEY_LOCAL_MACHINE\\" + regKey + "]\n\"Mode\"=\"Fast\"\n");
                    folder.Write("filter.reg", "[HKEY_LOCAL_MACHINE\\" + regKey + "]\n\"Mode\"=\n");
                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey(regKey))
                        key.SetValue("Mode", "Slow");

                    string tests = "<GoldFileTest><GoldValues>gold.ini</GoldValues><PassFilter>pass.ini</PassFilter><SystemFile>system.ini</SystemFile></GoldFileTest>"
                        + "<GoldXmlFileCheck><GoldValues>gold.xml</GoldValues><PassFilter>pass.xml</PassFilter><SystemFile>system.xml</SystemFile><InstrumentFilter>inst.xml</InstrumentFilter></GoldXmlFileCheck>"
                        + "<GoldRegistryTest><GoldValues>gold.reg</GoldValues><PassFilter>filter.reg</PassFilter></GoldRegistryTest>";
                    string manifest = folder.Write("diag.xml", "<ManifestList>" + tests + "</ManifestList>");

                    // With false the check only reports. Each mismatch line reads section, key,
                    // message, expected value and actual value: for B, 2 was expected and 3 found.
                    // The system file is left untouched.
                    string report = ManifestHelper.CheckManifest(manifest, false);
                    Assert.Contains("Tests 0 Succeeded  3 Failed", report);
                    Assert.Contains("[Group],B,Expected Value not found, 2, 3", report);
                    Assert.Contains("/Settings/Item[@name='x']/@value,Expected Value not found, 1, 2", report);
                    Assert.Contains("B=3", File.ReadAllText(systemIni));

                    folder.Write("c:\\Temp\\TempFile.txt", new string('x', 100));
                    // With true the check repairs. The summary still counts 3 failures, because it
                    // reflects the comparison made before the values were written.
                    report = ManifestHelper.CheckManifest(manifest, true);
                    Assert.Contains("Tests 0 Succeeded  3 Failed", report);
                    Assert.Contains("[Group],B, Updated Value to/from, 2,3", report);
                    // Only B is rewritten. The comment, the indentation of A and the unfiltered C
                    // survive.
                    Assert.Equal("; settings\n[Group]\n  A=1\nB=2\nC=9\n", File.ReadAllText(systemIni).Replace("\r", ""));
                    // The filtered attribute goes back to the gold value 1. Speed stays 7 because
                    // it is under the instrument filter.
                    var xml = System.Xml.Linq.XDocument.Load(systemXml).Root;
                    Assert.Equal("1", (string)xml.Element("Item").Attribute("value"));
                    Assert.Equal("7", (string)xml.Element("Speed"));
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(regKey))
                        Assert.Equal("Fast", key.GetValue("Mode"));

                    // The CheckOnly variants run on the files already repaired, so all three pass
                    // even with repair on. The unknown Other element is reported but not counted
                    // as a test, and the manifest is again named by file name alone.
                    string checkOnly = tests.Replace("GoldFileTest", "FileCheckOnly").Replace("GoldXmlFileCheck", "XmlFileCheckOnly")
                        .Replace("GoldRegistryTest", "RegistryCheckOnly");
                    manifest = folder.Write("check.xml", "<ManifestList>" + checkOnly + "<Other/></ManifestList>");
                    report = ManifestHelper.CheckManifest("check.xml", true);
                    Assert.Contains("All 3 Tests Succeeded", report);
                    Assert.Contains("Manifest Error: Unknown Test Other", report);
                }
                finally
                {
                    // Passing false makes the delete a no-op when the key does not exist.
                    Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\TalviToTests", false);
                }
            }
        }
    }

    public class RegistrySettingsTests
    {
        /// <summary>
        /// Section is the .reg header form of Root, as WriteRegistryValue and ConvertFile expect.
        /// </summary>
        private const string Root = @"SOFTWARE\WOW6432Node\TalviTo\testarchive";
        private const string Section = "[HKEY_LOCAL_MACHINE\\" + Root + "]";

        [Fact]
        public void SaveRestoreAndBackupRoundTrip()
        {
            using (var folder = new TempFolder())
            {
                try
                {
                    // A 40-byte value, long enough that the saved file is asserted to contain a
                    // backslash line continuation.
                    byte[] blob = Enumerable.Range(0, 40).Select(i => (byte)i).ToArray();
                    // Arguments are the section header, the quoted name and .reg data. A "\sub]"
                    // header creates a subkey beneath Root.
                    SettingsHelper.WriteRegistryValue(Section, "\"Mode\"", "\"Fast\"");
                    SettingsHelper.WriteRegistryValue(Section, "\"Count\"", "dword:0000001f");
                    SettingsHelper.WriteRegistryValue(Section.Replace("]", "\\sub]"), "\"Blob\"", "hex:" + string.Join(",", blob.Select(b => b.ToString("x2"))));
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Root))
                    {
                        Assert.Equal("Fast", key.GetValue("Mode"));
                        // dword:0000001f is read back as 31 (0x1f).
                        Assert.Equal(31, key.GetValue("Count"));
                        Assert.Equal(blob, (byte[])key.OpenSubKey("sub").GetValue("Blob"));
                    }

                    string saved = Path.Combine(folder.Path, "saved.reg");
                    // saveRegistry writes this key in .reg form. ConvertFile maps each section to
                    // its names and data, with names kept in their quotes. Hex digits come back
                    // uppercase, and the wrapped Blob line is joined into one value.
                    SettingsHelper.saveRegistry(saved, SettingsHelper.Instrument.GetDefault());
                    Assert.Contains("\\\n", File.ReadAllText(saved).Replace("\r", ""));
                    var read = SettingsHelper.ConvertFile(saved);
                    Assert.Equal("\"Fast\"", read[Section]["\"Mode\""]);
                    Assert.Equal("dword:0000001F", read[Section]["\"Count\""]);
                    Assert.Equal("hex:" + string.Join(",", blob.Select(b => b.ToString("X2"))), read[Section.Replace("]", "\\sub]")]["\"Blob\""]);

                    // Mode and Blob are changed first so the restore has something to undo.
                    SettingsHelper.WriteRegistryValue(Section, "\"Mode\"", "\"Slow\"");
                    SettingsHelper.WriteRegistryValue(Section.Replace("]", "\\sub]"), "\"Blob\"", "hex:01");
                    // The filter header uses testarch*, which matches both testarchive and its
                    // \sub section, since the Blob in the subkey is restored too.
                    string filter = folder.Write("filter.ini", Section.Replace("testarchive]", "testarch*]") + "\n\"Mode\"=\n\"Blob\"=\n");
                    SettingsHelper.restoreRegistry(saved, filter);
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Root))
                    {
                        Assert.Equal("Fast", key.GetValue("Mode"));
                        Assert.Equal(blob, (byte[])key.OpenSubKey("sub").GetValue("Blob"));
                    }

                    // The template asks for Mode, a Missing value and a subkey that does not
                    // exist. The backup keeps only the one section and the one value that exist.
                    string template = folder.Write("template.ini", Section + "\n\"Mode\"=\n\"Missing\"=\n" + Section.Replace("]", "\\none]") + "\n\"Gone\"=\n");
                    string backup = Path.Combine(folder.Path, "backup.ini");
                    SettingsHelper.backupSettings(template, backup);
                    var backedUp = SettingsHelper.ConvertFile(backup);
                    Assert.Equal("\"Fast\"", Assert.Single(Assert.Single(backedUp).Value).Value);
                    // A trailing backslash on the last line stays part of the value rather than
                    // being read as a continuation.
                    Assert.Equal(@"C:\Data\", SettingsHelper.ConvertFile(folder.Write("tail.ini", "[Folders]\nData=C:\\Data\\"))["[Folders]"]["Data"]);
                }
                finally
                {
                    Registry.LocalMachine.DeleteSubKeyTree(Root, false);
                }
            }
        }
    }

    public class InstrumentTests
    {
        /// <summary>
        /// DAKey sits under WOW6432Node; PSKey does not.
        /// </summary>
        private const string DAKey = @"SOFTWARE\WOW6432Node\TalviTo\nCounter\DigitalAnalyzer\Configuration2\Settings";
        private const string PSKey = @"SOFTWARE\TalviTo\nCounter Prep Station\Configuration\InternalFlags";

        private static void SetValue(string key, string name, string value)
        {
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key))
                k.SetValue(name, value);
        }

        [Fact]
        public void LiveAndArchivedInstrumentsAreToldApartByMarkers()
        {
            using (var folder = new TempFolder())
            {
                try
                {
                    // Judged against the ImageVersion values set below: 2.1.5 passes and 3.0
                    // fails; the archived 2.1.0 passes and an archive without ImageVersion fails.
                    var checker = new ManifestHelper.VersionChecker("", "2.1");
                    // Before any marker is written, the live instrument is not a Digital Analyzer.
                    Assert.False(SettingsHelper.Instrument.GetInstrument().isDigitalAnalyzer);

                    SetValue(@"SOFTWARE\TalviTo", "ImageVersion", "2.1.5");
                    // A ScannerID value under DAKey marks a Digital Analyzer.
                    SetValue(DAKey, "ScannerID", "DA-1");
                    var instrument = SettingsHelper.Instrument.GetInstrument();
                    Assert.True(instrument.isDigitalAnalyzer);
                    Assert.Equal("Digital Analyzer", instrument.TypeName);
                    Assert.True(checker.checkMachine());

                    // DAKey is removed so that only the prep marker, RobotID, remains.
                    Registry.LocalMachine.DeleteSubKeyTree(DAKey);
                    SetValue(PSKey, "RobotID", "R-1");
                    SetValue(@"SOFTWARE\TalviTo", "ImageVersion", "3.0");
                    Assert.True(SettingsHelper.Instrument.GetInstrument().isPrep);
                    Assert.False(checker.checkMachine());

                    // GetArchivedInstrument and checkBackup take a folder name and read its
                    // savedRegistry.reg. Here the prep marker is written under the WOW6432Node
                    // path.
                    folder.Write("prep\\savedRegistry.reg", "[HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\TalviTo]\n\"ImageVersion\"=\"2.1.0\"\n"
                        + "[HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\TalviTo\\nCounter Prep Station\\Configuration\\InternalFlags]\n\"RobotID\"=\"R-1\"\n");
                    Assert.True(SettingsHelper.Instrument.GetArchivedInstrument("prep").isPrep);
                    Assert.True(checker.checkBackup("prep"));
                    folder.Write("da\\savedRegistry.reg", "[HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\TalviTo\\nCounter\\DigitalAnalyzer\\Configuration2\\Settings]\n\"ScannerID\"=\"1\"\n");
                    var archived = SettingsHelper.Instrument.GetArchivedInstrument("da");
                    Assert.True(archived.isDigitalAnalyzer);
                    // The da archive carries no ImageVersion, so checkBackup fails even though the
                    // instrument is recognised.
                    Assert.False(checker.checkBackup("da"));
                }
                finally
                {
                    Registry.LocalMachine.DeleteSubKeyTree(DAKey, false);
                    Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\TalviTo\nCounter Prep Station", false);
                    // Only the ImageVersion value is removed, not SOFTWARE\TalviTo itself. k is
                    // null when the key is absent.
                    using (RegistryKey k = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\TalviTo", true))
                        k?.DeleteValue("ImageVersion", false);
                }
            }
        }
    }

    public class ZipTests
    {
        [Fact]
        public void CreateZipThenUnZipGivesFilesBackWithoutIni()
        {
            using (var folder = new TempFolder())
            {
                folder.Write("src/a.txt", "alpha");
                folder.Write("src/sub/b.txt", "beta");
                folder.Write("src/c.ini", "[x]");
                // With these arguments the nested sub/b.txt is packed too.
                IonicZipHelp.CreateZip("out.zip", "src", "*.*", true, false);
                string output = Path.Combine(folder.Path, "unzipped");
                IonicZipHelp.UnZipFiles("out.zip", output);
                // The restored tree mirrors src, and c.ini is absent after unzipping.
                Assert.Equal("alpha", File.ReadAllText(output + "\\a.txt"));
                Assert.Equal("beta", File.ReadAllText(output + "\\sub/b.txt"));
                Assert.False(File.Exists(output + "\\c.ini"));
            }
        }

        [Fact]
        public void UnPackBaseFilesExtractsBackupsAndRegistry()
        {
            using (var folder = new TempFolder())
            {
                using (var zip = new ZipFile())
                {
                    // Only the DBStore entries and savedRegistry.reg are expected to be unpacked;
                    // other/notes.txt is not.
                    zip.AddEntry("DBStore/db.bak", "backup");
                    zip.AddEntry("savedRegistry.reg", "reg");
                    zip.AddEntry("other/notes.txt", "no");
                    zip.Save("base.zip");
                }
                using (var zip = ZipFile.Read("base.zip"))
                    Assert.Equal(string.Empty, IonicZipHelp.UnPackBaseFiles(zip, folder.Path));
                Assert.Equal("backup", File.ReadAllText(Path.Combine(folder.Path, "DBStore", "db.bak")));
                Assert.Equal("reg", File.ReadAllText(Path.Combine(folder.Path, "savedRegistry.reg")));
                Assert.False(Directory.Exists(Path.Combine(folder.Path, "other")));
            }
        }

        [Fact]
        public void ExtractDirectoryPutsMatchingFilesUnderTheDestination()
        {
            using (var folder = new TempFolder())
            {
                using (var zip = new ZipFile())
                {
                    zip.AddEntry("TalviTo/data/a.txt", "a");
                    zip.AddEntry("TalviTo/data/b.log", "b");
                    zip.AddEntry("TalviTo/logs/c.log", "c");
                    zip.Save("archive.zip");
                }
                using (var zip = ZipFile.Read("archive.zip"))
                    IonicZipHelp.ExtractDirectory(zip, @"C:\TalviTo\*", "restored", "*.txt", ExtractExistingFileAction.OverwriteSilently, false);
                Assert.Equal("a", File.ReadAllText(Path.Combine("restored", "TalviTo", "data", "a.txt")));
                Assert.False(File.Exists(Path.Combine("restored", "TalviTo", "data", "b.log")));
                Assert.False(Directory.Exists(Path.Combine("restored", "TalviTo", "logs")));
            }
        }
    }

    public class DefaultArchiveTests
    {
        [Fact]
        public void DefaultArchiveHoldsRegistryAndManifestFiles()
        {
            // The manifest that ships with the tests, taken from the test output folder.
            string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ArchiveManifest.xml");
            using (var folder = new TempFolder())
            {
                try
                {
                    // Before the manifest is in place the call fails, and Error carries the
                    // manifest-missing message.
                    Assert.False(ArchiveRestoreHelper.createDefaultArchive());
                    Assert.Contains("Manifest File does not exist", ArchiveRestoreHelper.Error);

                    string manifest = ArchiveRestoreHelper.DefaultManifest.Replace('\\', '/');
                    Directory.CreateDirectory(Path.GetDirectoryName(manifest));
                    File.Copy(shipped, manifest);
                    // These files are expected as entries. README shows that a file without an
                    // extension is archived too.
                    folder.Write("C:\\TalviTo\\ncounter/Settings/settings.ini", "[a]");
                    folder.Write("C:\\nswdac/policy.cip", "p");
                    folder.Write("C:\\nswdac/README", "r");
                    SettingsHelper.WriteRegistryValue("[HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\TalviTo\\testarchive]", "\"Mode\"", "\"Fast\"");

                    // Error is passed as the assert message so a failure shows its cause.
                    Assert.True(ArchiveRestoreHelper.createDefaultArchive(), ArchiveRestoreHelper.Error);
                    // Exactly one zip is expected in DefaultArchiveFolder; besides the files, it
                    // holds savedRegistry.reg.
                    string archive = Assert.Single(Directory.GetFiles(ArchiveRestoreHelper.DefaultArchiveFolder, "*.zip"));
                    using (var zip = ZipFile.Read(archive))
                    {
                        var names = zip.EntryFileNames;
                        Assert.Contains("savedRegistry.reg", names);
                        Assert.Contains("TalviTo/ncounter/Settings/settings.ini", names);
                        Assert.Contains("nswdac/policy.cip", names);
                        Assert.Contains("nswdac/README", names);
                    }
                }
                finally
                {
                    Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\WOW6432Node\TalviTo\testarchive", false);
                }
            }
        }
    }

    public class DBHelpersTests
    {
        [Fact]
        public void WithoutServerCallsEndInTheirErrorResults()
        {
            string err = null;
            // Port 1 on localhost has no server, but the missing script is reported first, so the
            // message names the script rather than the connection.
            Assert.False(DBHelpers.CreateDatabase("localhost,1", "db", "sa", "pwd", "missing.sql", ref err));
            Assert.Equal("Script file 'missing.sql' doesn't exist.", err);
            err = null;
            // ExistsDatabase fails at the connection and reports it under this prefix.
            Assert.False(DBHelpers.ExistsDatabase("localhost,1", "db", "sa", "pwd", ref err));
            Assert.StartsWith("Exception attempting to exists: ", err);
        }
    }
}
