/*
 * Collects facts about the local machine: CPU architecture from GetNativeSystemInfo, an OS name
 * chosen from the WMI major and minor version, service pack and build from Environment.OSVersion,
 * and model and brand strings from Win32_ComputerSystemProduct. The major and minor version are
 * each fetched by their own WMI query and cached in static fields after the first call. WMI
 * failures are swallowed, so callers get default or unchanged values instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Evritra.SystemUpdatePatch.Util.Logging;


namespace Evritra.SystemUpdatePatch.Util.LocalMachine
{
    class SystemInfo
    {
        /// <summary>
        /// The native variant reports the machine's real architecture even when called from a
        /// 32-bit process on 64-bit Windows.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern void GetNativeSystemInfo([MarshalAs(UnmanagedType.Struct)] ref SYSTEM_INFO lpSystemInfo);

        /// <summary>
        /// Only codes 0, 6 and 9 are mapped; any other code keeps "Unknown Architecture".
        /// </summary>
        public static string GetCPUArchitecture()
        {
            string architecture = "Unknown Architecture";
            SYSTEM_INFO systemInfo = new SYSTEM_INFO();
            GetNativeSystemInfo(ref systemInfo);

            switch (systemInfo.uProcessorInfo.wProcessorArchitecture)
            {
                case 0:
                    architecture = "x86";
                    break;
                case 6:
                    architecture = "IA64";
                    break;
                case 9:
                    architecture = "x64";
                    break;
            }
            return architecture;
        }

        /// <summary>
        /// Fields are declared in native order, because the struct is filled by reference from
        /// unmanaged code.
        /// </summary>
        public struct SYSTEM_INFO
        {
            internal _PROCESSOR_INFO_UNION uProcessorInfo;
            public uint pagesize;
            public IntPtr minimumApplicationAddress;
            public IntPtr maximumApplicationAddress;
            public IntPtr activeProcessorMask;
            public uint numberOfProcessors;
            public uint processorType;
            public uint allocationGranularity;
            public ushort processorLevel;
            public ushort processorRevision;
        }

        /// <summary>
        /// dwOemId overlaps both 16-bit fields, so wProcessorArchitecture reads the low half at
        /// offset 0 and wReserved the high half.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct _PROCESSOR_INFO_UNION
        {
            [FieldOffset(0)]
            internal uint dwOemId;
            [FieldOffset(0)]
            internal ushort wProcessorArchitecture;
            [FieldOffset(2)]
            internal ushort wReserved;
        }


        #region GetOSAndEdition
        /// <summary>
        /// Gets OS Name
        /// </summary>
        /// <returns>OS with edition.</returns>
        public static string GetOSAndEdition()
        {
            // Any version not matched below, such as 10.0, is returned as "Invalid".
            string osInfo = "Invalid";


            Version version = new Version(GetOSVersionMajor(), GetOSVersionMinor());
            // Example: WMI version "6.1.7601" gives major 6 and minor 1, so the name comes from
            // GetWindows7ID, while 6.3 gives the fixed "Win81".
            if (version.Major == 5 && version.Minor == 1)       //XP
            {
                osInfo = OSEditionHelperClass.GetWindowsXPID();
            }
            else if (version.Major == 6 && version.Minor == 0)  //vista
            {
                osInfo = OSEditionHelperClass.GetWindowsVistaID();
            }
            else if (version.Major == 6 && version.Minor == 1)  //win7
            {
                osInfo = OSEditionHelperClass.GetWindows7ID();
            }
            else if (version.Major == 6 && version.Minor == 2)  //win8
            {
                osInfo = "Win8";
            }
            else if (version.Major == 6 && version.Minor == 3)  //win8.1
            {
                osInfo = "Win81";
            }
            else if (version.Major == 6 && version.Minor == 4)  //win8.2
            {
                osInfo = "Win82";
            }
            else if (version.Major == 7 && version.Minor == 0)  //win9
            {
                osInfo = "Win9";
            }

            return osInfo;
        }
        #endregion


        /// <summary>
        /// Get OS service pack.
        /// </summary>
        public static int GetServicePack()
        {
            int iServicePack = 0;

            // Example: "Service Pack 3" becomes "3" and gives 3; "Service Pack 2, v.3311" is cut
            // at the comma to "2"; an empty or non-numeric value gives 0.
            if (!string.IsNullOrEmpty(Environment.OSVersion.ServicePack))
            {
                string servicePack = Environment.OSVersion.ServicePack;
                servicePack = servicePack.Replace("Service Pack ", "");
                if (servicePack.Contains(","))
                {
                    servicePack = servicePack.Remove(servicePack.IndexOf(','));
                }
                int temp = 0;
                if (int.TryParse(servicePack, out temp))
                {
                    iServicePack = temp;
                }
            }           

            return iServicePack;
        }

        

        /// <summary>
        /// Get OS build number.
        /// </summary>
        public static int GetBuildNumber()
        {
         
            // Unlike the major and minor version used by GetOSAndEdition, the build number comes
            // from Environment.OSVersion, not WMI.
            return Environment.OSVersion.Version.Build;
        }
       
        /// <summary>
        /// This module get system production infomation.
        /// </summary>
        public static void GetSystemInformation(ref string mtm, ref string systemBrand, ref string systemSubBrand, ref string systemFamily)
        {
            // The ref values are assigned only as far as the code gets before any exception, which
            // is swallowed, so the caller should pre-fill them with defaults.
            try
            {
                string deviceIDText = "";
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_ComputerSystemProduct");
                // Only the first product object is read: its Name becomes mtm and its Version is
                // parsed below.
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    mtm = queryObj["Name"] as string;
                    deviceIDText = queryObj["Version"] as string;
                    break;
                }

                // The match ignores case, so any Version containing "think" gives "Think";
                // everything else, including an empty string, gives "Idea".
                if (deviceIDText.ToLower().Contains("think"))
                {
                    systemBrand = "Think";
                }
                else
                {
                    systemBrand = "Idea";
                }
                
                //Here, the name is like "<sub-brand> <family>"
                if (deviceIDText.Contains(" "))
                {
                    // The split is at the first space: "Alpha Beta Gamma" gives sub-brand "Alpha"
                    // and family "Beta Gamma".
                    systemSubBrand = deviceIDText.Substring(0, deviceIDText.IndexOf(" "));
                    systemFamily = deviceIDText.Substring(deviceIDText.IndexOf(" ") + 1);
                }
                else
                {
                    // A Version with no space becomes the sub-brand as a whole, with an empty
                    // family.
                    systemSubBrand = deviceIDText;
                    systemFamily = "";
                }
            }
            catch (Exception)
            {
            }
        }




        #region GetOSVersionMajor
        /// <summary>
        /// -1 means not yet fetched. A failed parse stores 0, which is then cached like a real
        /// value.
        /// </summary>
        private static int osversionmajor = -1;   //record the os major version
        /// <summary>
        /// Get the system major version.
        /// </summary>
        /// <returns>the system major version.</returns>
        private static int GetOSVersionMajor()
        {
            // Later calls return the cached value without another WMI query.
            if (osversionmajor != -1)
            {
                return osversionmajor;
            }
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_OperatingSystem");
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    string version = queryObj["Version"].ToString();
                    // Example: "6.1.7601" splits into "6", "1" and "7601", so the major version is
                    // 6.
                    int.TryParse(version.Split('.')[0], out osversionmajor);
                    break;
                }
            }
            catch (Exception)
            {
            }

            return osversionmajor;
        }      
        #endregion


        #region GetOSVersionMinor
        /// <summary>
        /// Cached the same way as the major version, from a separate WMI query.
        /// </summary>
        private static int osversionminor = -1; //record the os minor version
        /// <summary>
        /// Get the system minor version.
        /// </summary>
        /// <returns>The system minor version.</returns>
        private static int GetOSVersionMinor()
        {
            if (osversionminor != -1)
            {
                return osversionminor;
            }
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_OperatingSystem");
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    string version = queryObj["Version"].ToString();
                    // Takes the second dot-separated part, so "6.3.9600" gives 3.
                    int.TryParse(version.Split('.')[1], out osversionminor);
                    break;
                }
            }
            catch (Exception)
            {
            }

            return osversionminor;
        }

        #endregion
    }
}
