using Microsoft.Win32;

namespace TalviTo.DualUse
{
    /// <summary>
    /// Copies registry keys with their values and subkeys, and renames a key by copying it and then
    /// deleting the source.
    /// </summary>
    public class RegistryUtilities
    {
        public bool RenameSubKey(RegistryKey parentKey, string subKeyName, string newSubKeyName)
        {
            // The copy runs first and the source tree is deleted only after it returns, so if the
            // copy throws, the original key is still there.
            CopyKey(parentKey, subKeyName, newSubKeyName);
            parentKey.DeleteSubKeyTree(subKeyName);
            return true;
        }

        public bool CopyKey(RegistryKey parentKey, string keyNameToCopy, string newKeyName)
        {
            //Create new key
            using (RegistryKey destinationKey = parentKey.CreateSubKey(newKeyName))
            //Open the sourceKey we are copying from
            using (RegistryKey sourceKey = parentKey.OpenSubKey(keyNameToCopy))
            {
                RecurseCopyKey(sourceKey, destinationKey);
            }
            return true;
        }

        private void RecurseCopyKey(RegistryKey sourceKey, RegistryKey destinationKey)
        {
            //copy all the values

            foreach (string valueName in sourceKey.GetValueNames())
            {
                object objValue = sourceKey.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                // The value is written back with its original kind and unexpanded, so a DWORD stays
                // a DWORD instead of becoming a string and %VAR% references stay references.
                RegistryValueKind valKind = sourceKey.GetValueKind(valueName);
                destinationKey.SetValue(valueName, objValue, valKind);
            }

            //For Each subKey
            //Create a new subKey in destinationKey
            //Call myself
            foreach (string sourceSubKeyName in sourceKey.GetSubKeyNames())
            {
                using (RegistryKey sourceSubKey = sourceKey.OpenSubKey(sourceSubKeyName))
                using (RegistryKey destSubKey = destinationKey.CreateSubKey(sourceSubKeyName))
                {
                    RecurseCopyKey(sourceSubKey, destSubKey);
                }
            }
        }

    }
}
