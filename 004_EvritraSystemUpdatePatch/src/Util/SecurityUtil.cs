/*
 * Provides Windows security helpers: detecting Vista or later, checking Administrator membership,
 * drawing the UAC shield on a button, granting a user inheritable full control under a folder, and
 * probing whether an executable needs elevation. The probe declares its own Win32 structures and
 * kernel32 imports. It creates the target process suspended and ends it at once, so only the
 * creation result matters. All methods are static and share no state.
 */
namespace Evritra.SystemUpdatePatch.Util
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using System.Security.Principal;    
    using System.IO;
    using System.Threading;
    using System.Security.AccessControl;
    using Evritra.SystemUpdatePatch.Util.Logging;
    using Evritra.SystemUpdatePatch.SupEnvironment;

    class SecurityUtil
    {
		#region Import Window API

        /// <summary>
        /// Sequential Unicode layout matching the Win32 STARTUPINFO structure; a zero-filled
        /// instance is passed to CreateProcess.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public Int32 cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public Int32 dwX;
            public Int32 dwY;
            public Int32 dwXSize;
            public Int32 dwYSize;
            public Int32 dwXCountChars;
            public Int32 dwYCountChars;
            public Int32 dwFillAttribute;
            public Int32 dwFlags;
            public Int16 wShowWindow;
            public Int16 cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }

        internal struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public int dwProcessId;
            public int dwThreadId;
        }

        public struct SECURITY_ATTRIBUTES 
        {
            public int nLength;
            /// <summary>
            /// A raw pointer field, so this assembly must be compiled with unsafe code enabled.
            /// Left null, it asks for the default security descriptor.
            /// </summary>
            public unsafe byte* lpSecurityDescriptor;
            public int bInheritHandle;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool CreateProcess(
           string lpApplicationName, string lpCommandLine, ref   SECURITY_ATTRIBUTES lpProcessAttributes,
           ref SECURITY_ATTRIBUTES lpThreadAttributes, bool bInheritHandles, uint dwCreationFlags,
           IntPtr lpEnvironment, string lpCurrentDirectory, [In] ref STARTUPINFO lpStartupInfo,
           out PROCESS_INFORMATION lpProcessInformation);

        [DllImport("kernel32.dll")]
        static extern bool CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll")]
        static extern int TerminateProcess(IntPtr hProcess, uint uExitCode);                

        /// <summary>
        /// Passed as dwCreationFlags to CreateProcess, where 4 is the CREATE_SUSPENDED flag. The
        /// probed program's main thread therefore never starts running.
        /// </summary>
        private const uint SUSPEND_PRIORITY_CLASS = 4;

        [DllImport("Kernel32.dll")]
        static extern bool GetExitCodeProcess(IntPtr hProcess, ref uint lpExitCode);

        [DllImport("Kernel32.dll")]
        static extern uint GetLastError();

        [DllImport("user32")]
        public static extern uint SendMessage(IntPtr hWnd, uint msg, uint wParam, uint lParam);

        internal const int BCM_FIRST = 0x1600; //Normal button
        internal const int BCM_SETSHIELD = (BCM_FIRST + 0x000C); //Elevated button

		#endregion

        internal static bool IsVistaOrHigher()
        {
            // Major version 6 is the first with UAC, so Vista and every later release pass.
            return Environment.OSVersion.Version.Major >= 6;
        }

        internal static bool IsAdmin()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);

            // Under UAC, an administrator's filtered token is not in this role until the process
            // runs elevated.
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        internal static void AddShieldToButton(Button b)
        {
            // The shield is only drawn on system-styled buttons, so FlatStyle.System must be set
            // before BCM_SETSHIELD is sent. A nonzero lParam turns the shield on.
            b.FlatStyle = FlatStyle.System;
            SendMessage(b.Handle, BCM_SETSHIELD, 0, 0xFFFFFFFF);
        }

        internal static void GrantAccessToFolder(string folder, string user)
        {
            try
            {
                DirectoryInfo dInfo = new DirectoryInfo(folder);
                DirectorySecurity dSecurity = dInfo.GetAccessControl();
                // Both rules are InheritOnly, so they apply to files (ObjectInherit) and
                // subfolders (ContainerInherit) under the folder but not to the folder itself. Any
                // failure, such as a missing folder or an unknown user, is silently ignored.
                dSecurity.AddAccessRule(new FileSystemAccessRule(user,
                    FileSystemRights.FullControl,
                    InheritanceFlags.ObjectInherit,
                    PropagationFlags.InheritOnly,
                    AccessControlType.Allow));

                dSecurity.AddAccessRule(new FileSystemAccessRule(user,
                    FileSystemRights.FullControl,
                    InheritanceFlags.ContainerInherit,
                    PropagationFlags.InheritOnly,
                    AccessControlType.Allow));

                dInfo.SetAccessControl(dSecurity);
            }
            catch(Exception)
            {
            }
        }

        internal static bool IsElevationRequired(string AppPath)
        {
            PROCESS_INFORMATION PI = new PROCESS_INFORMATION();
            STARTUPINFO SI = new STARTUPINFO();
            SECURITY_ATTRIBUTES sa1 = new SECURITY_ATTRIBUTES();
            SECURITY_ATTRIBUTES sa2 = new SECURITY_ATTRIBUTES();
            // CreateProcess expects nLength to hold the structure size.
            sa1.nLength = Marshal.SizeOf(sa1);
            sa2.nLength = Marshal.SizeOf(sa2);
            uint exitCode = 0;
            try
            {
                // SetLastError on the import lets GetLastWin32Error read the failure code. Success
                // leaves exitCode at 0, so the method returns false.
                if (!CreateProcess(AppPath, null, ref   sa1, ref   sa2, false, SUSPEND_PRIORITY_CLASS, IntPtr.Zero, null, ref   SI, out  PI))
                {
                    exitCode = (uint)Marshal.GetLastWin32Error();
                }
                else
                {
                    //You don't need to actually resume the process.  
                    TerminateProcess(PI.hProcess, exitCode);
                }
                CloseHandle(PI.hThread);
                CloseHandle(PI.hProcess);

                //CODE 740 = ERROR_ELEVATION_REQUIRED  
                if (exitCode == 740)
                {
                    // Only error 740 counts as needing elevation; any other creation failure, such
                    // as a missing file, returns false.
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                // Any exception during the probe is treated as needing elevation.
                return true;
            }
        }
    }
}
