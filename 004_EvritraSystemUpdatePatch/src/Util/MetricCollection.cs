/*
 * Sends usage and crash-patch events to a metric collection agent. MetricCollection is the entry
 * point: each of its methods forwards to the same-named MetricCollectionSub method inside its own
 * try/catch. The Sub methods also swallow exceptions, so a metrics failure never reaches the
 * caller. MetricCollectionSub keeps the agent and the crash-related values in static fields. Each
 * event method creates the agent if it is absent, refreshes the crash values where the event needs
 * them, then sends an event id with a list of tagged string variables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Globalization;
using System.Net;

using Evritra.SystemUpdatePatch.Util.LocalMachine;

using Evritra.SystemUpdatePatch.SupEnvironment;

using Evritra.MetricCollectionSDK;

namespace Evritra.SystemUpdatePatch.Util
{
    internal class MetricCollectionSub
    {
        /// <summary>
        /// Created on first use by InitMetricCollectionAgent. It stays null if the constructor
        /// throws, so the next event tries creation again.
        /// </summary>
        private static EvritraMetricCollectionCSharp m_MetricCollectionAgent = null;

        //WER Collected from crash information
        private static string m_WERSignature = "";
        /// <summary>
        /// Like the signature, this is filled once from CrashInfo and then kept, even if CrashInfo
        /// changes later.
        /// </summary>
        private static string m_WERComponent = "";

        //WER Collected by std::string errorLogSource = errorSource + "_" + failureID + "_" + failureComponent;
        private static string m_WERFailureID = "";

        //WER Launch Source
        private static string m_CallingAppName = "";

        //Event
        public enum EventType
        {
            /// <summary>
            /// These ids are passed to LogEvent as raw ints, so changing a value changes the id an
            /// event is recorded under.
            /// </summary>
            AppOpenedEvent = 1,
            CheckForUpdatesEvent = 2,
            CheckForWERPatchEvent = 7,
            WERPatchFoundEvent = 8,
            WERPatchNotFoundEvent = 9,
            InstallWERPatchEvent = 10,
            WERPatchCanceledEvent = 16
        }

        public enum VarType
        {
            /// <summary>
            /// Each tag pairs with one string value in an event's variable list and is sent as its
            /// raw int.
            /// </summary>
            AppStatus = 20,
            LaunchMode = 30,
            InstallResult = 36,
            CallingAppName = 40,
            WERSignature = 41,
            WERComponent = 42,
            WERFailureID = 43,
            WERUserFeedBack = 44
        }

        /// <summary>
        /// Builds the agent from system and culture data on the first call only. Later calls skip
        /// past the null check, so a DebugMode change has no effect once the agent exists.
        /// </summary>
        public static void InitMetricCollectionAgent()
        {
            string lang = "";
            string language2 = "";
            string biosVer = "";
            string hardwareMacAddress = "";
            string userLang = "unknown";
            string userCountry = "unknown";
            bool isDebugMode = false;

            if (ConfigManager.DebugMode == true)
            {
                isDebugMode = true;
            }

            if (null == m_MetricCollectionAgent)
            {
                //Collect System information
                SystemInfo.GetSystemInformation(ref lang, ref language2, ref biosVer, ref hardwareMacAddress);

                // Splits the culture name on '-'. "en-US" gives language "en" and country "US". A
                // one-part name such as "en", the empty invariant name, or a three-part name such
                // as "zh-Hans-CN" leaves both as "unknown".
                if (CultureInfo.CurrentCulture.Name.Split('-').Length == 2)
                {
                    userLang = CultureInfo.CurrentCulture.Name.Split('-')[0];
                    userCountry = CultureInfo.CurrentCulture.Name.Split('-')[1];
                }

                // The version string comes from the executing assembly's version, and isDebugMode
                // mirrors ConfigManager.DebugMode at the time of this first call.
                m_MetricCollectionAgent = new EvritraMetricCollectionCSharp(
                                                                            "System Update Patch",
                                                                            Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                                                                            lang,
                                                                            language2,
                                                                            biosVer,
                                                                            hardwareMacAddress,
                                                                            userCountry,
                                                                            userLang,
                                                                            "YOUR_METRIC_COLLECTION_APP_ID",
                                                                            isDebugMode
                                                                          );
            }
        }

        /// <summary>
        /// When CrashInfo is present, it must have at least eight entries. With fewer, the indexing
        /// throws, the calling event method catches it, and that event is not logged.
        /// </summary>
        public static void InitWERParams()
        {
            //Collect WER Info
            if (null != ConfigManager.CrashInformation.CrashInfo)
            {
                // For example, CrashInfo {a,b,c,d,e,f,g,h} gives signature "a_b_c_d_e_f_g_h" and
                // component "a_b_c_d_e". The empty-string checks mean each value is built only
                // once per process.
                if (string.Empty == m_WERSignature)
                {
                    m_WERSignature = ConfigManager.CrashInformation.CrashInfo[0] + "_" + ConfigManager.CrashInformation.CrashInfo[1] + "_"
                                    + ConfigManager.CrashInformation.CrashInfo[2] + "_" + ConfigManager.CrashInformation.CrashInfo[3] + "_"
                                    + ConfigManager.CrashInformation.CrashInfo[4] + "_" + ConfigManager.CrashInformation.CrashInfo[5] + "_"
                                    + ConfigManager.CrashInformation.CrashInfo[6] + "_" + ConfigManager.CrashInformation.CrashInfo[7];
                }
                if (string.Empty == m_WERComponent)
                {
                    m_WERComponent = ConfigManager.CrashInformation.CrashInfo[0] + "_" + ConfigManager.CrashInformation.CrashInfo[1] + "_"
                                    + ConfigManager.CrashInformation.CrashInfo[2] + "_" + ConfigManager.CrashInformation.CrashInfo[3] + "_"
                                    + ConfigManager.CrashInformation.CrashInfo[4];
                }
            }

            // Unlike the cached signature and component, the failure id is re-read on every call.
            m_WERFailureID = ConfigManager.WERFailureID;

            // Keeps the first non-empty calling app name and ignores later changes.
            if (string.Empty == m_CallingAppName)
            {
                m_CallingAppName = ConfigManager.TVTAppName;
            }
        }
        /// <summary>
        /// Logs the app-opened event with its status; no crash values are read.
        /// </summary>
        public static void AppOpened(string appstatus)
        {
            try
            {
                InitMetricCollectionAgent();

                // The agent is null here only if its construction failed, and then the event is
                // silently dropped.
                if (null != m_MetricCollectionAgent)
                {
                    List<eVarElement> VarList = new List<eVarElement>();
                    VarList.Add(new eVarElement((int)VarType.AppStatus, appstatus));
                    m_MetricCollectionAgent.LogEvent((int)EventType.AppOpenedEvent, VarList.ToArray());
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Logs the launch mode only; like AppOpened, it does not touch the crash values.
        /// </summary>
        public static void CheckForUpdates(string launchmode)
        {
            try
            {
                InitMetricCollectionAgent();

                if (null != m_MetricCollectionAgent)
                {
                    List<eVarElement> VarList = new List<eVarElement>();
                    VarList.Add(new eVarElement((int)VarType.LaunchMode, launchmode));
                    m_MetricCollectionAgent.LogEvent((int)EventType.CheckForUpdatesEvent, VarList.ToArray());
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads the crash values before logging, since this event carries the signature and
        /// component.
        /// </summary>
        public static void CheckForWERPatch()
        {
            try
            {
                InitMetricCollectionAgent();

                InitWERParams();

                if (null != m_MetricCollectionAgent)
                {
                    List<eVarElement> VarList = new List<eVarElement>();
                    VarList.Add(new eVarElement((int)VarType.WERSignature, m_WERSignature));
                    VarList.Add(new eVarElement((int)VarType.WERComponent, m_WERComponent));
                    m_MetricCollectionAgent.LogEvent((int)EventType.CheckForWERPatchEvent, VarList.ToArray());
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The only event that sends all four crash-related variables, including both the signature
        /// and the failure id.
        /// </summary>
        public static void WERPatchFound()
        {
            try
            {
                InitMetricCollectionAgent();

                InitWERParams();

                if (null != m_MetricCollectionAgent)
                {
                    List<eVarElement> VarList = new List<eVarElement>();
                    VarList.Add(new eVarElement((int)VarType.CallingAppName, m_CallingAppName));
                    VarList.Add(new eVarElement((int)VarType.WERSignature, m_WERSignature));
                    VarList.Add(new eVarElement((int)VarType.WERComponent, m_WERComponent));
                    VarList.Add(new eVarElement((int)VarType.WERFailureID, m_WERFailureID));
                    m_MetricCollectionAgent.LogEvent((int)EventType.WERPatchFoundEvent, VarList.ToArray());
                }
            }
            catch (Exception)
            {
            }
        }

        public static void WERPatchNotFound(string weruserfeedback)
        {
            // Dns.GetHostEntry blocks until the name resolves or fails. Any failure is taken to
            // mean offline, and the method returns without logging anything.
            bool isOffline = false;
            try
            {
                Dns.GetHostEntry("download.example");
            }
            catch
            {
                isOffline = true;
            }

            // No logging on when OFFLINE
            if (isOffline)
            {
                return;
            }
            try
            {
                InitMetricCollectionAgent();

                InitWERParams();

                if (null != m_MetricCollectionAgent)
                {
                    List<eVarElement> VarList = new List<eVarElement>();
                    VarList.Add(new eVarElement((int)VarType.CallingAppName, m_CallingAppName));
                    VarList.Add(new eVarElement((int)VarType.WERSignature, m_WERSignature));
                    VarList.Add(new eVarElement((int)VarType.WERComponent, m_WERComponent));
                    VarList.Add(new eVarElement((int)VarType.WERUserFeedBack, weruserfeedback));
                    m_MetricCollectionAgent.LogEvent((int)EventType.WERPatchNotFoundEvent, VarList.ToArray());
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// InstallPatchForm calls this with "Success" or "Failure". The result is sent with the app
        /// name, component and failure id, but without the signature.
        /// </summary>
        public static void InstallWERPatch(string installresult)
        {
            try
            {
                InitMetricCollectionAgent();

                InitWERParams();

                if (null != m_MetricCollectionAgent)
                {
                    List<eVarElement> VarList = new List<eVarElement>();
                    VarList.Add(new eVarElement((int)VarType.InstallResult, installresult));
                    VarList.Add(new eVarElement((int)VarType.CallingAppName, m_CallingAppName));
                    VarList.Add(new eVarElement((int)VarType.WERComponent, m_WERComponent));
                    VarList.Add(new eVarElement((int)VarType.WERFailureID, m_WERFailureID));
                    m_MetricCollectionAgent.LogEvent((int)EventType.InstallWERPatchEvent, VarList.ToArray());
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Logs a fixed "Canceled" install result together with the calling app name.
        /// </summary>
        public static void WERPatchCanceled()
        {
            try
            {
                InitMetricCollectionAgent();

                InitWERParams();

                if (null != m_MetricCollectionAgent)
                {
                    List<eVarElement> VarList = new List<eVarElement>();
                    VarList.Add(new eVarElement((int)VarType.InstallResult, "Canceled"));
                    VarList.Add(new eVarElement((int)VarType.CallingAppName, m_CallingAppName));
                    m_MetricCollectionAgent.LogEvent((int)EventType.WERPatchCanceledEvent, VarList.ToArray());
                }
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Callers use this class; each method adds one more try/catch around its MetricCollectionSub
    /// counterpart.
    /// </summary>
    internal class MetricCollection
    {
        public static void AppOpened(string appstatus)
        {
            try
            {
                MetricCollectionSub.AppOpened(appstatus);
            }
            catch (Exception)
            {
            }
        }

        public static void CheckForUpdates(string launchmode)
        {
            try
            {
                MetricCollectionSub.CheckForUpdates(launchmode);
            }
            catch (Exception)
            {
            }
        }

        public static void CheckForWERPatch()
        {
            try
            {
                MetricCollectionSub.CheckForWERPatch();
            }
            catch (Exception)
            {
            }
        }

        public static void WERPatchFound()
        {
            try
            {
                MetricCollectionSub.WERPatchFound();
            }
            catch (Exception)
            {
            }
        }

        public static void WERPatchNotFound(string weruserfeedback)
        {
            try
            {
                MetricCollectionSub.WERPatchNotFound(weruserfeedback);
            }
            catch (Exception)
            {
            }
        }

        public static void InstallWERPatch(string installresult)
        {
            try
            {
                MetricCollectionSub.InstallWERPatch(installresult);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Like every method here, this discards any exception, so cancel handling goes on even if
        /// logging fails.
        /// </summary>
        public static void WERPatchCanceled()
        {
            try
            {
                MetricCollectionSub.WERPatchCanceled();
            }
            catch (Exception)
            {
            }
        }

    }
}
