namespace sup_wermonitor
{
    /// <summary>
    /// Win32 flag values.
    /// </summary>
    internal class Win32Enum
    {
        /// <summary>
        /// What CreateToolhelp32Snapshot includes.
        /// </summary>
        internal enum SNAPSHOT_FLAGS : uint
        {
            SNAPPROCESS = 0x00000002 // TH32CS_SNAPPROCESS
        }
    }
}
