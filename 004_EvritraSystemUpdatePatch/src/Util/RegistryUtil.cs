using System;
using Microsoft.Win32;

namespace Evritra.SystemUpdatePatch.Util
{
    /// <summary>
    /// Reads and writes the values of Sup's registry keys.
    /// </summary>
    class RegistryUtil
    {
        private const string SUPSubkey = @"SOFTWARE\Evritra\SUP";
        private const string SUPPolicySubKey = @"SOFTWARE\Policies\Evritra\SUP";
        private const string SUPHisCrashInfokey = SUPSubkey + @"\HisCrashInfo";

        /// <summary>
        /// The subkey of a key kind; the same in every hive.
        /// </summary>
        internal static string GetSubKey(RegistryHive hive, KeyTypeEnum keyType)
        {
            switch (keyType)
            {
                case KeyTypeEnum.SUPPolicySubKey:
                    return SUPPolicySubKey;
                case KeyTypeEnum.SUPHisCrashInfokey:
                    return SUPHisCrashInfokey;
                default:
                    return SUPSubkey;
            }
        }

        /// <summary>
        /// False, with value left default, when the key or value is missing, is of another kind,
        /// or can't be read.
        /// </summary>
        internal static bool GetRegistryValue<T>(RegistryHive hive, string subKey, string name, RegistryValueKind kind, out T value)
        {
            value = default(T);
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
                using (RegistryKey key = baseKey.OpenSubKey(subKey))
                {
                    if (key == null || key.GetValue(name) == null || key.GetValueKind(name) != kind)
                    {
                        return false;
                    }
                    value = (T)key.GetValue(name);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Creates the key and its missing parents.
        /// </summary>
        internal static void SetRegistryValue(RegistryHive hive, string subKey, string name, RegistryValueKind kind, object value)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            using (RegistryKey key = baseKey.CreateSubKey(subKey))
            {
                key.SetValue(name, value, kind);
            }
        }

        internal static bool IsRegeditItemExist(RegistryHive hive, string subKey, string valueName)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            using (RegistryKey key = baseKey.OpenSubKey(subKey))
            {
                return key != null && Array.IndexOf(key.GetValueNames(), valueName) >= 0;
            }
        }
    }
}
