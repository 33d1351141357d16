using System;
using System.Diagnostics;
using System.Security;

namespace Evritra.SystemUpdatePatch.Util.Logging
{
    class EventLogger
    {
        private const string Source = "System Update Patch";

        private const string LogName = "Evritra-System Update Patch/Admin";

        /// <summary>
        /// These IDs are written with each entry. Exception and Error share the Error entry type
        /// and differ only by this ID.
        /// </summary>
        private const int ExceptionID = 1;
        private const int ErrorID = 2;
        private const int WarningID = 3;
        private const int AuditSuccessID = 4;
        private const int AuditFailureID = 5;

        /// <summary>
        /// Creating an event source needs administrator rights. If it fails, the error goes to
        /// DebugLogger, and later WriteEntry failures are ignored by the write methods.
        /// </summary>
        static EventLogger()
        {
            try
            {
                // Only a missing source is registered, so an existing source keeps the log it is
                // already bound to.
                if (!EventLog.SourceExists(Source))
                {
                    // We are using the new Windows feature where you can directly send messages to a regular log file. You need to specify a log name parameter here. 
                    // Here we have chosen system update patch to be the custom event log's name.
                    // For more information, please take a look at http://windows7center.com/windows-vista-events-and-windows-7-events/.
                    EventLog.CreateEventSource(Source, LogName);
                }
            }
            catch (SecurityException se)
            {
                DebugLogger.WriteException(se);
            }
            catch (Exception ex)
            {
                DebugLogger.WriteException(ex);
            }
        }

        #region Methods for Writing Out Events
        /// <summary>
        /// Write a 'Exception' level event
        /// </summary>
        /// <param name="description">
        /// Description of the exception that just occurred
        /// </param>
        public static void WriteException(string description)
        {
            try
            {
                EventLog.WriteEntry(Source, description, EventLogEntryType.Error, ExceptionID);
            }
            catch { } // Disregard failures
        }

        /// <summary>
        /// Write a 'Error' level event
        /// </summary>
        /// <param name="description">
        /// Description of the error that just occurred
        /// </param>
        public static void WriteError(string description)
        {
            try
            {
                EventLog.WriteEntry(Source, description, EventLogEntryType.Error, ErrorID);
            }
            catch { } // Disregard failures
        }

        /// <summary>
        /// Write a 'Warning' level event
        /// </summary>
        /// <param name="description">
        /// Description of the warning that just occurred
        /// </param>
        public static void WriteWarning(string description)
        {
            try
            {
                EventLog.WriteEntry(Source, description, EventLogEntryType.Warning, WarningID);
            }
            catch { } // Disregard failures
        }

        /// <summary>
        /// Write an 'Info' level event
        /// </summary>
        /// <param name="description">
        /// Description of the info that just occurred
        /// </param>
        public static void WriteInfo(string description)
        {
            try
            {
                // No ID is given, so info entries carry event ID 0.
                EventLog.WriteEntry(Source, description, EventLogEntryType.Information);
            }
            catch { } // Disregard failures
        }
        #endregion
    }
}
