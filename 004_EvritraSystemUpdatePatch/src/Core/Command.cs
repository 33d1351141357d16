/*
 * Runs one external program with fixed arguments and decides success by whether its exit code is
 * in an expected list. Run hands the work to ExecuteCommand, which rebuilds the program path from
 * the file name part of FileName and the working directory, starts the process, blocks until it
 * ends and returns its exit code. SetWorkingDirectory must be called before Run, because the path
 * is resolved against that directory; left empty, it resolves against the current directory. When
 * no process could be started, the exit code stays int.MinValue, and Run still compares that value
 * against the list.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Collections.Generic;
using Evritra.SystemUpdatePatch.Util.Logging;
using Evritra.SystemUpdatePatch.Util;
using Evritra.SystemUpdatePatch.SupEnvironment;
using System.IO;
using System.Windows.Forms;

namespace Evritra.SystemUpdatePatch.Core
{
    class Command
    {
        /// <summary>
        /// inRetCodes is the list Run checks, so it must not be null.
        /// </summary>
        internal Command(string inFileName, string inArguments, int[] inRetCodes)
        {
            m_fileName = inFileName;
            m_arguments = inArguments;
            m_expectedReturnCodes = inRetCodes;
        }

        #region Constructor of Command which added new parameter inFailureRetCodes
        /// <summary>
        /// The failure codes are only exposed through ExpectedFailureReturnCodes; Run's success
        /// check reads only inRetCodes.
        /// </summary>
        internal Command(string inFileName, string inArguments, int[] inRetCodes, int[] inFailureRetCodes)
        {
            m_fileName = inFileName;
            m_arguments = inArguments;
            m_expectedReturnCodes = inRetCodes;
            m_expectedFailureReturnCodes = inFailureRetCodes;
        }
        #endregion



        internal string FileName { get { return m_fileName; } }
        internal string Arguments { get { return m_arguments; } }
        internal int[] ExpectedReturnCodes { get { return m_expectedReturnCodes; } }

        #region Return ExpectedFailureReturnCodes field
        internal int[] ExpectedFailureReturnCodes { get { return m_expectedFailureReturnCodes; } }
        #endregion

        /// <summary>
        /// Example: expected codes {0, 3010}; an exit code of 3010 returns true, while an exit of 1
        /// returns false and writes an error to the event log.
        /// </summary>
        public bool Run(bool hideWindow)
        {

            int result = ExecuteCommand(m_fileName, m_arguments, hideWindow);

            // Arrays implement IList<int>, so the cast gives Contains without copying the array.
            bool bResult = ((IList<int>)m_expectedReturnCodes).Contains(result);
            if (!bResult)
            {
                EventLogger.WriteError(string.Format("The return code of the command \"{0}\", arg \"{1}\" is {2}, which does not match any of the expected return codes.",
                    m_fileName, m_arguments, result));
            } 
            return bResult;
        }
        /// <summary>
        /// A rooted path is used as given; a relative one is joined to Environment.CurrentDirectory
        /// inside ExecuteCommand.
        /// </summary>
        public void SetWorkingDirectory(string workingDirectory)
        {
            this.workingDirectory = workingDirectory;
        }

        /// <summary>
        /// Run application.
        /// </summary>
        private int ExecuteCommand(string cmd, string arg, bool hideWindow)
        {
            // This sentinel is returned when cmd is null or empty, or when starting or waiting
            // throws.
            int exitCode = int.MinValue;
            if (!string.IsNullOrEmpty(cmd))
            {
                if (arg == null) arg = "";
                // Any directory part of cmd is dropped: with cmd "tools\setup.exe" and working
                // directory "C:\Pkg", the target is "C:\Pkg\setup.exe".
                string fileName = Path.GetFileName(cmd);
                string fullFileName = null;
                if (Path.IsPathRooted(workingDirectory))
                {
                    fullFileName = Path.Combine(workingDirectory, fileName);
                }
                else
                {
                    // With the default empty working directory, Path.Combine returns the current
                    // directory unchanged.
                    string fullWorkingDirectory = Path.Combine(
                        Environment.CurrentDirectory,
                            workingDirectory);
                 fullFileName = Path.Combine(fullWorkingDirectory, fileName);
                }

                // Quotes are added unless the name already starts with one. The elevation check and
                // Process get the path without them.
                if (!fullFileName.StartsWith("\""))
                {
                    fullFileName = "\"" + fullFileName + "\"";
                }

                Process myProcess = new Process();
                ProcessStartInfo startUpInfo = new ProcessStartInfo();
                startUpInfo.FileName = fullFileName.Trim('"');
                startUpInfo.Arguments = arg;
                if (hideWindow)
                {
                    // CreateNoWindow has an effect only when the shell is not used, so both
                    // settings are needed to hide the window.
                    startUpInfo.UseShellExecute = false;
                    startUpInfo.CreateNoWindow = true;
                }

                myProcess.StartInfo = startUpInfo;

                // The elevation check is made only on Vista or later and only when the process is
                // not already running as admin.
                if (SecurityUtil.IsVistaOrHigher() && !SecurityUtil.IsAdmin())
                {
                    if (SecurityUtil.IsElevationRequired(fullFileName.Trim('"')))
                    {
                        EventLogger.WriteInfo("Target application require elevation.");
                        // The verb is used only through the shell, so a hidden window gives way.
                        myProcess.StartInfo.UseShellExecute = true;
                        myProcess.StartInfo.Verb = "runas";
                    }
                }
                

                try
                {
                    myProcess.Start();
                    // This has no timeout, so the calling thread is blocked for as long as the
                    // child process runs.
                    myProcess.WaitForExit();
                    exitCode = myProcess.ExitCode;

                    myProcess.Close();
                }
                catch (Exception ex)
                {
                    Win32Exception winEx = ex as Win32Exception;
                    if (null != winEx)
                    {
                        // For native error 1223 the outcome is recorded globally: in UpdatePatch
                        // mode through SUPReturnCode, otherwise as process exit code 1. The
                        // exception is still logged and exitCode stays int.MinValue.
                        if (1223 == winEx.NativeErrorCode)
                        {
                            
                            if (ConfigManager.UpdateMode == UpdateModeEnum.UpdatePatch)
                            {
                                ConfigManager.SUPReturnCode = RetCode.InvokedByLimitUser;
                            }
                            else
                            {
                                
                                Environment.ExitCode = 1;
                                
                            }
                        }
                    }
                   
                    // Every caught exception is logged, including the 1223 case handled above.
                    EventLogger.WriteException(
                        string.Format("Exception occurred when executing command: \"{0}\", args: \"{1}\" in working directory: \"{2}\". Error message: {3}",
                        cmd, arg, workingDirectory, ex.Message));
                }
            }
            
            return exitCode;
        }

        private string m_fileName;
        private string m_arguments;
        private int[] m_expectedReturnCodes;
        private int[] m_expectedFailureReturnCodes;
        /// <summary>
        /// Defaults to empty, so a Command that never gets SetWorkingDirectory looks for its file
        /// in the current directory.
        /// </summary>
        private string workingDirectory = string.Empty;
    }
}
