using System;
using Microsoft.Win32;

namespace BelviLix.Plugins.Common
{
    /// <summary>
    /// Typed reads of plugin settings from the Windows registry. A missing key or value gives the
    /// type's default.
    /// </summary>
    public static class WinRegistryReader
    {
        /// <summary>
        /// Reads from HKEY_LOCAL_MACHINE.
        /// </summary>
        public static T GetRegistryValueData<T>(string keyPath, string valueName)
        {
            return Read<T>(Registry.LocalMachine, keyPath, valueName);
        }

        public static T GetRegistryValueDataCurrentUser<T>(string keyPath, string valueName)
        {
            return Read<T>(Registry.CurrentUser, keyPath, valueName);
        }

        /// <summary>
        /// keyName is a full key name starting with the hive, e.g. "HKEY_CURRENT_USER\SOFTWARE\...".
        /// </summary>
        public static void WriteToRegistry(string keyName, string valueName, object data)
        {
            Registry.SetValue(keyName, valueName, data);
        }

        private static T Read<T>(RegistryKey hive, string keyPath, string valueName)
        {
            if (string.IsNullOrEmpty(keyPath))
                return default(T);
            using (RegistryKey key = hive.OpenSubKey(keyPath))
            {
                object value = key?.GetValue(valueName);
                if (value == null)
                    return default(T);
                return (T)Convert.ChangeType(value, typeof(T));
            }
        }
    }
}
