/*
 * Runs a patch in two child processes. The first is an extractor that unpacks the patch file into
 * a fresh folder. The second is an install command, taken from the patch data, that runs from that
 * folder. The constructors fill every path, argument and exit-code field from the PatchInfo and
 * file path, and create that folder on disk, so Install can be called right after construction.
 * Install calls Extract first and returns false if extraction fails. It then matches the install
 * exit code against the patch's expected codes; failures set ConfigManager.SUPReturnCode and yield
 * false.
 */
using System;
using System.IO;
using System.Diagnostics;
using Evritra.SystemUpdatePatch.Core;
using System.Threading;
using Evritra.SystemUpdatePatch.Util;
using Evritra.SystemUpdatePatch.Util.Logging;
using System.ComponentModel;
using Evritra.SystemUpdatePatch.SupEnvironment;
using Evritra.SystemUpdatePatch.Util.LocalMachine;

namespace Evritra.SystemUpdatePatch.Engine
{
    class PatchInstaller
    {
        /// <summary>
        /// Source of the install command's file name, arguments and expected exit codes. It is read
        /// only by GetcabFilePatchInfo, so it must be non-null with a non-null InstallCommand or
        /// construction throws.
        /// </summary>
        private Evritra.SystemUpdatePatch.Core.PatchInfo p;
        
        /// <summary>
        /// Full path of the patch file that the extraction runs; it is split into a directory, used
        /// as the extraction working directory, and a file name, used as the command.
        /// </summary>
        private string cabFilePath;
        private string extractWorkingDir;
        private string extractCommand;
        private string extractArgs;

        /// <summary>
        /// Random folder under ConfigManager.ExecuteFolder that the extractor unpacks into and the
        /// install command then runs from.
        /// </summary>
        private string installWorkingDir;
        private string installCommand; //*.exe file path
        private string installArgs;
        /// <summary>
        /// Exit codes that count as a successful install.
        /// </summary>
        private int[] expectedInstallRetCodes;
        /// <summary>
        /// Exit codes that count as a known install failure; a list holding only -100 is treated
        /// the same as no list.
        /// </summary>
        private int[] expectedInstallFailureRetCodes;

        /// <summary>
        /// Optional progress sink; when it is null, nothing is reported.
        /// </summary>
        private BackgroundWorker bWorker;

        /// <summary>
        /// Returns true only when extraction exits with 0 and the install exit code passes the
        /// expected-code checks below. Every caught exception, including a declined elevation
        /// prompt, leaves the result false.
        /// </summary>
        public bool Install(bool bSelfUpdate)
        {
            if (!Extract())
            {
                return false;
            }
            
            bool blInstallSuccess = false;
            int exitCode = int.MinValue;

            // The switch is appended to the field itself, so each Install(true) call on the same
            // instance adds another copy.
            if (bSelfUpdate)
            {
                //The argsPath argument indicates that the installation StubExe.exe is invoked by SUP
                installArgs += " /argsPath \"" + ConfigManager.ExecuteFolder + "\"";
            }
                       
            // The install command is resolved relative to installWorkingDir, so it must be one of
            // the files the extractor just unpacked there.
            ProcessStartInfo psi = new ProcessStartInfo(Path.Combine(installWorkingDir, installCommand), installArgs);
            psi.WorkingDirectory = installWorkingDir;

            Process proc = new Process();
            proc.StartInfo = psi;

            // The "runas" verb is set only when the process is not already an administrator and
            // the target needs elevation. The shell then shows the elevation prompt, and a
            // declined prompt comes back from Start as the Win32Exception handled below.
            if (SecurityUtil.IsVistaOrHigher() && !SecurityUtil.IsAdmin() && SecurityUtil.IsElevationRequired(installWorkingDir + "\\" + installCommand))
            {
                proc.StartInfo.Verb = "runas"; //Elevated execution or something? http://msdn.microsoft.com/en-us/library/bb756946.aspx
            }

            int percent;
            try
            {
                proc.Start();

                // Install progress starts where extraction stopped at 20 and gains one every 500
                // ms until 90, so it tracks elapsed time rather than real work. For example, a 10
                // second install gives about 20 ticks and ends near 40.
                percent = 20;

                while (!proc.HasExited)
                {
                    if (bWorker != null)
                    {
                        if (20 <= percent && percent < 90)
                        {
                            percent++;
                            bWorker.ReportProgress(percent);

                            Thread.Sleep(500);
                        }
                    }
                }

                // ExitCode can be read only after the loop has seen HasExited become true.
                exitCode = proc.ExitCode;

                #region Verify with the expected return codes, issue IM-31
                // With a real failure list, failure codes are checked first, so a code in both
                // lists counts as failure. A code in neither list sets UnexpectedError. For
                // example, with failures {2} and successes {0, 1}: exit 1 passes, exit 2 gives
                // UpdateInstallFailed and exit 5 gives UnexpectedError.
                if (expectedInstallFailureRetCodes != null && (expectedInstallFailureRetCodes.Length != 1 || expectedInstallFailureRetCodes[0] != -100))
                {
                    if (Array.Exists(expectedInstallFailureRetCodes, (delegate(int i) { return i == exitCode; })))
                    {
                        ConfigManager.SUPReturnCode = RetCode.UpdateInstallFailed; //fix IM-465
                        blInstallSuccess = false;

                    }
                    else if (Array.Exists(expectedInstallRetCodes, (delegate(int i) { return i == exitCode; })))
                    {
                        blInstallSuccess = true;
                    }
                    else
                    {
                        EventLogger.WriteError(String.Format("The return code of install command \"{0}\", installArgs \"{1}\" in working directory \"{2}\" is {3},"
                                                    + " which does not match any of the expected return codes.", installCommand, installArgs, installWorkingDir, exitCode));

                        ConfigManager.SUPReturnCode = RetCode.UnexpectedError;
                        blInstallSuccess = false;
                    }
                }
                else
                {
                    // Without a usable failure list, any code outside the success list is logged
                    // and reported as UpdateInstallFailed rather than UnexpectedError.
                    if (Array.Exists(expectedInstallRetCodes, (delegate(int i) { return i == exitCode; })))
                    {
                        blInstallSuccess = true;
                    }
                    else
                    {
                        EventLogger.WriteError(String.Format("The return code of install command \"{0}\", installArgs \"{1}\" in working directory \"{2}\" is {3},"
                                                    + " which does not match any of the expected return codes.", installCommand, installArgs, installWorkingDir, exitCode));

                        ConfigManager.SUPReturnCode = RetCode.UpdateInstallFailed;
                        blInstallSuccess = false;
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                EventLogger.WriteException("Exception occurred while installing patch. Error Message: \n" + ex.Message);
                // Only a Win32Exception is inspected further; any other exception is just logged,
                // leaving the result false and SUPReturnCode unchanged.
                Win32Exception win32Exception = ex as Win32Exception;
                if (null != win32Exception)
                {
                    // 1223 is the Win32 "operation cancelled" code, which Process.Start raises
                    // when the user declines the elevation prompt.
                    if (win32Exception.NativeErrorCode == 1223)  //user canceled the process 
                    {
                        //fix fatal error IM-13
                        if (ConfigManager.UpdateMode == UpdateModeEnum.UpdatePatch)
                        {
                            // In UpdatePatch mode the cancel is recorded through SUPReturnCode and
                            // logged with that code's numeric value.
                            ConfigManager.SUPReturnCode = RetCode.InvokedByLimitUser;
                            EventLogger.WriteError("User cancel search and download process. return code:" + (int)RetCode.InvokedByLimitUser);
                        }
                        else
                        {
                            // In any other mode, a declined prompt only sets the process exit code
                            // to 1, and no SUPReturnCode is recorded.
                            System.Environment.ExitCode = 1;
                        }
                    }
                }
            }
            finally
            {
                // Close releases the process handle whether Start threw, the exit code check
                // failed or everything succeeded.
                if (proc != null)
                    proc.Close();
            }
            return blInstallSuccess;
        }

        /// <summary>
        /// extract the patch into a directory
        /// </summary>
        private bool Extract()
        {
            // Extraction succeeds only on exit code 0. A non-zero code is logged, and an exception
            // is logged and swallowed; both return false, so Install stops before running
            // anything.
            bool extracted = false;
            int exitCode = int.MinValue;

            ProcessStartInfo psi = new ProcessStartInfo(Path.Combine(extractWorkingDir, extractCommand), extractArgs);
            psi.WorkingDirectory = extractWorkingDir;

            Process proc = new Process();
            proc.StartInfo = psi;

            try
            {
                proc.Start();

                // Extraction progress rises by one every 200 ms from 1 to 20, filling the first
                // fifth in about 4 seconds, then holds until the extractor exits.
                int percent = 0;

                while (!proc.HasExited)
                {
                    if (bWorker != null)
                    {
                        if (0 <= percent && percent < 20)
                        {
                            percent++;
                            bWorker.ReportProgress(percent);

                            Thread.Sleep(200);
                        }
                    }
                }

                exitCode = proc.ExitCode;

                if (0 == exitCode)
                {
                    extracted = true;
                }
                else
                {
                    EventLogger.WriteError(String.Format("The return code of extract command \"{0}\", extractArgs \"{1}\" in working directory \"{2}\" is {3}."
                                                + " which does not match any of the expected return codes.", extractCommand, extractArgs, extractWorkingDir, exitCode));
                }
            }
            catch (Exception ex)
            {
                EventLogger.WriteException("Exception occurred while extracting patch. Error Message: \n" + ex.Message);
            }
            finally
            {
                if (proc != null)
                    proc.Close();

            }
            return extracted;
        }

        /// <summary>
        /// helper private method to initialize some class fields that are based on the patch object
        /// since they use the same information
        /// </summary>
        public void GetcabFilePatchInfo()
        {
            // Make a random install folder path
            string sInstallFolder = Path.Combine("ExtractFolder", Path.GetRandomFileName().Replace(".", ""));
            // GetRandomFileName returns an 8.3 name such as "abcdefgh.ijk". Dropping the dot gives
            // an 11-character folder, for example ExecuteFolder\ExtractFolder\abcdefghijk, so each
            // instance gets its own extraction target.
            installWorkingDir = Path.Combine(ConfigManager.ExecuteFolder, sInstallFolder);

            // The folder is created at construction time, before any process runs, so the
            // extractor is pointed at a directory that already exists.
            if (!Directory.Exists(installWorkingDir))
            {
                Directory.CreateDirectory(installWorkingDir);
            }

            extractCommand = Path.GetFileName(cabFilePath);
            // Tells the extractor to unpack silently into installWorkingDir; the quotes keep a
            // path containing spaces as one argument.
            extractArgs = "/VERYSILENT /DIR=\"" + installWorkingDir + "\"";

            extractWorkingDir = Path.GetDirectoryName(cabFilePath);
            installCommand = p.InstallCommand.FileName;
            installArgs = p.InstallCommand.Arguments;
            expectedInstallRetCodes = p.InstallCommand.ExpectedReturnCodes;
            expectedInstallFailureRetCodes = p.InstallCommand.ExpectedFailureReturnCodes;
        }

        /// <summary>
        /// Constructor takes the file path as a parameter
        /// </summary>
        /// <param name="p"></param>
        /// <param name="cabFilePath"></param>
        public PatchInstaller(PatchInfo p, string cabFilePath)
        {
            this.p = p;
            this.cabFilePath = cabFilePath;
            GetcabFilePatchInfo();
        }

        /// <summary>
        /// Same as the first constructor, plus the worker that receives progress. The worker needs
        /// WorkerReportsProgress set to true, or ReportProgress throws InvalidOperationException.
        /// </summary>
        public PatchInstaller(PatchInfo p, string cabFilePath, BackgroundWorker bgw)
        {
            this.p = p;
            this.cabFilePath = cabFilePath;
            bWorker = bgw;
            GetcabFilePatchInfo();
        }

    }
}
