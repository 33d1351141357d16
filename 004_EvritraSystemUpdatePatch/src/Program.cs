namespace Evritra.SystemUpdatePatch {
    using System;
    using System.Threading;
    using System.Windows.Forms;
    using Evritra.SystemUpdatePatch.Core;
    using Evritra.SystemUpdatePatch.Engine;
    using Evritra.SystemUpdatePatch.Exceptions;
    using Evritra.SystemUpdatePatch.SupEnvironment;
    using Evritra.SystemUpdatePatch.Util;
    using Evritra.SystemUpdatePatch.Util.Logging;
    using Evritra.SystemUpdatePatch.Gui;
    using System.Reflection;
    using System.Resources;
    using System.IO;
    using Evritra.MetricCollectionSDK;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;

    internal static class Program {
        private static NotifyIcon notifyIcon = null;
        static UIntPtr HKEY_CLASSES_ROOT = (UIntPtr)0x80000000u;
        static UIntPtr HKEY_CURRENT_USER = (UIntPtr)0x80000001u;
        static UIntPtr HKEY_LOCAL_MACHINE = (UIntPtr)0x80000002u;
        static UIntPtr HKEY_USERS = (UIntPtr)0x80000003u;
        static UIntPtr HKEY_CURRENT_CONFIG = (UIntPtr)0x80000005u;

        private const int SW_RESTORE = 9;
        private const int SW_SHOW = 5;
        [DllImport("user32.dll")]
        static extern IntPtr FindWindow(String strClassName, String strWindowName);

        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);

        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool Wow64RevertWow64FsRedirection(IntPtr ptr);

        [DllImport("Advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint RegOpenKeyEx([In] UIntPtr hKey, string lpSubKey, uint ulOptions, int samDesired, out IntPtr phkResult);
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern int RegSetValueEx(IntPtr hKey, string lpValueName, int Reserved, int dwType, string lpData, int cbData);

        private static void UnhandledExceptionTrapper(object sender, UnhandledExceptionEventArgs e) {
            EventLogger.WriteException(String.Format("Unhandled exception. Error message: {0}", e.ExceptionObject.ToString()));
            Environment.Exit((int)RetCode.UnexpectedError);
        }

        [STAThread]
        static int Main(string[] args) {
            // add UnhandledExceptionTrapper
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledExceptionTrapper);

            EventLogger.WriteInfo("Received arguments: " + Environment.CommandLine);

            bool isEnabled = ConfigManager.SupIsEnabled;
            if (!isEnabled) {
                EventLogger.WriteError("Sup is disabled by Active Directory.");
                return (int)RetCode.SupDisabledByAD;
            }

            DpiAutoSize.InitDpiRatio();
            MetricCollection.AppOpened("Open");

            // set the working directory to Sup's root folder.
            Directory.SetCurrentDirectory(ConfigManager.InstallDir);

            //check ui culture and set all the local cultures to English if current ui culture is not suppported
            SupEnvironmentManager.SetOverridingCurrentUICulture();

            ParameterParser arrParams = GetParser();
            if (arrParams == null)
                return 0;

            Mutex mutex = null;
            CheckSingleton(arrParams, ref mutex);

            ConfigManager.Title = arrParams["title"];
            if("" == ConfigManager.Title || null == ConfigManager.Title) {
                ConfigManager.Title = "System Update Patch";
            }

            ConfigManager.IconPath = arrParams["icon"];
            if (arrParams["calltype"] != null) {
                try {
                    ConfigManager.Calltype = (CallTypeEnum)Enum.Parse(typeof(CallTypeEnum), arrParams["calltype"].ToUpper());
                    ConfigManager.UpdateMode = UpdateModeEnum.UpdatePatch;
                    ConfigManager.Manifest = arrParams["manifest"];

                    if (!ValidateParameters(arrParams)) {
                        EventLogger.WriteError("The parameters passed in are insufficient or invalid. return code:" + (int)RetCode.ParamsInvalidForUpdate);
                        return (int)RetCode.ParamsInvalidForUpdate;
                    }
                } catch (Exception ex) {
                    EventLogger.WriteError("The parameters passed in are insufficient or invalid. return code:" + (int)RetCode.ParamsInvalidForUpdate + " ex:" + ex.Message);
                    return (int)RetCode.ParamsInvalidForUpdate;
                }
            }

            if (UpdateModeEnum.UpdatePatch == ConfigManager.UpdateMode) {
                if (CallTypeEnum.AUTO == ConfigManager.Calltype) {
                    ConfigManager.AskBeforeSearch = false;
                    ConfigManager.PromptOnlyPatchFound = true;
                } else {
                    ConfigManager.AskBeforeSearch = false;
                    ConfigManager.PromptOnlyPatchFound = false;
                    ConfigManager.FailFormType = FailFormTypeEnum.MANUALNOPATCH;
                }
            } else {//not update mode "UpdatePatch"
                ConfigManager.TVT = arrParams["tvt"];
            }

            CrashInformation crashInfo = null;
            UpdateInformation updateInfo = null;

            switch(ConfigManager.UpdateMode) {
                case UpdateModeEnum.WERPatch:
                    try {
                        crashInfo = CrashInformation.GetCrashInfoFromParameterParser(arrParams);
                        ConfigManager.CrashInformation = crashInfo;
                    } catch (ArgumentException) {
                        EventLogger.WriteException("Invalid or insufficient crash information. Return 3.");
                        return (int)RetCode.ParamsInvalid;
                    }
                    WorkObject.CrashInformation = crashInfo;
                    ConfigManager.SetIsCrashOccured();
                    if (!ConfigManager.IsCrashOccured) {
                        ConfigManager.SaveCurCrashInfoToReg("");
                    }

                    break;
                case UpdateModeEnum.UpdatePatch:
                    try {
                        updateInfo = UpdateInformation.GetUpdateInfoFromParameterParser(arrParams);
                    } catch (ArgumentException) {
                        EventLogger.WriteException("Invalid or insufficient update information. Return 23.");
                        return (int)RetCode.ParamsInvalidForUpdate;
                    }
                    WorkObject.UpdateInformation = updateInfo;
                    break;
            }

            MetricCollection.CheckForWERPatch();

            if (!ConfigManager.AskBeforeSearch) {//don't show the SearchDownloadPanel or ResultFailPanel,while try to get manifest and search patchs, 

                RetCode retCode = RetCode.UnexpectedError;

                try {

                    PatchSearcher pSearcher = null;
                    switch (ConfigManager.UpdateMode) {
                        case UpdateModeEnum.WERPatch:
                            pSearcher = new PatchSearcher(WorkObject.CrashInformation);
                            retCode = pSearcher.Search();
                            break;
                        case UpdateModeEnum.UpdatePatch:
                            pSearcher = new PatchSearcher(WorkObject.UpdateInformation);
                            retCode = pSearcher.Search();
                            break;
                    }

                } catch (Exception ex) {
                    if (ConfigManager.UpdateMode == UpdateModeEnum.UpdatePatch && ex is Exceptions.ConnectionFailureException) {
                        retCode = RetCode.ManifestDownloadFailed;
                        EventLogger.WriteError("Failed to download manifest file from server.");
                    } else {
                        EventLogger.WriteException(String.Format("Exception occurred while searching for patch. Error message: {0}", ex.Message));
                    }
                }
                if (retCode != RetCode.Success) {
                    if (!ConfigManager.PromptOnlyPatchFound && !ConfigManager.IsCrashOccured) {
                        EventLogger.WriteError("Failed to get available patch. Launch ResultFailForm.");
                        ConfigManager.SUPReturnCode = RetCode.FailAndReportWER; //set return code to FailAndReportWER
                    } else {
                        SupEnvironmentManager.CleanupExtractFolder();
                        if (ConfigManager.UpdateMode == UpdateModeEnum.WERPatch) {
                            MetricCollection.WERPatchNotFound("");
                            EventLogger.WriteError("Failed to get available patch. Return 2.");
                            return (int)RetCode.FailAndReportWER;
                        }

                        switch (retCode) {
                        case RetCode.ManifestDownloadFailed:
                            EventLogger.WriteError("SUP Failed to download manifest file in auto mode. return code:" + (int)RetCode.ManifestDownloadFailed);
                            break;

                        case RetCode.UpdateDownloadFailed:
                            EventLogger.WriteError("SUP Failed to download update in auto mode. return code:" + (int)RetCode.UpdateDownloadFailed);
                            break;

                        case RetCode.UpdateInstallFailed:
                            EventLogger.WriteError("SUP Failed to install update in auto mode. return code:" + (int)RetCode.UpdateInstallFailed);
                            break;

                        case RetCode.NoManifestFound:
                            EventLogger.WriteError("no manifest found on server in auto mode return code:" + (int)RetCode.NoManifestFound);
                            break;

                        case RetCode.NoUpdateFound:
                            EventLogger.WriteError("no suitable update found on server in auto mode. return code:" + (int)RetCode.NoUpdateFound);
                            break;

                        case RetCode.UserCancelForUpdate:
                        case RetCode.InvokedByLimitUser:
                            EventLogger.WriteError("User cancel search and download process in auto mode. return code:" + (int)RetCode.UserCancelForUpdate);
                            break;

                        case RetCode.UnexpectedError:
                            EventLogger.WriteError("unexpected error in auto mode. return code:" + (int)RetCode.UnexpectedError);
                            break;

                        default:
                            break;
                        }

                        if (retCode == RetCode.InvokedByLimitUser) {
                            ConfigManager.SUPReturnCode = RetCode.UserCancelForUpdate;
                        } else {
                            ConfigManager.SUPReturnCode = retCode;
                        }

                        return (int)ConfigManager.SUPReturnCode;
                    }
                }
            }

            try {
                Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException); // Catch all the unhandled exception.
                Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(UnhandledExceptionHandler);
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
                Application.ApplicationExit += new EventHandler(OnApplicationExit);

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                //If we are in auto mode and popup balloon tip, we should use different usage and not show
                //MainForm when user not clicking the notify icon.
                if (ConfigManager.Calltype == CallTypeEnum.AUTO && NotificationMethodEnum.BALLOON == ConfigManager.CurNotificationMethod) {
                    ResourceManager rm = new ResourceManager("Evritra.SystemUpdatePatch.Resx.Resource", Assembly.GetExecutingAssembly());
                    string notifyIconText = "A new update is available.";
                    if(""!=rm.GetString("IDS_UPDATEFOUND") && null!=rm.GetString("IDS_UPDATEFOUND")) {
                        notifyIconText = rm.GetString("IDS_UPDATEFOUND");
                    }

                    Program.notifyIcon = new NotifyIcon();
                    notifyIcon.Icon = ConfigManager.Icon;
                    notifyIcon.Visible = true;
                    notifyIcon.Text = notifyIconText;
                    notifyIcon.ShowBalloonTip(Int32.MaxValue, ConfigManager.Title, notifyIconText, ToolTipIcon.Info);
                    notifyIcon.Click += new EventHandler(notifyIcon_Click);

                    Application.Run();
                } else if (ConfigManager.Calltype == CallTypeEnum.AUTO && NotificationMethodEnum.QUIET == ConfigManager.CurNotificationMethod) {
                    EventLogger.WriteInfo("quiet mode finished, please check log for detail.");
                } else { //MANUAL mode,show MainForm
                    Application.Run(MainForm.Instance);
                }


                if (mutex != null) {
                    mutex.ReleaseMutex();
                }
            } catch (Exception ex) {
                EventLogger.WriteException(String.Format("Exception occurred while showing the windows. Error message: {0}", ex.Message));
                ConfigManager.SUPReturnCode = RetCode.UnexpectedError;
                Environment.ExitCode = (int)RetCode.UnexpectedError;
            }

            if (ConfigManager.UpdateMode == UpdateModeEnum.UpdatePatch) {
                return (int)ConfigManager.SUPReturnCode;
            } else {
                return Environment.ExitCode;
            }
        }

        //create NotifyIcon's click handling
        static void notifyIcon_Click(object sender, EventArgs e) {
            notifyIcon.Dispose();
            
            Thread threadGUI = new Thread(new ThreadStart(StartGUI));
            threadGUI.SetApartmentState(ApartmentState.STA);
            threadGUI.Name = "System Update Patch";
            threadGUI.Start();
        }
        //create a new thread,must STA for windows
        static void StartGUI() {
            Application.DoEvents();
            SupEnvironmentManager.SetOverridingCurrentUICulture(); //check ui culture and set all the local cultures to English if current ui culture is not suppported

            try {
                Application.Run(MainForm.Instance);
            } catch(Exception) {
                //just release unhandled exception
            }
            Application.Exit();
        }

        /// <summary>
        /// get commond line and init ParameterParser
        /// </summary>
        /// <returns></returns>
        static ParameterParser GetParser() {
            ParameterParser arrParams = new ParameterParser(Environment.GetCommandLineArgs());
            bool continueAfterSelfUpdate = false;
            if (!string.IsNullOrEmpty(arrParams["continueafterselfupdate"])) {
                continueAfterSelfUpdate = true;
            }
            ConfigManager.ContinueAfterSelfUpdate = continueAfterSelfUpdate;

            if (continueAfterSelfUpdate) {

                bool isFileExist = false;

                string argumentsFile = "arguments.txt";
                try {
                    string executeFolder = arrParams["continueafterselfupdate"];
                    if (Directory.Exists(executeFolder)) {
                        argumentsFile = Path.Combine(executeFolder, "arguments.txt");

                        string extractFolder = Path.Combine(executeFolder, "ExtractFolder");
                        if (Directory.Exists(extractFolder)) {
                            Directory.Delete(extractFolder, true);
                        }
                    }
                } catch (System.Exception ex) {
                    EventLogger.WriteException(ex.Message);
                }
                EventLogger.WriteInfo("The args file is " + argumentsFile);

                if (File.Exists(argumentsFile)) {
                    //Sup itself has been upgraded, use new args file.
                    try {
                        using (StreamReader sr = new StreamReader(argumentsFile)) {
                            string content = sr.ReadToEnd();
                            arrParams = ParameterParser.GetParserFormCommandLine(content);
                            isFileExist = true;
                        }
                        File.Delete(argumentsFile);
                    } catch {
                        // the argument file couldn't be opened perhaps.
                    }
                }

                if (!isFileExist) {
                    EventLogger.WriteError("Sup restarts after self updating but Sup could not get the arguments of last run.");
                    Environment.Exit(-1);
                }
            }

            return arrParams;
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
            EventLogger.WriteException(String.Format("Unhandled exception. Error message: {0}", e.ExceptionObject.ToString()));
            Environment.ExitCode = (int)RetCode.UnexpectedError;
            Application.Exit();
        }

        private static void UnhandledExceptionHandler(Object sender, System.Threading.ThreadExceptionEventArgs e) {
            EventLogger.WriteException(String.Format("Unhandled exception. Error message: {0}", e.Exception.Message));
            Environment.ExitCode = (int)RetCode.UnexpectedError;
            Application.Exit();
        }

        private static void OnApplicationExit(object sender, EventArgs e) {
            SupEnvironmentManager.CleanupExtractFolder();
        }

        /// <summary>
        /// check commond line parameters for update mode, if manifest and appversion is incorrect the update process can't go on.
        /// </summary>
        /// <param name="arrParams"></param>
        /// <returns></returns>
        private static bool ValidateParameters(ParameterParser arrParams) {
            bool validManifestName = false;
            try {

                if (arrParams["manifest"] != null) {
                    String invalidFileNameChars = @"^[^" + string.Join("", Array.ConvertAll(Path.GetInvalidFileNameChars(), x => Regex.Escape(x.ToString()))) + "]+$";
                    var regex = new Regex(invalidFileNameChars, RegexOptions.Compiled);

                    validManifestName = regex.IsMatch(arrParams["manifest"].ToString());
                } else {
                    return false;
                }

                if (arrParams["appversion"] != null) {
                    if (arrParams["appversion"].Split('-').Length != 4)
                        validManifestName = false;
                } else {
                    return false;
                }
            } catch {
                validManifestName = false;
            }
            return validManifestName;
        }

        private static void CheckSingleton(ParameterParser parser, ref System.Threading.Mutex mutex) {
            try {
                if (parser["calltype"] != null) {
                    String manifestName;
                    if (parser["manifest"] != null) {
                        manifestName = parser["manifest"];
                        manifestName = manifestName.Replace(" ", "");
                    } else {
                        manifestName = "SystemUpdatePatch";
                    }

                    bool createdNew;
                    mutex = new Mutex(true, "Global\\" + manifestName, out createdNew);

                    String title;
                    if (parser["title"] != null) {
                        title = parser["title"];
                    } else {
                        title = "System Update Patch";
                    }

                    if (!createdNew) {
                        IntPtr handle = FindWindow(null, title);
                        if (handle.ToInt32() != 0) {
                            SetForegroundWindow(handle);
                            if (IsWindowVisible(handle)) {
                                if (IsIconic(handle)) {
                                    ShowWindow(handle, SW_RESTORE);
                                }
                            }
                        }

                        Environment.Exit(0);
                    }
                } else {
                    mutex = null;
                }
            } catch { }
        }
    }
}
