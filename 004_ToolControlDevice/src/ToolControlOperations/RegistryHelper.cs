using Microsoft.Win32;

namespace ToolControlOperations
{
    //  Reads the Windows registry
    public static class RegistryHelper
    {
        /// <summary>
        /// The value as text, or null when the key or the value is not there
        /// </summary>
        public static string GetRegistryValue(RegistryHive hive, string keyPath, string valueName)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            using (var key = baseKey.OpenSubKey(keyPath))
            {
                return key?.GetValue(valueName)?.ToString();
            }
        }
    }
}
