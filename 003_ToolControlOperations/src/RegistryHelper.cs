/*
 * Reads a string value from the registry, looking first in the 64-bit view and then in the 32-bit
 * view.
 */
using Microsoft.Win32;

namespace ToolControlOperations
{
    public static class RegistryHelper
    {
        public static string GetRegistryValue(RegistryHive hive, string path, string keyName)
        {
            RegistryKey key;
            string value;

            using (var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64))
            {
                using (key = baseKey.OpenSubKey(path, RegistryKeyPermissionCheck.ReadSubTree))
                {
                    // The text "default" marks a missing value and triggers the 32-bit lookup. A
                    // stored value that is literally "default" triggers it too.
                    value = (string)key.GetValue(keyName, "default");
                }
            }
            if (value.Equals("default"))
            {
                using (var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32))
                {
                    using (key = baseKey.OpenSubKey(path, RegistryKeyPermissionCheck.ReadSubTree))
                    {
                        value = (string)key.GetValue(keyName, "default");
                    }
                }
            }
            // If neither view holds the value, the text "default" is returned rather than null.
            return value;
        }
    }
}
