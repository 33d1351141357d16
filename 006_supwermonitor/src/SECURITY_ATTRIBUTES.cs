/*
 * Mirrors the Win32 SECURITY_ATTRIBUTES structure field for field for interop.
 */
namespace sup_wermonitor
{
    internal struct SECURITY_ATTRIBUTES
    {
        internal int nLength;
        internal System.IntPtr lpSecurityDescriptor;
        internal bool bInheritHandle;
    }
}
