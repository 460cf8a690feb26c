/*
 * Backs up, compares and restores instrument configuration kept in the Windows registry and in
 * INI-style and XML settings files. Registry keys are named in bracketed .reg text form such as
 * [HKEY_LOCAL_MACHINE\...], and ConvertFile turns such text into a map from section header to
 * name/value pairs. saveRegistry, backupSettings and WriteFile produce that map, and
 * restoreRegistry and checkAllSettings consume it. Value names and string values are wrapped in
 * double quotes, and full registry dumps also carry dword: and hex: prefixes, so
 * WriteRegistryValue can strip the quotes and pick the value kind when text is written back. The
 * gold-file checks return comma-separated report rows under a fixed header, or an empty string
 * when nothing differs, and in update mode they also rewrite the settings file.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.IO;
using System.Xml.Linq;
using System.Xml.XPath;

namespace ArchiveUtilities
{
    /// <summary>
    /// Has no fields beyond constants, so nothing carries over between calls: each method opens,
    /// reads and closes its own files and registry keys.
    /// </summary>
    public class SettingsHelper
    {
        /// <summary>
        /// Result of instrument detection. Because the constructor is private, instances come only
        /// from the three factory methods below, and each sets the type code and version once;
        /// nothing in the class changes them afterwards.
        /// </summary>
        public class Instrument
        {
            /// <summary>
            /// The type codes double as indexes into machineNames, so TypeName works only for 0, 1
            /// and 2, which are the only codes the factories set.
            /// </summary>
            public const Int32 Unknown = 0;
            public const Int32 DigitalAnalyzer = 1;
            public const Int32 PrepStation = 2;
            Int32 instrumentType = 0;
            /// <summary>
            /// For example, Type 2 gives "Prep Station" and Type 0 gives "Unknown Instrument".
            /// </summary>
            public String TypeName { get { return machineNames[instrumentType]; } }
            public Boolean isPrep { get { return instrumentType == PrepStation; } }
            public Boolean isDigitalAnalyzer { get { return instrumentType == DigitalAnalyzer; } }
            public Int32 Type { get { return instrumentType; } }

            public String Version { get { return version; } }
            /// <summary>
            /// Holds ImageVersion exactly as read, so it keeps the surrounding double quotes that
            /// both ReadRegistryValues and ConvertFile leave on values; it stays empty when the
            /// marker is absent.
            /// </summary>
            String version = String.Empty;
            String[] machineNames = new String[]{"Unknown Instrument", "Digital Analyzer", "Prep Station"};

            private Instrument()
            { }

            /// <summary>
            /// Returns an Unknown instrument with an empty version without touching the registry.
            /// </summary>
            public static Instrument GetDefault()
            {
                return new Instrument()
                {
                    instrumentType = Unknown,
                     version = String.Empty
                };
            }

            /// <summary>
            /// Detects the machine from the live registry. ImageVersion under the TalviTo key gives
            /// the version, a ScannerID string under DAKey marks a Digital Analyzer, and otherwise
            /// a RobotID string under PSKey marks a Prep Station.
            /// </summary>
            public static Instrument GetInstrument()
            {
                String version = String.Empty;
                Int32 machine = Unknown;
                // Names are looked up with their quotes because ReadRegistryValues returns quoted
                // names. Only string-typed values are visible, so a marker stored as a DWORD does
                // not count.
                var registryEntries = ReadRegistryValues("[HKEY_LOCAL_MACHINE\\SOFTWARE\\TalviTo]");
                if (registryEntries != null && registryEntries.ContainsKey("\"ImageVersion\""))
                    version = registryEntries["\"ImageVersion\""];

                // The Prep Station check below runs whenever the Digital Analyzer key is missing
                // or lacks ScannerID, so a machine with both markers is reported as a Digital
                // Analyzer.
                registryEntries = ReadRegistryValues(DAKey);
                if (registryEntries != null && registryEntries.ContainsKey("\"ScannerID\""))
                {
                    machine = DigitalAnalyzer;
                }
                else
                {
                    // PSKey names its path without WOW6432Node, while DAKey includes it.
                    registryEntries = ReadRegistryValues(PSKey);
                    if (registryEntries != null)
                        if (registryEntries.ContainsKey("\"RobotID\""))
                        {
                            machine = PrepStation;
                        }
                }

                return new Instrument()
                {
                    version = version,
                    instrumentType = machine
                };
            }

            /// <summary>
            /// Reads the same markers from savedRegistry.reg in an archive folder, under the
            /// WOW6432Node tree that saveRegistry writes. Here the Prep Station section is checked
            /// only when the Digital Analyzer section is absent altogether. The archive file must
            /// exist, because ConvertFile opens it without a check.
            /// </summary>
            public static Instrument GetArchivedInstrument(String archiveLocation)
            {
                String version = String.Empty;
                Int32 machine = Unknown;
                // Section lookups below ignore case because of ConvertFile's comparer, but value
                // names such as "ScannerID" must match exactly, quotes included.
                var registryEntries = ConvertFile(archiveLocation + "\\savedRegistry.reg");
                Dictionary<String, String> subKeys;

                if (registryEntries.ContainsKey("[HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\TalviTo]"))
                {
                    subKeys = registryEntries["[HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\TalviTo]"];
                    if (subKeys.ContainsKey("\"ImageVersion\""))
                        version = subKeys["\"ImageVersion\""];
                }

                if (registryEntries.ContainsKey("[HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\TalviTo\\nCounter\\DigitalAnalyzer\\Configuration2\\Settings]"))
                {
                    subKeys = registryEntries["[HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\TalviTo\\nCounter\\DigitalAnalyzer\\Configuration2\\Settings]"];
                    if (subKeys.ContainsKey("\"ScannerID\""))
                        machine = DigitalAnalyzer;
                }
                else
                    if (registryEntries.ContainsKey("[HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\TalviTo\\nCounter Prep Station\\Configuration\\InternalFlags]"))
                    {
                        subKeys = registryEntries["[HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\TalviTo\\nCounter Prep Station\\Configuration\\InternalFlags]"];
                        if (subKeys.ContainsKey("\"RobotID\""))
                            machine = PrepStation;
                    }

                return new Instrument()
                {
                    version = version,
                    instrumentType = machine
                };
            }
        }

        /// <summary>
        /// Instrument kinds that Instrument.Type is compared with but never detects here; their
        /// codes lie outside Instrument's 0 to 2.
        /// </summary>
        public static class InstrumentType
        {
            public const Int32 PG400 = 3;
            public const Int32 LifeSaver = 4;
        }

        /// <summary>
        /// Both marker keys are kept in the bracketed .reg form that ReadRegistryValues parses.
        /// </summary>
        private const String PSKey = "[HKEY_LOCAL_MACHINE\\SOFTWARE\\TalviTo\\nCounter Prep Station\\Configuration\\InternalFlags]";
        private const String DAKey = "[HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\TalviTo\\nCounter\\DigitalAnalyzer\\Configuration2\\Settings]";

        /// <summary>
        /// Reports the pass-filter names of one group that were not met in the settings file, since
        /// checkAllSettings removes each name from filterGroup as it sees it. In update mode each
        /// name the gold group holds is written as name=gold value; the line lands after the
        /// group's last line and any blank or comment lines before the next header. Names the gold
        /// group lacks are only reported. Does nothing when filterGroup is null or empty.
        /// filterGroup is null whenever archiveGroup is, so a null archiveGroup is never read.
        /// </summary>
        private static void AddRemaining(Boolean update, TextWriter outputFile, StringBuilder sb, Dictionary<String, String> archiveGroup, Dictionary<String, String> filterGroup, String groupName)
        {
            if (filterGroup != null && filterGroup.Count > 0)
            {
                foreach (var pair in filterGroup)
                {
                    if (archiveGroup.ContainsKey(pair.Key))
                    {
                        if (update)
                        {
                            // The written value comes from ConvertFile, so doubled backslashes in
                            // the gold file come out single.
                            sb.AppendFormat("\r\n{0}, {1}, Added with value, {2}", groupName, pair.Key, archiveGroup[pair.Key]);
                            if (update)
                            {
                                outputFile.WriteLine("{0}={1}", pair.Key, archiveGroup[pair.Key]);
                            }
                        }
                        else
                            sb.AppendFormat("\r\n{0},{1},Missing from Settings File,{2}", groupName, pair.Key, archiveGroup[pair.Key]);
                    }
                    else
                        sb.AppendFormat("\r\n{0},{1},In Filter but missing from Gold File and Settings", groupName, pair.Key);
                }
            }
        }

        /// <summary>
        /// Opens a key named in bracketed .reg form under HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER
        /// and returns its string-typed values, with each name and value wrapped in double quotes
        /// to match the keys ConvertFile reads from .reg text. Returns null when the root is
        /// neither of these or the key cannot be opened, and an empty dictionary when the key has
        /// no string values; DWORD, binary and other kinds are left out.
        /// </summary>
        public static Dictionary<String, String> ReadRegistryValues(String registryKey)
        {
            String keyString = String.Empty;
            RegistryKey keyPointer = null;
            if (registryKey.StartsWith("[HKEY_LOCAL_MACHINE\\"))
            {
                // "[HKEY_LOCAL_MACHINE\" is 20 characters, and one more is dropped for the closing
                // bracket. So "[HKEY_LOCAL_MACHINE\SOFTWARE\TalviTo]" (37 characters) gives
                // Substring(20, 16), which is "SOFTWARE\TalviTo".
                keyString = registryKey.Substring(20, registryKey.Length - 21);
                keyPointer = Registry.LocalMachine.OpenSubKey(keyString);
            }
            else if (registryKey.StartsWith("[HKEY_CURRENT_USER\\"))
            {
                // Same cut with the 19-character "[HKEY_CURRENT_USER\" prefix.
                keyString = registryKey.Substring(19, registryKey.Length - 20);
                keyPointer = Registry.CurrentUser.OpenSubKey(keyString);
            }

            if (keyPointer == null)
                return null;

            String[] keyNames = keyPointer.GetValueNames();
            Dictionary<String, String> returnValue = new Dictionary<String, String>();
            foreach (String valueName in keyNames)
            {
                if (keyPointer.GetValueKind(valueName) == RegistryValueKind.String)
                    returnValue.Add("\"" + valueName + "\"", "\"" + keyPointer.GetValue(valueName).ToString() + "\"");
            }

            keyPointer.Close();

            return returnValue;
        }

        /// <summary>
        /// Writes one value parsed from .reg text, creating the key when it does not exist. A
        /// "dword:" prefix gives a DWORD parsed as hexadecimal, "hex:" gives a binary value of
        /// comma-separated hex bytes, and any other text is stored as a string. An unrecognised
        /// root returns without writing anything. DWORD or byte text that does not parse throws,
        /// and the key is closed either way.
        /// </summary>
        public static void WriteRegistryValue(String registryKey, String valueName, String value)
        {
            NumberStyles numStyle = NumberStyles.HexNumber;
            String keyString = String.Empty;
            RegistryKey keyPointer = null;
            // Get handle
            if (registryKey.StartsWith("[HKEY_LOCAL_MACHINE\\"))
            {
                keyString = registryKey.Substring(20, registryKey.Length - 21);
                keyPointer = Registry.LocalMachine.CreateSubKey(keyString);
            }
            else if (registryKey.StartsWith("[HKEY_CURRENT_USER\\"))
            {
                keyString = registryKey.Substring(19, registryKey.Length - 20);
                keyPointer = Registry.CurrentUser.CreateSubKey(keyString);
            }
            else
                return;

            // Every blank, line break, single quote and double quote is stripped from both ends,
            // so the quoted string value "\"C:\Data\"" is stored as C:\Data.
            char[] trimChars = " \r\n\t\"\'".ToCharArray();
            valueName = valueName.Trim(trimChars);
            value = value.Trim(trimChars);

            try
            {
                // See if works as dword
                if (value.StartsWith("dword:"))
                {
                    // For example, "dword:0000000A" leaves "0000000A", which parses as 10.
                    // HexNumber accepts no 0x prefix, and anything above FFFFFFFF fails TryParse
                    // and throws.
                    value = value.Substring(6);
                    UInt32 newValue;
                    if (UInt32.TryParse(value, numStyle, null, out newValue))
                        keyPointer.SetValue(valueName, newValue, RegistryValueKind.DWord);
                    else
                        throw new Exception("Invalid dword registry value (" + keyPointer.ToString() + "\\" + valueName + ")");
                }
                else if (value.StartsWith("hex:"))
                {
                    value = value.Substring(4);
                    Byte[] newValue;
                    // An empty list after "hex:" gives a zero-length array, which is the form
                    // BinaryKeyToRegString produces for empty data. Each element must be a hex
                    // byte: "hex:0a,ff" gives {10, 255}, and an empty element, such as one left by
                    // a trailing comma, throws.
                    String[] aSplit = value.Length == 0 ? new String[0] : value.Split(',');
                    newValue = new Byte[aSplit.Length];
                    for (int i = 0; i < aSplit.Length; i++)
                        if (!Byte.TryParse(aSplit[i], numStyle, null, out newValue[i]))
                            throw new Exception("Invalid binary registry value (" + keyPointer.ToString() + "\\" + valueName + ")");

                    keyPointer.SetValue(valueName, newValue, RegistryValueKind.Binary);
                }
                else
                {
                    // Text without a recognised prefix is stored as a REG_SZ string.
                    keyPointer.SetValue(valueName, value);
                }
            }
            finally
            {
                keyPointer.Close();
            }
        }

        /// <summary>
        /// Parses .reg or INI-style text into dictionaries keyed by section header. Header lookups
        /// ignore case through CurrentCultureIgnoreCase, but names inside a section are compared
        /// exactly. A header repeated in the file merges into one section, and when a name repeats
        /// within a section the first value is kept. Lines before the first header, lines starting
        /// with ";" and lines without "=" are skipped. A missing file throws from File.OpenRead.
        /// </summary>
        public static Dictionary<String, Dictionary<String, String>> ConvertFile(String path)
        {
            TextReader fileReader = null;
            Dictionary<String, Dictionary<String, String>> returnVal = new Dictionary<String, Dictionary<String, String>>(StringComparer.CurrentCultureIgnoreCase);

            try
            {
                fileReader = new StreamReader(File.OpenRead(path));
                Dictionary<String, String> currentSettings = null;
                String lineString;
                while (null != (lineString = fileReader.ReadLine()))
                {
                    // Lines are trimmed before all checks, so indented headers, comments and
                    // entries are recognised the same way.
                    lineString = lineString.Trim();
                    if (String.IsNullOrEmpty(lineString))
                        continue;

                    if (lineString.StartsWith(";"))
                        continue;

                    // A trailing backslash continues the line, as in .reg files. The next line is
                    // appended with its leading blanks removed, which rejoins the wrapped hex
                    // values written by BinaryKeyToRegString. On the last line it stays in the value.
                    if (lineString.EndsWith("\\") && fileReader.Peek() >= 0)
                        do
                        {
                            lineString = lineString.TrimEnd('\\');
                            lineString += fileReader.ReadLine().TrimStart();

                        } while (lineString.EndsWith("\\") && fileReader.Peek() >= 0);

                    // The whole trimmed line, brackets included, becomes the section name. This is
                    // the same form that ReadRegistryValues and WriteRegistryValue take.
                    if (lineString.StartsWith("["))
                    {
                        if (returnVal.ContainsKey(lineString))
                        {
                            currentSettings = returnVal[lineString];
                        }
                        else
                        {
                            currentSettings = new Dictionary<String, String>();
                            returnVal.Add(lineString, currentSettings);
                        }
                    }
                    else
                    {
                        if (currentSettings != null)
                        {
                            // The first "=" splits the name from the value, so the name keeps any
                            // blanks before it. For example, "\"A\" = 1" gives the name "\"A\" "
                            // and the value "1".
                            Int32 indexOfEqual = lineString.IndexOf('=');
                            if (indexOfEqual != -1)
                            {
                                // A line ending in "=" records the name with an empty value.
                                if (indexOfEqual == (lineString.Length - 1))
                                {
                                    String key = lineString.Substring(0, indexOfEqual);
                                    if (!currentSettings.ContainsKey(key))
                                        currentSettings.Add(key, String.Empty);
                                }
                                else
                                {
                                    String key = lineString.Substring(0, indexOfEqual);
                                    String value = lineString.Substring(indexOfEqual + 1).Trim();
                                    // Doubled backslashes collapse to one, undoing .reg escaping:
                                    // C:\\Data in the file becomes C:\Data.
                                    value = value.Replace("\\\\", "\\");
                                    if (!currentSettings.ContainsKey(key))
                                        currentSettings.Add(key, value);
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                if (fileReader != null)
                    fileReader.Close();
            }
            return returnVal;
        }

        /// <summary>
        /// Writes an optional "; comment" first line, then for each section in dictionary order a
        /// header line, one name=value line per entry and a blank line, replacing any existing
        /// file. Values are written as given with no backslash doubling, while ConvertFile
        /// collapses doubled backslashes when reading. A multi-line value from BinaryKeyToRegString
        /// goes out across lines with its trailing backslashes, which ConvertFile rejoins.
        /// </summary>
        public static void WriteFile(Dictionary<String, Dictionary<String, String>> settingsInfo, String comment, String fileName)
        {
            StreamWriter outFile = new StreamWriter(File.Create(fileName));

            if (!String.IsNullOrEmpty(comment))
                outFile.WriteLine("; {0}", comment);

            foreach (var key in settingsInfo)
            {
                outFile.WriteLine("{0}", key.Key);
                foreach (var setting in key.Value)
                    outFile.WriteLine("{0}={1}", setting.Key, setting.Value);

                outFile.WriteLine("");
            }

            outFile.Flush();
            outFile.Close();
        }

        /// <summary>
        /// Uses the template file only for its section headers and value names. For each section it
        /// reads the string values of that registry key and keeps the ones the template names, in
        /// the quoted form ReadRegistryValues gives. It then writes them to destinationPath under a
        /// comment line holding the host name and current time. A section whose key is missing or
        /// has no string values is left out. A section whose key has string values but none of the
        /// listed names is written as an empty header.
        /// </summary>
        public static void backupSettings(String templateFileName, String destinationPath)
        {
            List<String> errList = new List<String>();
            var settingsInfo = ConvertFile(templateFileName);
            Dictionary<String, Dictionary<String, String>> regInfo = new Dictionary<string, Dictionary<string, string>>();
            foreach (var key in settingsInfo)
            {
                // A null result, from a missing key or an unrecognised root, is treated as an
                // empty key.
                var nodeInfoFromReg = ReadRegistryValues(key.Key) ?? new Dictionary<String, String>();
                Dictionary<String, String> tempRegInfo = new Dictionary<string, string>();
                foreach (var settingKey in key.Value)
                {
                    if (nodeInfoFromReg.ContainsKey(settingKey.Key))
                        tempRegInfo.Add(settingKey.Key, nodeInfoFromReg[settingKey.Key]);
                    else
                        errList.Add(String.Format("{0} not found in {1}", settingKey.Key, key.Key));
                }
                if (nodeInfoFromReg.Count > 0)
                    regInfo.Add(key.Key, tempRegInfo);
            }

            String comment = String.Format("{0} Registry Storage, {1}", Dns.GetHostName(), DateTime.Now);
            WriteFile(regInfo, comment, destinationPath);
        }

        /// <summary>
        /// Reads a registry key and all its sub-keys, depth first, into the same section map
        /// ConvertFile produces: the key itself comes first, then each sub-key's tree in the order
        /// GetSubKeyNames returns. String values are quoted, DWORDs become "dword:" with eight
        /// upper-case hex digits, and binary values go through BinaryKeyToRegString, so
        /// WriteRegistryValue can read each one back. Other kinds are skipped. Returns null when
        /// the key cannot be opened.
        /// </summary>
        private static Dictionary<String, Dictionary<String, String>> getRegistryNode(String registryKey)
        {
            Dictionary<String, Dictionary<String, String>> returnVal = new Dictionary<String, Dictionary<String, String>>();
            String keyString = String.Empty;
            RegistryKey keyPointer = null;

            if (registryKey.StartsWith("[HKEY_LOCAL_MACHINE\\"))
            {
                keyString = registryKey.Substring(20, registryKey.Length - 21);
                keyPointer = Registry.LocalMachine.OpenSubKey(keyString);
            }
            else if (registryKey.StartsWith("[HKEY_CURRENT_USER\\"))
            {
                keyString = registryKey.Substring(19, registryKey.Length - 20);
                keyPointer = Registry.CurrentUser.OpenSubKey(keyString);
            }
            if (keyPointer == null)
                return null;

            String[] keyNames = keyPointer.GetValueNames();
            Dictionary<String, String> nodePairs = new Dictionary<String, String>();

            foreach (String valueName in keyNames)
            {
                RegistryValueKind valueKind = keyPointer.GetValueKind(valueName);

                switch (valueKind)
                {
                    case RegistryValueKind.String:
                        nodePairs.Add("\"" + valueName + "\"", "\"" + keyPointer.GetValue(valueName).ToString() + "\"");
                        break;
                    case RegistryValueKind.DWord:
                        // GetValueKind gives DWord, which is lower-cased to "dword", so the value
                        // 10 becomes "dword:0000000A".
                        nodePairs.Add("\"" + valueName + "\"", keyPointer.GetValueKind(valueName).ToString().ToLower() + ":" + Convert.ToUInt32(keyPointer.GetValue(valueName)).ToString("X8"));
                        break;
                    case RegistryValueKind.Binary:
                        nodePairs.Add("\"" + valueName + "\"", BinaryKeyToRegString(valueName, (Byte[])keyPointer.GetValue(valueName)));
                        break;
                }

            }
            // Sub-key names are read before Close because the handle cannot be used after it.
            String[] keySubNames = keyPointer.GetSubKeyNames();
            keyPointer.Close();
            returnVal.Add(registryKey, nodePairs);

            foreach (var subKeyName in keySubNames)
            {
                // The child's name goes in before the closing bracket, so
                // "[HKEY_LOCAL_MACHINE\SOFTWARE\A]" with sub-key "B" becomes
                // "[HKEY_LOCAL_MACHINE\SOFTWARE\A\B]".
                var trees = getRegistryNode(registryKey.Replace("]", "\\" + subKeyName + "]"));
                foreach (var pair in trees)
                {
                    returnVal.Add(pair.Key, pair.Value);
                }
            }

            return returnVal;
        }

        /// <summary>
        /// Formats bytes the way a .reg file does: upper-case two-digit hex values separated by
        /// commas, wrapped with a trailing backslash before column 80. It returns the text from
        /// "hex:" onward without the final comma. The line is laid out with the full quoted-name
        /// prefix so the wrapping falls where it would in a .reg file, and that prefix is cut off
        /// at the end.
        /// </summary>
        private static String BinaryKeyToRegString(String keyName, Byte[] bytes)
        {
            StringBuilder returnvalue = new StringBuilder();
            StringBuilder sb = new StringBuilder();

            // offset counts the name plus its two quotes and the "=", so cutting there leaves text
            // that starts at "hex:".
            Int32 offset = keyName.Length + 3;
            sb.AppendFormat("\"{0}\"=hex:", keyName);

            foreach (var b in bytes)
            {
                // Wraps when one more "XX," would reach column 80. With the name "Key", the first
                // line starts with the 10 characters "\"Key\"=hex:" and holds 23 bytes (79
                // characters plus the backslash). Later lines start with two blanks and hold 25
                // bytes each.
                if (sb.Length + 3 >= 80)
                {
                    sb.Append("\\");
                    returnvalue.AppendLine(sb.ToString());
                    sb = new StringBuilder();
                    sb.Append("  ");
                }
                sb.AppendFormat("{0},", b.ToString("X2"));
            }

            returnvalue.Append(sb.ToString());
            // The extra character for the trailing comma is dropped only when there are bytes, so
            // an empty array gives just "hex:".
            return returnvalue.ToString().Substring(offset, returnvalue.Length - (offset + (bytes.Length > 0 ? 1 : 0)));
        }

        /// <summary>
        /// Saves the whole WOW6432Node TalviTo tree, and also the NSRobo tree on a Prep Station.
        /// The file starts with a comment line holding the host name and time.
        /// </summary>
        public static void saveRegistry(String saveFileName, Instrument machine)
        {
            // getRegistryNode returns null when the TalviTo key is missing, so that key must exist
            // for the Add calls and for WriteFile.
            Dictionary<String, Dictionary<String, String>> regInfo = getRegistryNode("[HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\TalviTo]");
            if (machine.isPrep)
            {
                var nodeInfoFromReg = getRegistryNode("[HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\NSRobo]");
                // NSRobo sections are added after the TalviTo ones. The two roots differ, so Add
                // never meets a duplicate section name.
                if (nodeInfoFromReg != null)
                    foreach (var pair in nodeInfoFromReg)
                        regInfo.Add(pair.Key, pair.Value);
            }
            String comment = String.Format("{0} Registry Storage, {1}", Dns.GetHostName(), DateTime.Now);
            WriteFile(regInfo, comment, saveFileName);
        }

        /// <summary>
        /// Writes back values from a saved registry file, limited to what the pass filter names.
        /// Each filter section picks stored sections, each name in it picks a stored value, and the
        /// filter's own values are ignored. A header containing "*" is a wildcard matched against
        /// every stored section, while other headers are looked up directly, ignoring case. Only
        /// names present in both the filter section and the stored section are written, each
        /// through WriteRegistryValue with the stored dword:, hex: or quoted string text.
        /// </summary>
        public static void restoreRegistry(String storedFileName, String passFilterFileName)
        {
            Dictionary<String, Dictionary<String, String>> storedRegSettings = ConvertFile(storedFileName);
            var settingsInfo = ConvertFile(passFilterFileName);
            foreach (var storedKey in settingsInfo)
            {
                if (storedKey.Key.Contains("*"))
                {
                    // Backslash, dot and square brackets are escaped and each "*" becomes ".*".
                    // The pattern is not anchored and is case-sensitive. Because ".*" also spans
                    // backslashes, "[HKEY_LOCAL_MACHINE\SOFTWARE\A\*]" matches sections at every
                    // depth below A, such as "[HKEY_LOCAL_MACHINE\SOFTWARE\A\B\C]".
                    Regex searchPattern = new Regex(storedKey.Key
                        .Replace(@"\", @"\\")
                        .Replace(@".", @"\.")
                        .Replace(@"[", @"\[")
                        .Replace(@"]", @"\]")
                        .Replace(@"*", @".*"));

                    foreach (var key in storedRegSettings.Keys)
                    {
                        if (searchPattern.IsMatch(key))
                        {
                            var filteredNodeInfo = storedRegSettings[key];
                            foreach (var setting in storedKey.Value)
                            {
                                if (filteredNodeInfo.ContainsKey(setting.Key))
                                {
                                    // The value is written to the matched stored section name, not
                                    // to the filter pattern.
                                    WriteRegistryValue(key, setting.Key, filteredNodeInfo[setting.Key]);
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (storedRegSettings.ContainsKey(storedKey.Key))
                    {
                        var filteredNodeInfo = storedRegSettings[storedKey.Key];
                        foreach (var settingKey in storedKey.Value)
                        {
                            if (filteredNodeInfo.ContainsKey(settingKey.Key))
                            {
                                WriteRegistryValue(storedKey.Key, settingKey.Key, filteredNodeInfo[settingKey.Key]);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks an INI-style settings file line by line and checks the names the pass filter lists
        /// for each group against the gold file. It reports mismatches, names missing from either
        /// side, and filter groups the settings file lacks. With update set, every other line is
        /// copied to a temporary file: mismatched values are replaced by the gold value, missing
        /// filtered names and groups are added with gold values, and the temporary file then
        /// replaces the settings file. If an input file is absent, the first missing-file message
        /// is returned instead.
        /// </summary>
        public static String checkAllSettings(String goldValuesFileName, String instrumentSettingsFileName, String passFilterFileName, Boolean update)
        {
            TextReader fileReader = null;
            TextWriter outputFile = null;
            // Each report row is appended with a leading line break as comma-separated fields
            // under this header.
            StringBuilder sb = new StringBuilder("Group, Name, Error, Expected, Observed");
            String tempFileName = @"c:\Temp\TempFile.txt";
            if (!File.Exists(goldValuesFileName)) return String.Format("Gold Value File {0} does not exist", Path.GetFullPath(goldValuesFileName));
            if (!File.Exists(passFilterFileName)) return String.Format("Pass Filter File {0} does not exist", Path.GetFullPath(passFilterFileName));
            if (!File.Exists(instrumentSettingsFileName)) return String.Format("System File {0} does not exist", Path.GetFullPath(instrumentSettingsFileName));
            if (!Directory.Exists(@"C:\Temp"))
                Directory.CreateDirectory(@"C:\Temp");

            var goldSettings = ConvertFile(goldValuesFileName);
            // settingsInfo is changed below: each group is removed once its header is met, and
            // each of its names once that name is seen. What is left afterwards is what the
            // settings file lacks.
            var settingsInfo = ConvertFile(passFilterFileName);

            try
            {
                if (update)
                    outputFile = new StreamWriter(File.Create(tempFileName));

                fileReader = new StreamReader(File.OpenRead(instrumentSettingsFileName));
                Dictionary<String, String> archiveGroup = null;
                Dictionary<String, String> filterGroup = null;
                String lineString;
                String groupName = string.Empty;
                while (null != (lineString = fileReader.ReadLine()))
                {
                    // Decisions use the trimmed line, but lines passed through unchanged are
                    // written in their original form, indentation included.
                    String tempString = lineString.Trim();
                    if (String.IsNullOrEmpty(tempString))
                    {
                        if (update) outputFile.WriteLine(String.Empty);
                        continue;
                    }

                    if (tempString.StartsWith(";"))
                    {
                        if (update) outputFile.WriteLine(lineString);
                        continue;
                    }

                    // Each header first flushes the previous group's leftover filter names through
                    // AddRemaining, so in update mode they are written before this header.
                    if (tempString.StartsWith("["))
                    {
                        AddRemaining(update, outputFile, sb, archiveGroup, filterGroup, groupName);
                        groupName = tempString;
                        // A group is checked only when both the filter and gold have it; header
                        // lookups ignore case. Removing it from settingsInfo keeps it out of the
                        // end-of-file pass, and a second header of the same name in the settings
                        // file has its lines copied unchecked.
                        if (settingsInfo.ContainsKey(groupName) && goldSettings.ContainsKey(groupName))
                        {
                            archiveGroup = goldSettings[tempString];
                            filterGroup = settingsInfo[tempString];
                            settingsInfo.Remove(tempString);
                        }
                        else
                        {
                            filterGroup = null;
                            archiveGroup = null;
                        }

                        if (update) outputFile.WriteLine(lineString);
                        continue;
                    }

                    // Lines of groups not being checked, and lines before the first header, are
                    // copied as they are.
                    if (archiveGroup == null)
                    {
                        if (update) outputFile.WriteLine(lineString);
                        continue;
                    }

                    // Unlike ConvertFile, there is no line continuation here. With no "=",
                    // indexOfEqual is -1, so the whole trimmed line becomes both name and value.
                    // With "=" as the last character, the value stays empty.
                    Int32 indexOfEqual = tempString.IndexOf('=');
                    String key = tempString;
                    String value = String.Empty;

                    if (indexOfEqual >= 0)
                        key = tempString.Substring(0, indexOfEqual);

                    if (indexOfEqual < tempString.Length - 1)
                        value = tempString.Substring(indexOfEqual + 1).Trim().Replace("\\\\", @"\");

                    // Names the filter does not list are copied without being checked.
                    if (!filterGroup.ContainsKey(key))
                    {
                        if (update)
                            outputFile.WriteLine(lineString);
                        continue;
                    }

                    // The comparison is exact and case-sensitive, and both sides have had doubled
                    // backslashes collapsed.
                    if (archiveGroup.ContainsKey(key))
                    {
                        if (value.Equals(archiveGroup[key]))
                        {
                            if (update)
                                outputFile.WriteLine(lineString);
                            // Removing the name marks it as found, so AddRemaining will not add
                            // it. A repeat of the name later in the group is copied unchecked.
                            filterGroup.Remove(key);
                            continue;
                        }
                        else
                        {
                            if (update)
                            {
                                sb.AppendFormat("\r\n{0},{1}, Updated Value to/from, {2},{3}", groupName, key, archiveGroup[key], value);
                                // The replaced line is rebuilt as name=gold value without the
                                // original indentation. The report row lists the gold value first,
                                // then the observed one.
                                outputFile.WriteLine("{0}={1}", key, archiveGroup[key]);
                            }
                            else
                                sb.AppendFormat("\r\n{0},{1},Expected Value not found, {2}, {3}", groupName, key, archiveGroup[key], value);
                            filterGroup.Remove(key);
                        }
                    }
                    else
                    {
                        // A filtered name that the gold group lacks is reported and its line is
                        // kept.
                        sb.AppendFormat("\r\n{0},{1}, Missing from Gold File, , {2}", groupName, key, value);
                        filterGroup.Remove(key);
                        if (update)
                            outputFile.WriteLine(lineString);
                    }
                }
                // The last group has no following header, so its leftovers are handled here.
                AddRemaining(update, outputFile, sb, archiveGroup, filterGroup, groupName);

                // Groups left in settingsInfo were not checked in the walk above, either because
                // the settings file has no such header or because gold lacks the group. Empty
                // groups are skipped, groups missing from gold are reported, and the rest are
                // reported or, in update mode, appended with gold values.
                foreach (var item in settingsInfo)
                {
                    if (item.Value.Count == 0)
                        continue;
                    if (!goldSettings.ContainsKey(item.Key))
                    {
                        sb.AppendFormat("\r\n{0},,Group In Filter but missing from Gold File and Settings", item.Key);
                        continue;
                    }

                    Dictionary<String, String> addedGroup = goldSettings[item.Key];
                    // In update mode the group is appended at the end of the file after a blank
                    // line, even when none of its names turn out to be in gold.
                    if (update)
                    {
                        outputFile.WriteLine();
                        outputFile.WriteLine(item.Key);
                        sb.AppendFormat("\r\n{0},,Adding missing group", item.Key);
                    }
                    foreach (var setting in item.Value)
                    {
                        String addedKey = setting.Key;
                        if (!addedGroup.ContainsKey(addedKey))
                        {
                            sb.AppendFormat("\r\n{0},{1},Missing from Gold File", item.Key, setting.Key);
                            continue;
                        }

                        String addedValue = addedGroup[addedKey];
                        if (update)
                        {
                            sb.AppendFormat("\r\n{0},{1}, Added with value, {2}", item.Key, addedKey, addedValue);
                            outputFile.WriteLine("{0}={1}", addedKey, addedValue);
                        }
                        else
                            sb.AppendFormat("\r\n{0},{1}, Missing from Settings File, {2}", item.Key, addedKey, addedValue);
                    }
                }

                // The reader and writer are closed and set to null before the swap. Otherwise the
                // open reader would block deleting the settings file, and the finally block would
                // close them a second time.
                if (update)
                {
                    outputFile.Flush();
                    outputFile.Close();
                    outputFile = null;
                    fileReader.Close();
                    fileReader = null;
                    // Delete then Copy replaces the settings file with the rewritten text. If
                    // anything before this point throws, the settings file is left as it was.
                    File.Delete(instrumentSettingsFileName);
                    File.Copy(tempFileName, instrumentSettingsFileName);
                    File.Delete(tempFileName);
                }
            }
            finally
            {
                if (fileReader != null)
                    fileReader.Close();
                if (outputFile != null)
                    outputFile.Close();
            }

            var returnVal = sb.ToString();
            // The bare header is 38 characters and any row adds more, so an empty string means no
            // difference was found.
            return returnVal.Length < 40 ? String.Empty : returnVal;
        }

        /// <summary>
        /// Returns a message for the first missing file, checked in the order gold, pass filter,
        /// instrument filter, settings, or null when all exist. A null or empty instrument filter
        /// name is not checked, matching checkXmlSettings, which loads that filter only when a name
        /// is given.
        /// </summary>
        static String CheckFilesExist(String goldFileName, String passFilterFileName, String instrumentFilterFileName, String settingsFileName)
        {
            if (!File.Exists(goldFileName)) return String.Format("Gold Value File {0} does not exist", Path.GetFullPath(goldFileName));
            if (!File.Exists(passFilterFileName)) return String.Format("Pass Filter File {0} does not exist", Path.GetFullPath(passFilterFileName));
            if (!String.IsNullOrEmpty(instrumentFilterFileName) && !File.Exists(instrumentFilterFileName)) return String.Format("Instrument Filter File {0} does not exist", Path.GetFullPath(instrumentFilterFileName));
            if (!File.Exists(settingsFileName)) return String.Format("System File {0} does not exist", Path.GetFullPath(settingsFileName));
            return null;
        }

        /// <summary>
        /// This function compares XML settings against the golden values and can copy
        /// filtered values into the saved file.
        /// </summary>
        /// <param name="goldValuesFileName">The source of the files</param>
        /// <param name="instrumentSettingsFileName">The destination if Restore or the XML that
        /// is based on either Digital Analyzer\Settings\Settings.xml or PrepStation\AppInfo\settings.xml</param>
        /// <param name="passFilterFileName">The Filter if those files or registry entries should
        /// change during OQ variant of installation</param>
        /// <param name="instrumentFilterFileName">Filter of machines current value that will be 
        /// skipped so that replateAll doesn't need to be ran after an upgrade because the
        /// instrument settings don't get overwritten.</param>
        /// <param name="update">If true, the values selected by the instrument filter are copied and the result is saved to instrumentSettingsFileName.</param>
        /// <param name="restore">Whether it is overwriting the archive with current settings. Used in backup.</param>
        public static String checkXmlSettings(String goldValuesFileName, String instrumentSettingsFileName, String passFilterFileName, String instrumentFilterFileName, Boolean update, Boolean restore = false)
        {
            // Every XML row uses "[-]" as its group column; paths identify the entries instead.
            StringBuilder sb = new StringBuilder("Group, Name, Error, Expected, Observed");
            String groupName = "[-]";

            // Missing files are reported before any XML is loaded. Parse errors from
            // XDocument.Load are not caught here.
            var checkReturn = CheckFilesExist(goldValuesFileName, passFilterFileName, instrumentFilterFileName, instrumentSettingsFileName);
            if (!String.IsNullOrEmpty(checkReturn)) return checkReturn;

            XDocument goldSettings, settingsFile;
            // With restore the roles swap. goldSettings, the document compared against and written
            // to, comes from instrumentSettingsFileName, and settingsFile, the source of values,
            // comes from goldValuesFileName. Both comparison passes run only without restore, so
            // restore without update compares and writes nothing and returns an empty string.
            if (!restore)
            {
                goldSettings = XDocument.Load(goldValuesFileName);
                settingsFile = XDocument.Load(instrumentSettingsFileName);
            }
            else
            {
                settingsFile = XDocument.Load(goldValuesFileName);
                goldSettings = XDocument.Load(instrumentSettingsFileName);
            }

            XDocument passFilter = XDocument.Load(passFilterFileName);
            XDocument filter = null;
            if (!String.IsNullOrEmpty(instrumentFilterFileName))
                filter = XDocument.Load(instrumentFilterFileName);

            String xPath = String.Empty;
            String xAttribute = String.Empty;
            String newValue = String.Empty;
            String oldValue = String.Empty;

            if (!restore)
            {
                // First pass: every attribute and text value in the instrument settings is looked
                // up by path in gold. A path gold lacks is always reported. A differing value is
                // reported only when the pass filter has the path and the instrument filter does
                // not.
                foreach (XNode childNode in settingsFile.DescendantNodes())
                {
                    XElement element = childNode as XElement;
                    if (element != null)
                    {
                        // xPath outlives this element: text nodes that follow in document order
                        // are looked up with the path of the last element visited, normally their
                        // parent. Comments and other node kinds match neither check and are
                        // ignored, while CDATA counts as text because XCData derives from XText.
                        xPath = element.GetXPath();
                        if (element.HasAttributes)
                        {
                            foreach (XAttribute att in element.Attributes())
                            {
                                // Attributes named "name" and namespace declarations are skipped
                                // here and in the other passes, so they are never compared or
                                // copied.
                                if (att.Name == "name" || att.IsNamespaceDeclaration) continue;
                                xAttribute = String.Format("{0}/@{1}", xPath, att.Name);
                                newValue = att.Value;
                                // A null result is taken to mean gold lacks the attribute.
                                XAttribute goldAttribute = goldSettings.XPathSelectAttribute(xAttribute);
                                if (goldAttribute == null)
                                {
                                    sb.AppendFormat("\r\n{0},{1},Missing from Gold File", groupName, xAttribute);
                                    continue;
                                }

                                XAttribute filteredOut = null;
                                if (filter != null)
                                    filteredOut = (filter.XPathSelectAttribute(xAttribute));

                                if (passFilter.XPathSelectAttribute(xAttribute) != null && filteredOut == null)
                                {
                                    oldValue = goldAttribute.Value;
                                    if (newValue != oldValue)
                                        sb.AppendFormat("\r\n{0},{1},Expected Value not found, {2}, {3}", groupName, xAttribute, oldValue, newValue);
                                }
                            }
                        }
                        continue;
                    }

                    // XDocument.Load without options drops whitespace-only text between elements,
                    // so only real text values reach this check.
                    XText text = childNode as XText;
                    if (text != null)
                    {
                        newValue = text.Value;
                        // XPathSelectElement returns the first match, and its Value joins the text
                        // of all its descendants, which for a leaf element is its own text.
                        XElement goldElement = goldSettings.XPathSelectElement(xPath);
                        if (goldElement == null)
                        {
                            sb.AppendFormat("\r\n{0},{1},Missing from Gold File", groupName, xPath);
                            continue;
                        }

                        XElement filteredOut = null;
                        if (filter != null)
                            filteredOut = filter.XPathSelectElement(xPath);

                        if (passFilter.XPathSelectElement(xPath) != null && filteredOut == null)
                        {
                            oldValue = goldElement.Value;
                            if (newValue != oldValue)
                                sb.AppendFormat("\r\n{0},{1},Expected Value not found, {2}, {3}", groupName, xPath, oldValue, newValue);
                        }
                        continue;
                    }
                }

                // Second pass: each path the pass filter lists must exist in gold and in the
                // settings file. Only presence is checked, so the pass filter's own values do not
                // matter.
                foreach (XNode childNode in passFilter.DescendantNodes())
                {
                    XElement element = childNode as XElement;
                    if (element != null)
                    {
                        xPath = element.GetXPath();
                        if (element.HasAttributes)
                        {
                            foreach (XAttribute att in element.Attributes())
                            {
                                if (att.Name == "name" || att.IsNamespaceDeclaration) continue;
                                xAttribute = String.Format("{0}/@{1}", xPath, att.Name);
                                newValue = att.Value;

                                XAttribute goldAttribute = goldSettings.XPathSelectAttribute(xAttribute);
                                if (goldAttribute == null)
                                {
                                    sb.AppendFormat("\r\n{0},{1},Missing from Gold File", groupName, xAttribute);
                                    continue;
                                }

                                if (settingsFile.XPathSelectAttribute(xAttribute) == null)
                                {
                                    oldValue = goldAttribute.Value;
                                    sb.AppendFormat("\r\n{0},{1}, Missing from Settings File, {2}", groupName, xAttribute, oldValue);
                                }
                            }
                        }
                        continue;
                    }

                    XText text = childNode as XText;
                    if (text != null)
                    {
                        newValue = text.Value;
                        XElement goldElement = goldSettings.XPathSelectElement(xPath);
                        if (goldElement == null)
                        {
                            sb.AppendFormat("\r\n{0},{1},Missing from Gold File", groupName, xPath);
                            continue;
                        }

                        if (settingsFile.XPathSelectElement(xPath) == null)
                        {
                            oldValue = goldElement.Value;
                            sb.AppendFormat("\r\n{0},{1}, Missing from Settings File, {2}", groupName, xPath, oldValue);
                        }
                        continue;
                    }
                }
            }

            // For each attribute and text path in the instrument filter, update copies the value
            // from settingsFile into the matching node of goldSettings, then saves goldSettings to
            // instrumentSettingsFileName. Without restore, the saved file is the gold document
            // carrying the instrument's current values for the filtered paths. With restore, gold
            // values are copied into the instrument's own settings. Without an instrument filter,
            // the document is saved unchanged.
            if (update)
            {
                if (filter != null)
                    foreach (XNode childNode in filter.DescendantNodes())
                    {
                        XElement element = childNode as XElement;
                        if (element != null)
                        {
                            xPath = element.GetXPath();
                            if (element.HasAttributes)
                            {
                                foreach (XAttribute att in element.Attributes())
                                {
                                    if (att.Name == "name" || att.IsNamespaceDeclaration) continue;
                                    xAttribute = String.Format("{0}/@{1}", xPath, att.Name);

                                    // Paths absent from the source are skipped without a report.
                                    // Paths absent from the target are reported under the name of
                                    // the file that lacks them.
                                    XAttribute settingsAttribute = settingsFile.XPathSelectAttribute(xAttribute);
                                    if (settingsAttribute != null)
                                    {
                                        XAttribute targetAttribute = goldSettings.XPathSelectAttribute(xAttribute);
                                        if (targetAttribute == null)
                                        {
                                            if (restore)
                                                sb.AppendFormat("\r\n{0},{1},Missing from Target File", groupName, xAttribute);
                                            else
                                                sb.AppendFormat("\r\n{0},{1},Missing from Gold File", groupName, xAttribute);
                                            continue;
                                        }
                                        // Only restore reports changed values, listing the new
                                        // value before the old one; the assignment happens either
                                        // way.
                                        if (restore && targetAttribute.Value != settingsAttribute.Value)
                                        {
                                            sb.AppendFormat("\r\n{0},{1}, Updated Value to/from, {2},{3},",
                                                groupName, xAttribute, settingsAttribute.Value.ToString(), targetAttribute.Value.ToString());
                                        }
                                        targetAttribute.Value = settingsAttribute.Value;
                                    }
                                }
                            }
                            continue;
                        }

                        XText text = childNode as XText;
                        if (text != null)
                        {
                            XElement settingsElement = settingsFile.XPathSelectElement(xPath);
                            if (settingsElement != null)
                            {
                                XElement targetElement = goldSettings.XPathSelectElement(xPath);
                                if (targetElement == null)
                                {
                                    if (restore)
                                        sb.AppendFormat("\r\n{0},{1},Missing from Target File", groupName, xPath);
                                    else
                                        sb.AppendFormat("\r\n{0},{1},Missing from Gold File", groupName, xPath);
                                    continue;
                                }
                                if (restore && targetElement.Value != settingsElement.Value)
                                {
                                    sb.AppendFormat("\r\n{0},{1}, Updated Value to/from, {2},{3},",
                                        groupName, xPath, settingsElement.Value.ToString(), targetElement.Value.ToString());
                                }
                                targetElement.Value = settingsElement.Value;
                            }
                            continue;
                        }
                    }
                // The save overwrites instrumentSettingsFileName even when nothing was copied.
                goldSettings.Save(instrumentSettingsFileName);
            }

            var returnVal = sb.ToString();
            // The bare 38-character header gives an empty string, meaning no difference was found.
            return returnVal.Length < 40 ? String.Empty : returnVal;
        }
    }
}
