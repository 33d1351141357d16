using System;

namespace sup_wermonitor
{
    /// <summary>
    /// CreateProcess's out parameter, includes process handle and thread handle, process id and thread id 
    /// </summary>
    internal struct PROCESS_INFORMATION
    {
        /// <summary>
        /// Layout must match the native struct field for field, because it is filled by native
        /// code.
        /// </summary>
        internal IntPtr hProcess; //process handle
        internal IntPtr hThread; //thread handle
        internal int dwProcessId; //process id
        internal int dwThreadId; // thread id
    };

}
