/*
 * Passed to CreateProcessAsUser to describe the new process's window. The field order must match
 * the native struct.
 */
using System;
using System.Runtime.InteropServices;

namespace sup_wermonitor
{
    /// <summary>
    /// CreateProcessAsUser's startup settings of the new process's window, in the Win32 layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    internal struct STARTUPINFO
    {
        /// <summary>
        /// Must hold the struct's marshaled size.
        /// </summary>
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
        /// <summary>
        /// Chooses which of the other fields the system reads. wShowWindow, for example, counts
        /// only when its matching flag is set.
        /// </summary>
        public Int32 dwFlags;
        public Int16 wShowWindow;
        public Int16 cbReserved2;
        public IntPtr lpReserved2;
        public IntPtr hStdInput;
        public IntPtr hStdOutput;
        public IntPtr hStdError;
    }
}
