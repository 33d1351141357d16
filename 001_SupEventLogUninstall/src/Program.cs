/*
 * Removes an event source and then its event log, returning the outcome as the exit code.
 */
using System.Diagnostics;

namespace SupEventLogUninstall {
    internal class Program {
        private const string Source = "System Update Patch";
        private const string LogName = "Evritra-System Update Patch/Admin";

        private static int Main(string[] args) {
            // Stays 1 when the log is absent, even if the source was removed; only deleting the
            // log gives 0.
            int exitCode = 1;
            try {
                if (EventLog.SourceExists(Source)) {
                    EventLog.DeleteEventSource(Source);
                }
				
                if (EventLog.Exists(LogName)) {
                    EventLog.Delete(LogName);
                    exitCode = 0;
                }
            } catch {
                // Any exception from either step gives -1.
                exitCode = -1;
            }
            return exitCode;
        }
    }
}
