/*
 * Filled by the toolhelp process walk. Field order and types must match the native struct for
 * marshaling.
 */
using System;
using System.Runtime.InteropServices;

namespace sup_wermonitor
{
    /// <summary>
    /// One process of a CreateToolhelp32Snapshot, in the Win32 layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    internal struct PROCESSENTRY32
    {
        /// <summary>
        /// Must be set to the struct's marshaled size before the first walk call.
        /// </summary>
        internal UInt32 dwSize;
        internal UInt32 cntUsage;
        internal UInt32 th32ProcessID;
        internal IntPtr th32DefaultHeapID;
        internal UInt32 th32ModuleID;
        internal UInt32 cntThreads;
        internal UInt32 th32ParentProcessID;
        internal Int32 pcPriClassBase;
        internal UInt32 dwFlags;
        /// <summary>
        /// A fixed inline buffer of 260 characters whose character width follows CharSet.Auto.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        internal string szExeFile;
    }
}
