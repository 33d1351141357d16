/*
 * Turns off the LPU feature by writing "NO" to its Enabled value under HKEY_LOCAL_MACHINE, once in
 * the default registry view and once in the 64-bit view, through direct Advapi32 calls. DisableLPU
 * drives the flow: it reads values with IsRegkeyExist and writes with SetRegistryKey. Both helpers
 * map a hive name through TransferKeyName, open the key, and close it again after each call.
 * Progress goes to a log file via WriteLog, and errors are swallowed instead of reaching the
 * caller.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace sup_wermonitor
{
    class RegUtil
    {
        #region DLLImport

        [System.Runtime.InteropServices.DllImport("Advapi32.dll", SetLastError = true)]
        public static extern int RegOpenKeyEx(
            UIntPtr hKey,
            string lpSubKey,
            uint ulOptions,
            int samDesired,
            out UIntPtr phkResult
        );

        [System.Runtime.InteropServices.DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegSetValueEx(
            UIntPtr hKey,
            string lpValueName,
            Int32 Reserved,
            Int32 dwType,
            string lpData,
            Int32 cbData
            );

        [System.Runtime.InteropServices.DllImport("advapi32.dll", SetLastError = true)]
        public static extern int RegQueryValueEx(
            UIntPtr hKey,
            string lpValueName,
            int lpReserved,
            ref uint lpType,
            StringBuilder lpData,
            ref uint lpcbData);

        [System.Runtime.InteropServices.DllImport("Advapi32.dll", SetLastError = true)]
        public static extern uint RegCloseKey(
            UIntPtr hKey
        );
        #endregion

        #region REGHIVE
        /// <summary>
        /// Predefined root-key handle values, passed to RegOpenKeyEx as the parent key.
        /// </summary>
        private static UIntPtr HKEY_CLASSES_ROOT = new UIntPtr(0x80000000u);
        private static UIntPtr HKEY_CURRENT_USER = new UIntPtr(0x80000001u);
        private static UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);
        private static UIntPtr HKEY_USERS = new UIntPtr(0x80000003u);
        private static UIntPtr HKEY_CURRENT_CONFIG = new UIntPtr(0x80000005u);
        #endregion


        /// <summary>
        /// Need set LPU 
        /// </summary>
        public static void DisableLPU()
        {
            // Any exception from either pass is logged, not thrown, so the caller always
            // continues.
            try
            {

                string strEnabled = string.Empty;
                if (IsRegkeyExist("HKEY_LOCAL_MACHINE",
                        "SOFTWARE\\Evritra\\LPU",
                        "InstallDir",
                        out strEnabled,
                        false))
                {
                    // A write happens when InstallDir is present and Enabled is missing or differs
                    // from "NO" ignoring case. For example, "no" upper-cases to "NO" and is left
                    // alone, while "Yes" is overwritten. Short-circuiting means strEnabled is only
                    // compared when the read succeeded.
                    if (!IsRegkeyExist("HKEY_LOCAL_MACHINE",
"SOFTWARE\\Evritra\\LPU",
"Enabled",
out strEnabled,
false) || (strEnabled.ToUpper() != "NO"))
                    {
                        WriteLog("DisableLPU entry");

                        SetRegistryKey("HKEY_LOCAL_MACHINE",
                            "SOFTWARE\\Evritra\\LPU",
                            "Enabled",
                            "NO",
                            false);
                        WriteLog("DisableLPU exit");

                    }
                }

                // The same check is repeated with the 64-bit view flag, so the value is kept in
                // both the redirected and the native view.
                string strEnabled64 = string.Empty;
                if (IsRegkeyExist("HKEY_LOCAL_MACHINE",
                       "SOFTWARE\\Evritra\\LPU",
                       "InstallDir",
                       out strEnabled64,
                       true))
                {
                    if (!IsRegkeyExist("HKEY_LOCAL_MACHINE",
"SOFTWARE\\Evritra\\LPU",
"Enabled",
out strEnabled64,
true) || (strEnabled64.ToUpper() != "NO"))
                    {
                        WriteLog("DisableLPU entry 64");

                        SetRegistryKey("HKEY_LOCAL_MACHINE",
                            "SOFTWARE\\Evritra\\LPU",
                            "Enabled",
                            "NO",
                            true);
                        WriteLog("DisableLPU exit 64");

                    }
                }

            }
            catch (Exception ex)
            {
                WriteLog("DisableLPU exception:" + ex.Message);
            }
        }

        /// <summary>
        /// 操作系统是否是64位
        /// </summary>
        private static bool Is64BitOS()
        {
            // Reads the processor address width through WMI. If there are several processors, the
            // last one read wins. Any WMI failure leaves the result false.
            bool bIsX64 = false;
            try
            {
                string sAddressWidth = string.Empty;
                System.Management.ConnectionOptions oConn = new System.Management.ConnectionOptions();
                System.Management.ManagementScope oMs = new System.Management.ManagementScope("\\\\localhost", oConn);
                System.Management.ObjectQuery oQuery = new System.Management.ObjectQuery("select AddressWidth from Win32_Processor");
                System.Management.ManagementObjectSearcher oSearcher = new System.Management.ManagementObjectSearcher(oMs, oQuery);
                System.Management.ManagementObjectCollection oRes = oSearcher.Get();
                foreach (System.Management.ManagementObject oResItem in oRes)
                {
                    sAddressWidth = oResItem["AddressWidth"].ToString();
                }
                if (sAddressWidth == "64")
                    bIsX64 = true;
            }
            catch (Exception)
            {
            }
            return bIsX64;
        }


        /// <summary>
        /// Unrecognised names fall back to HKEY_CLASSES_ROOT rather than failing.
        /// </summary>
        private static UIntPtr TransferKeyName(string keyName)
        {
            switch (keyName)
            {
                case "HKEY_CLASSES_ROOT":
                    return HKEY_CLASSES_ROOT;
                case "HKEY_CURRENT_USER":
                    return HKEY_CURRENT_USER;
                case "HKEY_LOCAL_MACHINE":
                    return HKEY_LOCAL_MACHINE;
                case "HKEY_USERS":
                    return HKEY_USERS;
                case "HKEY_CURRENT_CONFIG":
                    return HKEY_CURRENT_CONFIG;
                default:
                    return HKEY_CLASSES_ROOT;
            }
        }

        /// <summary>
        /// Returns true only when the key opens and the named value reads back non-empty. A value
        /// that exists but holds an empty string is therefore reported as absent.
        /// </summary>
        private static bool IsRegkeyExist(string parentKeyName, string subKeyName, string keyName, out string keyValue, bool bIs64bit)
        {
            UIntPtr p = TransferKeyName(parentKeyName);
            UIntPtr hResult = System.UIntPtr.Zero;
            // The 64-bit view flag is ORed onto the access mask only when bIs64bit is set.
            // Otherwise the process's default view is used.
            int nFlag = (int)RegAccess.AllAccess;
            if (bIs64bit)
            { nFlag = (int)RegAccess.AllAccess | (int)RegAccess.WOW64_64Key; }

            try
            {
                int openResult = RegOpenKeyEx(p, subKeyName, (int)0, nFlag, out hResult);
                // A non-zero status means the open failed. hResult then stays zero, so the finally
                // block skips closing it.
                if (0 != openResult)
                {
                    //null result pointer. Key does not exist.
                    keyValue = string.Empty;
                    return false;
                }

                uint type = 0;
                uint size = 128;
                StringBuilder temp = new StringBuilder(128);
                // The query status is not checked. Success is judged only by whether the 128-size
                // buffer came back non-empty.
                RegQueryValueEx(hResult, keyName, 0, ref type, temp, ref size);

                if (temp.Length == 0)
                {
                    keyValue = string.Empty;
                    return false;
                }

                keyValue = temp.ToString();
                return true;
            }
            finally
            {
                if (System.UIntPtr.Zero != hResult)
                    RegCloseKey(hResult);
            }
        }

        /// <summary>
        /// Writes keyValue as a REG_SZ value. If the key cannot be opened or any exception occurs,
        /// nothing is written and no error is reported.
        /// </summary>
        private static void SetRegistryKey(string parentKeyName, string subKeyName, string keyName, string keyValue, bool bIs64bit)
        {
            try
            {
                UIntPtr parentKey = TransferKeyName(parentKeyName);
                UIntPtr hResult = System.UIntPtr.Zero;
                int nFlag = (int)RegAccess.AllAccess;
                if (bIs64bit)
                { nFlag = (int)RegAccess.AllAccess | (int)RegAccess.WOW64_64Key; }

                RegOpenKeyEx(parentKey, subKeyName, (int)0, nFlag, out hResult);
                // Failure is detected by a zero handle rather than by the returned status.
                if (System.UIntPtr.Zero == hResult)
                {
                    return;
                }

                RegSetValueEx(
                    hResult,	// handle to key
                    keyName,		// value name
                    0,							// must be zero
                    1,							// value type (REG_SZ)
                    keyValue,		// value data
                    keyValue.Length + 1					// length of value data, its terminating null included
                    );

                RegCloseKey(hResult);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The path is fixed once, when the class is first used, with a second-resolution
        /// yyMMddHHmmss stamp. All WriteLog calls in one process append to the same file under
        /// ALLUSERSPROFILE.
        /// </summary>
        private static string strLogFile = System.IO.Path.Combine(System.Environment.GetEnvironmentVariable("ALLUSERSPROFILE"), "Evritra\\SUP\\sup_wermonitor_" + DateTime.Now.ToString("yyMMddHHmmss") + ".log");
        /// <summary>
        /// Opens the file in append mode for every line and closes it right away. Each line is
        /// prefixed with a timestamp ending in "-&gt;". Any failure, such as a missing Evritra\SUP
        /// folder, is ignored.
        /// </summary>
        public static void WriteLog(string str)
        {
            try
            {
                DateTime t = DateTime.Now;
                string strLog = t.ToString("yyyy-MM-dd HH:mm:ss->");
                StreamWriter writer = new StreamWriter(strLogFile, true);
                writer.WriteLine(strLog + str);
                writer.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Access-mask bits for RegOpenKeyEx. The WOW64 values select the 32-bit or 64-bit registry
        /// view.
        /// </summary>
        public enum RegAccess : int
        {
            WOW64_32Key = 0x0200,
            WOW64_64Key = 0x0100,
            AllAccess = 983103,
        }

    }
}
