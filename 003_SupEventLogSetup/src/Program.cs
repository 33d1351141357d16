/*
 * Registers an event source under a custom Windows event log if it isn't registered yet, and
 * reports the outcome as the exit code.
 */
using System.Diagnostics;

namespace SupEventLogSetup
{
    class Program
    {
        private const string Source = "System Update Patch";
        private const string LogName = "Evritra-System Update Patch/Admin";

        static int Main(string[] args)
        {
            // Exit codes: 1 means the source already existed, 0 means it was created, and -1 means
            // an exception occurred.
            int result = 1;
            try
            {
                if (!EventLog.SourceExists(Source))
                {
                    EventLog.CreateEventSource(Source, LogName);
                    result = 0;
                }
            }
            catch
            {
                result = -1;
            }
            return result;
        }
    }
}
