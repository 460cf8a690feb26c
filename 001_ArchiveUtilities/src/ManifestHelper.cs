/*
 * Reads an XML manifest into arrays of archive directory mappings, restore-file entries and
 * registry filters plus a version checker, and separately runs a diagnostic manifest of gold-value
 * comparisons. ArchiveManifest walks the children of an ArchiveManifest root, turns each known
 * element into one of the nested types with defaults filled in by two private helpers, and returns
 * a text log through a ref string. CheckManifest walks a ManifestList root, hands each test to
 * GoldCheck or SettingsHelper, counts passes and failures, and inserts a summary line near the top
 * of its log. Both methods change the process-wide current directory to the manifest's folder
 * before handling children, so relative paths used afterwards resolve against that folder. The
 * nested types pick a location or filter for an instrument by its SettingsHelper.InstrumentType.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Net;

namespace ArchiveUtilities
{
/// <summary>
/// this class helps with the reading of the manifest files
/// </summary>
public class ManifestHelper
{
	#region classes
	/// <summary>
	/// this class holds the archive directories in workstation 
	/// </summary>
	/// <remarks>
	/// this sets up the association between the directory names, and the logical destinations.
	/// </remarks>
	public class ArchiveDirectory
	{
		/// <summary>
		/// Trims and upper-cases the text, so " true " gives true and "False" gives false; null,
		/// empty or any other word such as "yes" gives defaultVal.
		/// </summary>
		static bool ConvertString(string boolRep, bool defaultVal)
		{
			if (string.IsNullOrEmpty(boolRep))
				return defaultVal;

            boolRep = boolRep.Trim().ToUpper();
			if (boolRep.Equals("TRUE"))
				return true;

			if (boolRep.Equals("FALSE"))
				return false;

			// ok unrecognised string so return the default value
			return defaultVal;
		}

        public string DxLocation;
        public string DuoLocation;
        public string OemLocation;
        public string RuoLocation;
        public string LifeLocation;
        /// <summary>
        /// Derived from the classification text by ClassifcationFromString in the constructor.
        /// </summary>
        public restoreClassifcation restoreType;
        /// <summary>
        /// Defaults from the classification when the manifest gives no Recursive attribute; see the
        /// constructor.
        /// </summary>
        public bool Recursive;
        public bool ArchiveExclude;
        /// <summary>
        /// Stored exactly as passed; ArchiveManifest supplies "*.*" when the manifest has no
        /// FileFilter element.
        /// </summary>
        public string FileFilter;
        public bool CleanRestore;
        public bool OverwriteRestore;
        
        /// <summary>
        /// Null locations become empty strings, but fileFilter is kept as given; restore must not
        /// be null because ClassifcationFromString calls ToLower on it.
        /// </summary>
        public ArchiveDirectory(string dx, string duo, string oem, string ruo, string restore, string ls, string clean, string overwrite, string recursive, string archiveExclude, string fileFilter)
		{
			DxLocation = dx  ?? string.Empty;
			DuoLocation = duo ?? string.Empty;
            OemLocation = oem ?? string.Empty;
            RuoLocation = ruo ?? string.Empty;			
			LifeLocation = ls ?? string.Empty;
			restoreType = ClassifcationFromString(restore);
            FileFilter = fileFilter;
            
            CleanRestore = ConvertString(clean, false);
            OverwriteRestore = ConvertString(overwrite, true);
            // ArchiveManifest passes null when the Archive element has no Recursive attribute, so
            // the default applies: with Classification "logs" the type is log and Recursive is
            // true, while an unrecognised classification gives none and Recursive false.
            Recursive = ConvertString(recursive, restoreType != restoreClassifcation.none);
            ArchiveExclude = ConvertString(archiveExclude, false);
		}

		/// <summary>
		/// Work out the arcive folder name to use in the current hardware + software combination
		/// </summary>
		/// <param name="instrument"></param>
		/// <returns>The name of the subdirectory to use *or* an empty string</returns>
		public string MachineLocation(SettingsHelper.Instrument instrument)
		{
			// Every type other than PG400 gets DuoLocation; the Dx, Oem, Ruo and Life locations
			// are not consulted here.
			if (instrument.Type == SettingsHelper.InstrumentType.PG400)
				return string.Empty;	    // there are no PG400 archives
			return DuoLocation;
		}

        public static restoreClassifcation ClassifcationFromString(string restoreType)
        {
            // Lower-cases and then matches by prefix, so "Settings" and "settingsFiles" both give
            // settings, "DataStore" gives data, and an empty string gives none.
            restoreType = restoreType.ToLower();
            if (restoreType.StartsWith("data"))
                return restoreClassifcation.data;
            else if (restoreType.StartsWith("log"))
                return restoreClassifcation.log;
            else if (restoreType.StartsWith("setting"))
                return restoreClassifcation.settings;
            else return restoreClassifcation.none;
        }
	}

	/// <summary>
	/// This class holds the filters throws the registry
	/// </summary>
    public class RestoreRegistry
	{
        /// <summary>
        /// Holds the default pass filter and the LifeSaver-specific filter; FilterLocation picks
        /// between them per instrument.
        /// </summary>
        public Filters filterFile;
        public restoreClassifcation restoreType;
        
		public RestoreRegistry(string filter, string lifeFilter, string classification)
		{
            filterFile = new Filters(filter, lifeFilter);
			restoreType = ClassifcationFromString(classification);
		}

        /// <summary>
        /// Same prefix mapping as ArchiveDirectory.ClassifcationFromString: "data", "log" or
        /// "setting" prefixes, otherwise none.
        /// </summary>
        public static restoreClassifcation ClassifcationFromString(string restoreType)
        {
            restoreType = restoreType.ToLower();
            if (restoreType.StartsWith("data"))
                return restoreClassifcation.data;
            else if (restoreType.StartsWith("log"))
                return restoreClassifcation.log;
            else if (restoreType.StartsWith("setting"))
                return restoreClassifcation.settings;
            else return restoreClassifcation.none;
        }
	}

	/// <summary>
	/// this class checks the software version of the image against the current workstation.
	/// </summary>
	/// <remarks>
	/// it reads a list of  image keeps and duo keep files from the manifest file. The default configuration
	/// is to us all images
	/// </remarks>
    public class VersionChecker
	{
        private string dxImages;
        /// <summary>
        /// Comma-separated list of version fragments; checkImageVersion accepts an instrument whose
        /// version contains any one of them.
        /// </summary>
        private string duoImages;
        /// <summary>
        /// Set to the current machine's version text by checkMachine only; checkBackup leaves it
        /// unchanged.
        /// </summary>
        public string mErr;
        public VersionChecker(string dx, string duo)
        {
            dxImages = dx;
            duoImages = duo;
        }
		/// <summary>
		/// read the filetype and version from the registry based on archiveArea, and then
		/// use that to check the backup files to be kept
		/// </summary>
		/// <param name="archiveArea"></param>
		/// <returns></returns>
		public bool checkBackup(string archiveArea)
        {
			// Reads the instrument record saved for the given archive area rather than the live
			// machine, so a backup is judged by the version it was taken from.
			SettingsHelper.Instrument instrument = SettingsHelper.Instrument.GetArchivedInstrument(archiveArea);
			return checkImageVersion(instrument);
        }

		/// <summary>
		/// read the filetype and the version from the machine's registry, then use that to
		/// select which images to archive
		/// </summary>
		/// <returns></returns>
		public bool checkMachine()
		{
			SettingsHelper.Instrument currentMachine = SettingsHelper.Instrument.GetInstrument();
            mErr = currentMachine.Version;
			return checkImageVersion(currentMachine);
		}


		/// <summary>
		/// Shared by checkBackup and checkMachine so both judge a version by the same rule.
		/// </summary>
		private bool checkImageVersion(SettingsHelper.Instrument instrument)
		{
			if (instrument.Type == SettingsHelper.InstrumentType.PG400)
				return false;	// we don't archive PG400s

			// Strips quotes, CR, LF, tab and space from both ends, so a stored value of
			// "\"2.1.4\"\r\n" becomes 2.1.4 before matching.
			string backupIssue = instrument.Version.Trim("\"\r\t\n ".ToCharArray());
			char[] delimiters = {','};
			// Uses a substring test, so keeper "2.1" matches version "2.1.4" and also "12.1"; an
			// entry that trims to empty matches every version.
			foreach (string keeper in duoImages.Split(delimiters))
			{
				if (backupIssue.Contains(keeper.Trim()))
					return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Classification indicates what type of values are stored in the archive
	/// </summary>
    public enum restoreClassifcation { data, log, settings, none };

	/// <summary>
	///  this class holds the files and  filter for an archive file based on the types 
	/// </summary>
    public class RestoreFile
	{
        public string DxLocation;
        public string DuoLocation;
        public string OemLocation;
        public string RuoLocation;
        public string LifeLocation;
		
        public string PassFilter;
        public string LifeFilter;
        /// <summary>
        /// Set only by the eight-argument constructor; the seven-argument one leaves it null.
        /// </summary>
        public string instrumentFilter; 
  
        public RestoreFile(string dx, string duo, string oem, string ruo, string life, string filter, string lifeFilter)
		{
			// Values are stored as given, with no empty-string substitution for nulls as
			// ArchiveDirectory does.
			DxLocation = dx;
			DuoLocation = duo;
            OemLocation = oem;
            RuoLocation = ruo;
			LifeLocation = life;
			PassFilter = filter;
			LifeFilter = lifeFilter;
		}

        public RestoreFile(string dx, string duo, string oem, string ruo, string life, string filter, string lifeFilter, string instFilter)
			: this(dx,duo, oem, ruo, life,  filter,lifeFilter)
		{
			instrumentFilter = instFilter;
		}

		/// <summary>
		/// Work out the arcive folder name to use in the current hardware + software combination.
		/// </summary>
		/// <param name="instrument"></param>
		/// <returns>The name of the subdirectory to use *or* an empty string</returns>
		public string MachineLocation(SettingsHelper.Instrument instrument)
		{
			// Like ArchiveDirectory.MachineLocation, every non-PG400 type gets DuoLocation.
			if (instrument.Type == SettingsHelper.InstrumentType.PG400)
				return string.Empty;	// there are no PG400 archives
			return DuoLocation;
		}

		/// <summary>
		/// get the filter for a particularly instrument.
		/// </summary>
		/// <remarks>
		/// this only has the lifesaver filter to deal with differences between instruments
		/// </remarks>
		/// <param name="instrument"></param>
		/// <returns></returns>
		public string FilterLocation(SettingsHelper.Instrument instrument)
		{
			// Only LifeSaver gets LifeFilter; every other type, PG400 included, gets PassFilter.
			if (instrument.Type == SettingsHelper.InstrumentType.LifeSaver)
				return LifeFilter;
			return PassFilter;
		}
	}

	/// <summary>
	/// this class contains filters to differentiate between instruments (lifeSaver != everything else)
	/// </summary>
	public class Filters
	{
		public string PassFilter;
		public string LifeFilter;

		public Filters(string defaultFilter, string lifeFilter)
		{
			PassFilter = defaultFilter;
			LifeFilter = lifeFilter;
		}
		
		/// <summary>
		/// work out which file pattern to use in the machine.
		/// </summary>
		/// <param name="instrument"></param>
		/// <returns></returns>
		public string FilterLocation(SettingsHelper.Instrument instrument)
		{
			// Same choice as RestoreFile.FilterLocation: LifeFilter for LifeSaver, PassFilter for
			// everything else.
			if (instrument.Type == SettingsHelper.InstrumentType.LifeSaver)
				return LifeFilter;
			return PassFilter;
		}
	}
	#endregion classes

	/// <summary>
	/// Falls back to defaultValue only when the child element is missing; a present but empty
	/// element yields an empty string, not the default.
	/// </summary>
	private static string GetStringWithDefault(XElement element, string name, string defaultValue)
	{
		XElement child = element.Element(name);
		if (child == null)
			return defaultValue;

		char[] invalidPathChars = Path.GetInvalidPathChars();

		// Removes characters that Path.GetInvalidPathChars reports from both ends of the element
		// text.
		return child.Value.Trim(invalidPathChars);
	}

	/// <summary>
	/// Returns defaultValue when either the element or the attribute is missing, since casting a
	/// missing XAttribute to string gives null.
	/// </summary>
	private static string GetAttributeWithDefault(XElement element, string nodeName, string attribute, string defaultValue)
	{
		XElement child = element.Element(nodeName);
		if (child == null)
			return defaultValue;

		string value = (string) child.Attribute(attribute) ?? defaultValue;

		// if default gives us a null then return that - so we can us default vs nothing specified
		if (value == null)
			return null;
		// Only an attribute value or a non-null default reaches here, so Trim cannot meet null.
		return value.Trim();
	}

	/// <summary>
	/// parse the Manifest file to fill the arch archive directories var with
	/// associations to duo and ls file lcoations as well as create  a duoKeepers fillter and
	/// a registryFilter vat to sellect  registry files
	/// </summary>
    public static bool ArchiveManifest(string manifestFile, ref ArchiveDirectory[] directories, ref RestoreFile[] restoreFiles, ref RestoreRegistry[] registryFilter, ref string manifestInfo, ref VersionChecker versionsSupported)
	{
        // Stays true unless an unknown element is met or an exception is caught; each element is
        // still processed after an unknown one.
        bool ok = true;
        // Reset first so early returns and errors leave these two empty; registryFilter and
        // versionsSupported are not reset and keep the caller's values in those cases.
        directories = new ArchiveDirectory[0];
		restoreFiles = new RestoreFile[0];
		StringBuilder info = new StringBuilder();
		string manifest = manifestFile.Trim();
        List<ArchiveDirectory> directoryList = new List<ArchiveDirectory>();
        List<RestoreFile> restoreList = new List<RestoreFile>();
        List<RestoreRegistry> registryList = new List<RestoreRegistry>();
        // These early returns give only a short message, without the host and file header the log
        // otherwise starts with.
        if ( String.IsNullOrEmpty(manifest))
		{
            manifestInfo = "Manifest File not defined";
            return false;
		}
		if ( !File.Exists(manifest))
		{
			manifestInfo = "Manifest File does not exist";
			return false;
		}

		info.AppendFormat("\r\nSystem {0}", Dns.GetHostName().ToUpper());
        info.AppendFormat("\r\nManifest File: {0}.\r\nArchive File {1}.", manifest, DateTime.Now);

		// Folder of the manifest's full path, made current once the XML has loaded so later
		// relative paths resolve beside the manifest.
		string oldDir = Path.GetDirectoryName(Path.GetFullPath(manifest));
		try
		{
            char[] invalidPathChars = Path.GetInvalidPathChars();
			XDocument reader = XDocument.Load(manifest);
            // Changes the current directory for the whole process, not just this call, and it is
            // not restored afterwards.
            Directory.SetCurrentDirectory(oldDir);
            // If the root is not named ArchiveManifest, Element returns null and the resulting
            // exception is caught by the general handler, which logs its message and stack trace.
            foreach (XElement currentTest in reader.Element("ArchiveManifest").Elements())
			{
				string testElement = currentTest.Name.LocalName;
                if (testElement.Equals("ArchiveDirectory"))
                {
                    // The Default child supplies the fallback for every location and for
                    // Classification, so one value can fill all of them.
                    string defaultDir = GetStringWithDefault(currentTest, "Default", string.Empty);

                    string duoKeepFilter = GetStringWithDefault(currentTest, "DuoLocation", defaultDir);
                    string dxKeepFilter = GetStringWithDefault(currentTest, "DxLocation", defaultDir);
                    string oemKeepFilter = GetStringWithDefault(currentTest, "OemLocation", defaultDir);
                    string ruoKeepFilter = GetStringWithDefault(currentTest, "RuoLocation", defaultDir);
					
					
                    string lsKeepFilter = GetStringWithDefault(currentTest, "LsLocation", defaultDir);
                    string filter = GetStringWithDefault(currentTest, "FileFilter", "*.*");

                    // Falls back to the Default text, so an element with Default "data" and no
                    // Classification is classified as data.
                    string restore = GetStringWithDefault(currentTest, "Classification", defaultDir);
                    string clean = GetAttributeWithDefault(currentTest, "Restore", "Clean", "false");
                    string overwrite = GetAttributeWithDefault(currentTest, "Restore", "Overwrite", "true");
                    // A null default lets ArchiveDirectory tell "not specified" apart from an
                    // explicit false and derive Recursive from the classification.
                    string recursive = GetAttributeWithDefault(currentTest, "Archive", "Recursive", null);
                    string archiveExclude = GetAttributeWithDefault(currentTest, "Archive", "Exclude", "false");
                    directoryList.Add(new ArchiveDirectory(dxKeepFilter, duoKeepFilter, oemKeepFilter, ruoKeepFilter,
                                                            restore, lsKeepFilter, clean, overwrite, recursive, archiveExclude, filter));
                    info.AppendFormat("Directory: {0}/{1} class:{2}\r\n", dxKeepFilter, duoKeepFilter, restore);
                }
                else if (testElement.Equals("RestoreSettings"))
                {
                    // RestoreSettings elements use the same Default fallback as ArchiveDirectory
                    // but build RestoreFile entries with an instrument filter.
                    string defaultDir = GetStringWithDefault(currentTest, "Default", string.Empty);

                    string duoKeepFilter = GetStringWithDefault(currentTest, "DuoLocation", defaultDir);
                    string dxKeepFilter = GetStringWithDefault(currentTest, "DxLocation", defaultDir);
                    string oemKeepFilter = GetStringWithDefault(currentTest, "OemLocation", defaultDir);
                    string ruoKeepFilter = GetStringWithDefault(currentTest, "RuoLocation", defaultDir);


                    string lsKeepFilter = GetStringWithDefault(currentTest, "LsLocation", defaultDir);

                    string passFilter = GetStringWithDefault(currentTest, "PassFilter", defaultDir);
                    // A LifeSaver uses the same pattern as other instruments unless an LsFilter
                    // element overrides it.
                    string lsFilter = GetStringWithDefault(currentTest, "LsFilter", passFilter);
                    string instrumentFilter = GetStringWithDefault(currentTest, "InstrumentFilter", defaultDir);

                    restoreList.Add(new RestoreFile(dxKeepFilter, duoKeepFilter,
                                            oemKeepFilter, ruoKeepFilter, lsKeepFilter, passFilter, lsFilter, instrumentFilter));

                    info.AppendFormat("Setting File: {0}/{1} filter {2}\r\n", dxKeepFilter, duoKeepFilter, passFilter);
                }
				else if ( testElement.Equals("RestoreRegistry")) 
				{
					// PassFilter is required here: a missing element throws, and the general
					// handler then discards every entry parsed so far.
					string passFilter = currentTest.Element("PassFilter").Value.Trim(invalidPathChars);
					string lsFilter = GetStringWithDefault(currentTest, "LsFilter", passFilter);
					// A registry filter without Classification is treated as settings.
					string classification = GetStringWithDefault(currentTest, "Classification", "settings");
                    registryList.Add(new RestoreRegistry(passFilter, lsFilter, classification));
                    info.AppendFormat("Registry Filter: {0} ({1}) \r\n", passFilter, lsFilter);
				}
                 else if (testElement.Equals("VersionSupport"))
                 {
                     string dxImageList = GetStringWithDefault(currentTest, "DxImage", string.Empty);
                     string duoImageList = GetStringWithDefault(currentTest, "DuoImage", string.Empty);
                     // A later VersionSupport element replaces any checker built from an earlier
                     // one.
                     versionsSupported = new VersionChecker(dxImageList, duoImageList);
                 }
				else
				{
					// Unknown elements are logged and make the result false, but parsing continues
					// with the next element.
					info.AppendFormat("Manifest Error: Unknown Test {0}\r\n",testElement);
					ok = false;
				}
			}
            // Arrays are published only after the whole loop succeeds; any exception leaves
            // directories and restoreFiles empty and registryFilter at the caller's value.
            directories = directoryList.ToArray();
			restoreFiles = restoreList.ToArray();
			registryFilter = registryList.ToArray();
        }
		catch ( XmlException ex)
		{
            // Raised by XDocument.Load for malformed XML, before the current directory is changed.
            info.AppendFormat("Manifest File has an XML issue: {0}.\r\n", ex.Message);
            ok = false;
		}
        catch (Exception ex)
        {
            info.Append(ex.Message + "\r\n" + ex.StackTrace);
            ok = false;
        }

		// Reached on every path past the file checks, so the caller always gets the log even when
		// ok is false.
		manifestInfo = info.ToString();
        return ok;
	}


	/// <summary>
	/// parse the Manifest file to do tests of settings. This is a diagnostic tool
	/// </summary>
    public static string CheckManifest(string manifestFile, bool repair)
	{
        // Reassigned by every recognised test before use, so one test's mode never carries into
        // the next.
        bool update = false;
		StringBuilder info = new StringBuilder();
		string manifest = manifestFile.Trim();
		if ( String.IsNullOrEmpty(manifest))
            return "Manifest File not defined";
		// Path.GetFullPath in the message can throw on a malformed name; the catch turns any such
		// exception into a readable message.
		try
		{
			if ( !File.Exists(manifest))
				return String.Format("Manifest File {0} does not exist", Path.GetFullPath(manifest));
		}
		catch
		{
			return string.Format("Manifest File Name {0} is not a valid filename", manifest);
		}
	 
		info.AppendFormat("\r\nSystem {0}", Dns.GetHostName());
        // Argument {2} is the mode word and {1} the start time, so the order of the arguments
        // differs from the order in the text.
        info.AppendFormat("\r\nManifest File: {0}.\r\n{2} started at {1}.\r\n", manifest, DateTime.Now, repair ? "Replacement" : "Test");
		int successCount = 0;
        int failCount = 0;
        // Remembers where the header ends so the summary, known only after every test has run, can
        // be inserted above the per-test lines.
        int insertPoint = info.Length;
        try
		{
			// Strips CR, LF, quotes, spaces and tabs from both ends of each path read from the
			// manifest.
			char[] delimiters = "\r\n\" \t".ToCharArray();
            XDocument reader = XDocument.Load(manifest);
            Directory.SetCurrentDirectory(Path.GetDirectoryName(Path.GetFullPath(manifest)));
			foreach (XElement currentTest in reader.Element("ManifestList").Elements())
			{
                info.AppendLine();
				string testElement = currentTest.Name.LocalName;
				// The CheckOnly variants always compare; the Gold variants write values only when
				// repair is true.
				if ( testElement == "GoldRegistryTest" || testElement == "RegistryCheckOnly")
				{
					string registryGoldFile = currentTest.Element("GoldValues").Value.Trim(delimiters);
					string registryPassFile = currentTest.Element("PassFilter").Value.Trim(delimiters);
					if ( testElement == "RegistryCheckOnly")
					{
						info.AppendFormat("{0} Registry with values in {1} if in pass filter file {2}.\r\n", "Only Compare",registryGoldFile, registryPassFile);
						update = false;
					}
					else
					{
						info.AppendFormat("{0} Registry with values in {1} if in pass filter file {2}.\r\n", repair ? "Update" : "Compare",registryGoldFile, registryPassFile);
						update = repair;
					}
					
                    // Only a pass or fail is returned here, so this method adds no problem text to
                    // the log for a failed registry test.
                    if (GoldCheck.CompareRegistry(registryGoldFile, registryPassFile,  update))
					{
                        successCount++;
                        info.AppendLine("All Ok");  
					}
                    else
                        failCount++;
				}
				else if ( testElement == "GoldFileTest" || testElement == "FileCheckOnly" )
				{
					string goldSettings = currentTest.Element("GoldValues").Value.Trim(delimiters);
					string passFilter = currentTest.Element("PassFilter").Value.Trim(delimiters);
					string settingsFile = currentTest.Element("SystemFile").Value.Trim(delimiters);
					if ( testElement == "FileCheckOnly")
					{
						info.AppendFormat("{0} Settings File {1} with values in {2} if in pass filter file {3}.\r\n", "Only Compare",settingsFile, goldSettings, passFilter);
						update = false;
					}
					else
					{
						info.AppendFormat("{0} Settings File {1} with values in {2} if in pass filter file {3}.\r\n", repair ? "Update" : "Compare",settingsFile,goldSettings, passFilter);
						update = repair;
					}
                    // An empty or null result means every value matched; any other text is
                    // appended as the problem report.
                    string problems = SettingsHelper.checkAllSettings(goldSettings, settingsFile, passFilter, update);
                    if (string.IsNullOrEmpty(problems))
					{
                        successCount++;
                        info.AppendLine("All Ok");  
					}
                    else
                    {
                        failCount++;
                        info.AppendLine(problems);
                    }
				}
				else if ( testElement == "GoldXmlFileCheck" || testElement == "XmlFileCheckOnly")
				{
					string goldSettings = currentTest.Element("GoldValues").Value.Trim(delimiters);
					string passFilter = currentTest.Element("PassFilter").Value.Trim(delimiters);
					string settingsFile = currentTest.Element("SystemFile").Value.Trim(delimiters);
					
					// InstrumentFilter is optional and becomes an empty string when absent.
					XElement filterElement = currentTest.Element("InstrumentFilter");
					string instFilter = string.Empty;
					if ( filterElement != null)
						instFilter = filterElement.Value.Trim(delimiters);

					if ( testElement == "XmlFileCheckOnly")
					{
						info.AppendFormat("{0} XML Settings File {1} with values in {2} if in pass filter file {3}.\r\n", "Only Compare",settingsFile, goldSettings, passFilter);
						update = false;
					}
					else
					{
						info.AppendFormat("{0} XML Settings File {1} with values in {2} if in pass filter file {3}.\r\n", repair ? "Update" : "Compare",settingsFile,goldSettings, passFilter);
						update = repair;
					}
					string problems = SettingsHelper.checkXmlSettings(goldSettings, settingsFile, passFilter, instFilter, update, false);
					if (string.IsNullOrEmpty(problems))
					{
					    successCount++;
                        info.AppendLine("All Ok"); 
					}
					else
                    {
                        failCount++;
                        info.AppendLine(problems);
                    }
				}
                else
				{
					// Unknown tests are logged but not counted as failures, so the summary can
					// still report that every test succeeded.
					info.AppendLine("Manifest Error: Unknown Test " + testElement);
				}
			}
            // With three passes and no failures the inserted line reads "All 3 Tests Succeeded";
            // with two passes and one failure it reads "Tests 2 Succeeded  1 Failed".
            if (failCount == 0)
                info.Insert(insertPoint, string.Format("All {0} Tests Succeeded\r\n", successCount));
            else
                info.Insert(insertPoint, string.Format("Tests {0} Succeeded  {1} Failed\r\n", successCount, failCount));
            
        }
		catch ( XmlException ex)
		{
            info.AppendFormat("Manifest File has an XML issue: {0}.\r\n", ex.Message);
            // No counts are inserted on this path; results already logged for earlier tests stay
            // below the warning line.
            info.Insert(insertPoint, "Not all test run due to Manifest File issue.\r\n");
		}
        catch (Exception ex)
        {
            info.Append(ex.Message + "\r\n" + ex.StackTrace);
            info.Insert(insertPoint, "Not all test run due to Error.\r\n");
        }

        // Always returns the log text; this method reports failures only as text, never through an
        // exception or return code.
        return info.ToString();
	}
}
}
