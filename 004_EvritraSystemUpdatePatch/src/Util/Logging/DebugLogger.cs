/*
 * Appends plain-text debug lines to one log file per process run. The static constructor picks the
 * file name once, from the start time in yyyyMMddHHmmss form plus the first five characters of a
 * new Guid, inside a Logs folder under the common application data directory, and creates that
 * folder if it is missing. Each write opens the file in append mode and closes it again, and any
 * exception during setup or writing is swallowed, so logging never stops the caller.
 */
using System;
using System.IO;

namespace Evritra.SystemUpdatePatch.Util.Logging
{
    class DebugLogger
    {
        private static string stringLogPath;
        static DebugLogger()
        {
            // The Guid fragment keeps two runs started in the same second from sharing one file.
            stringLogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                         @"Evritra\SUP\Logs\" + DateTime.Now.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture)
                                         + "_" + Guid.NewGuid().ToString().Substring(0, 5) + ".log");
            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(stringLogPath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(stringLogPath));
                }
            }
            catch
            {
            }
        }

        internal static void WriteMessage(string msg)
        {
            try
            {
                // Opening in append mode creates the file on first use and keeps earlier lines;
                // the using block closes it after every message.
                using (StreamWriter sw = new StreamWriter(stringLogPath, true))
                {
                    sw.WriteLine(msg);
                }
            }
            catch
            {
            }
        }

        internal static void WriteException(Exception ex)
        {
            try
            {
                using (StreamWriter sw = new StreamWriter(stringLogPath, true))
                {
                    sw.WriteLine(ex.Message);
                    sw.WriteLine(ex.StackTrace);
                }
            }
            catch
            {
            }
        }
    }
}
