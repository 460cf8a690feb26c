/*
 * Checks registry values against a reference ("gold") file and can rewrite values that differ.
 * CompareRegistry loads the gold file and a filter file through SettingsHelper as dictionaries of
 * group name to value-name/value pairs. Only the groups and names listed in the filter are checked
 * against the live registry. Any gap or mismatch makes the result false, and in update mode the
 * gold value is also written. CompareItemList applies a similar test between two flat
 * dictionaries.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ArchiveUtilities
{
    public class GoldCheck
    {
        /// <summary>
        /// Sets how CompareItemList treats a key found in both dictionaries: CheckValuesEqual also
        /// requires equal values, while CheckExistOnly needs only the key.
        /// </summary>
        public enum FileTestTypes
        {
            CheckValuesEqual = 0,
            CheckExistOnly = 1
        }

        /// <summary>
        /// Returns false if any golden key is missing from system or, under CheckValuesEqual, has a
        /// different string (ordinal, case-sensitive). Keys found only in system are ignored, and
        /// every key is visited even after a failure.
        /// </summary>
        static private bool CompareItemList(string groupName, string missingElementText, 
            Dictionary<string, string> golden, Dictionary<string, string> system, FileTestTypes testType )
        {
            bool lbPass = true;

            // Walk the keys and values of golden, i.e. the comparison reference
            foreach (KeyValuePair<string, string> item in golden)
            {
                string key = item.Key;
                if (system.ContainsKey(key))
                { // Found a corresponding entry in the tested collection (i.e. system)
                    if (testType == FileTestTypes.CheckValuesEqual)
                    {
                        if (!item.Value.Equals(system[key]))
                        {
                            lbPass = false;
                        }
                    }
                    // else It just exists - only test required in that case
                }
                else
                {
                    lbPass = false;
                }
            }

            return lbPass;
        }

        /// <summary>
        /// Returns true only when every value name in the filter is in the gold group and the
        /// registry holds the same string. Only the filter's names are used, not its values. Values
        /// that update rewrites still count as failures, so the result describes the state before
        /// the writes.
        /// </summary>
        static public bool CompareRegistry(string goldenValueFile, string filterFile, bool update)
        {
            bool allPass = true;

            // A missing gold or filter file fails the check without touching the registry.
            if( ! File.Exists(goldenValueFile) )
            {
                return false;
            }

            if (!File.Exists(filterFile))
            {
                return false;
            }
            
            // Convert the gold file to a dictionary
            Dictionary<string, Dictionary<string, string>> dictGold = SettingsHelper.ConvertFile(goldenValueFile);

            // Convert the file holding filters to a dictionary
            Dictionary<string, Dictionary<string, string>> dictFilters = SettingsHelper.ConvertFile(filterFile);

            // Only the entries listed in the filter file are checked
            foreach (KeyValuePair<string, Dictionary<string, string>> key in dictFilters)
            {
                key.Key.Replace("[HKEY_LOCAL_MACHINE\\Software\\WOW6432Node\\TalviTo\\", "[..\\");

                Dictionary<string, string> dictValueProbe = SettingsHelper.ReadRegistryValues(key.Key);

                // A null read means the group could not be read. With update, an empty dictionary
                // makes every listed value count as missing, so each one is written; otherwise the
                // group fails and is skipped.
                if (null == dictValueProbe)
                {
                    if (update)
                    { // If updating on search miss we have a key to type and then find the key or tag for doing so
                        dictValueProbe = new Dictionary<string, string>();
                    }
                    else
                    {
                        // Not going to consider this as a fatal failure which should terminate the application from attempting a start
                        allPass = false;
                        continue;
                    }
                }

                // Implies the current registry has something the 'gold' validation does not
                if (!dictGold.ContainsKey(key.Key))
                {
                    // This key group is NOT Found in the Gold storage
                    allPass = false;
                    // Without a gold group there is nothing to compare or write.
                    continue;
                }

                Dictionary<string, string> actualGroup = dictGold[key.Key];

                foreach (KeyValuePair<string, string> valueToTest in key.Value)
                {
                    // No validation string exists
                    if (!actualGroup.ContainsKey(valueToTest.Key))
                    {
                        // A name that is in the filter but not in gold fails, and nothing is
                        // written.
                        allPass = false;
                        continue;
                    }

                    string goldValueString = actualGroup[valueToTest.Key];

                    // Probe value string exists
                    if (dictValueProbe.ContainsKey(valueToTest.Key))
                    {
                        // If the registry value does not match
                        if (!goldValueString.Equals(dictValueProbe[valueToTest.Key]))
                        {
                            allPass = false;

                            if (update)
                            {
                                // Example: gold "Port" = "8080" and registry "80" make allPass
                                // false, and with update "8080" is written.
                                SettingsHelper.WriteRegistryValue(key.Key, valueToTest.Key, goldValueString);
                            }
                        }
                    }
                    else
                    {
                        //If the registry key does does not exist a new registry key must be created and set to the gold state.
                        allPass = false;

                        if (update)
                        {
                            SettingsHelper.WriteRegistryValue(key.Key, valueToTest.Key, goldValueString);
                        }
                    }
                }
            }

            return allPass;
        }
    }
}
