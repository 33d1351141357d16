/*
 * Holds the updater's process-wide settings and run state as static properties. Many settings are
 * read lazily from the registry on first access and then cached. The notification methods and
 * LastModifiedOfManifest are the exception: they read the registry on every access. Boolean and
 * notification settings resolve through a chain that checks the machine policy key, then the user
 * policy key, then ordinary settings keys, and the first value that exists decides. Because
 * results are cached, callers must assign UpdateMode, TVT and Manifest before the first read of
 * the properties built from them. The crash-history helpers turn the current CrashInformation into
 * a registry value name, which is used either to record a crash or to detect one already recorded.
 */
using System;
using System.Drawing;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Evritra.SystemUpdatePatch.Core;
using Evritra.SystemUpdatePatch.Util;
using Evritra.SystemUpdatePatch.Util.Logging;

namespace Evritra.SystemUpdatePatch.SupEnvironment
{
    internal class ConfigManager
    {
        #region WER
        /// <summary>
        /// Plain flags with no registry backing. They start false and change only through
        /// BWERPatchFound and BChooseToInstall.
        /// </summary>
        static bool bWERPatchFound = false;
        static bool bChooseToInstall = false;

        /// <summary>
        /// Assigned by callers and used in three places: as the name of the subkey under the user
        /// settings key for LastModifiedOfManifest and PromptOnlyPatchFound, and as the manifest
        /// file name in WERPatch mode. It must be set before any of those is read.
        /// </summary>
        public static string TVT { get { return tvt; } set { tvt = value; } }
        static string tvt;

        public static bool LongTime { get { return longtime; } set { longtime = value; } }
        static bool longtime;

        public static bool BWERPatchFound { set { bWERPatchFound = value; } get { return bWERPatchFound; } }

        public static bool BChooseToInstall { set { bChooseToInstall = value; } get { return bChooseToInstall; } }

        /// <summary>
        /// Must be assigned before SaveCurCrashInfoToReg or SetIsCrashOccured runs, since both
        /// index nine entries of its CrashInfo.
        /// </summary>
        public static CrashInformation CrashInformation { get { return crashinformation; } set { crashinformation = value; } }
        static CrashInformation crashinformation = null;

        static string tvtAppName = null;
        /// <summary>
        /// Copies Title on the first read at which Title is non-null and keeps that copy, so a
        /// later change to Title no longer shows here. While Title is still null, the getter
        /// returns null and tries again next time.
        /// </summary>
        public static string TVTAppName
        {
            get
            {
                if (tvtAppName == null)
                {
                    tvtAppName = title;
                }
                return tvtAppName;
            }
        }

        static string title = null;
        public static string Title
        {
            get
            {
                return title;
            }
            set
            {
                // A null, empty or literal "true" value falls back to the built-in default title;
                // any other string is stored as given. For example, setting "true" yields the
                // default, while setting "Updater" yields "Updater".
                if (string.IsNullOrEmpty(value) || value == "true")
                {
                    title = "System Update Patch";
                }
                else
                {
                    title = value;
                }
            }
        }
        public static string IconPath { get { return iconPath; } set { iconPath = value; } }
        static string iconPath;
        static Icon icon = null;
        /// <summary>
        /// The icon is cached only after a successful extraction. With no usable IconPath the
        /// getter returns null, and a failed extraction is logged and then attempted and logged
        /// again on every later read.
        /// </summary>
        public static Icon Icon
        {
            get
            {
                if (icon == null)
                {
                    // An IconPath of null, empty or "true" means no custom icon, following the
                    // same rule as the Title setter.
                    if (string.IsNullOrEmpty(iconPath) || iconPath == "true")
                    {
                        return null;
                    }
                    else
                    {
                        try
                        {
                            Icon temp = Icon.ExtractAssociatedIcon(iconPath);
                            // A null result leaves the field unset, so the next read tries the
                            // extraction again.
                            if (temp != null)
                            {
                                icon = temp;
                            }
                        }
                        catch (ArgumentException ae) // file which didn't contain an icon resource
                        {
                            Util.Logging.EventLogger.WriteException(string.Format("Failed to extract icon from file \"{0}\". Error message: {1}", iconPath, ae.Message));
                        }
                        catch (FileNotFoundException fnfe) // file not found
                        {
                            Util.Logging.EventLogger.WriteException(string.Format("Failed to find the file to extract icon \"{0}\". Error message: {1}", iconPath, fnfe.Message));
                        }
                        catch (Exception e)
                        {
                            // Any other failure is logged rather than thrown as well, so callers
                            // only ever receive an icon or null.
                            Util.Logging.EventLogger.WriteException(string.Format("Failed to extract icon from file \"{0}\". Error message: {1}", iconPath, e.Message));
                        }
                    }
                }
                return icon;
            }
        }

        static string serverPath = null;
        /// <summary>
        /// Resolved once per process from the UpdateMode in effect at the first read. Changing the
        /// mode afterwards does not alter the cached address, so UpdateMode must be set first.
        /// </summary>
        public static string ServerPath
        {
            get
            {
                if (serverPath == null)
                    {
                        // WERPatch mode reads the ServerPath machine setting; every other mode
                        // reads ServerPathForUpdate. Each falls back to its own fixed built-in
                        // address when the lookup reports failure.
                        if (updatemode == UpdateModeEnum.WERPatch)
                        {
                            if (!RegistryUtil.GetRegistryValue<string>(
                                            RegistryHive.LocalMachine, RegistryUtil.GetSubKey(RegistryHive.LocalMachine, KeyTypeEnum.SUPSubkey),
                                             "ServerPath", RegistryValueKind.String, out serverPath))
                            {
                                serverPath = "http://updates.example/suppatches/";
                            }
                           
                        }
                        else
                        {
                            if (!RegistryUtil.GetRegistryValue<string>(
                                            RegistryHive.LocalMachine, RegistryUtil.GetSubKey(RegistryHive.LocalMachine, KeyTypeEnum.SUPSubkey),
                                            "ServerPathForUpdate", RegistryValueKind.String, out serverPath))
                            {
                                // update server
                                serverPath = "http://updates.example/supupdates/";
                            }
                        }
                    }
                return serverPath;
            }
        }

        static string userAgent = null;
        /// <summary>
        /// Read once from the UserAgent value of the machine settings key. When the lookup fails, a
        /// fixed default string is used instead, and either result is cached for the rest of the
        /// process.
        /// </summary>
        public static string UserAgent
        {
            get
            {
                if (userAgent == null)
                {
                    if (!RegistryUtil.GetRegistryValue<string>(
                                    RegistryHive.LocalMachine, RegistryUtil.GetSubKey(RegistryHive.LocalMachine, KeyTypeEnum.SUPSubkey),
                                    "UserAgent", RegistryValueKind.String, out userAgent))
                    {
                        userAgent = "LPUv1";
                    }
                }
                return userAgent;
            }
        }

        static string manifestServerPath = null;
        /// <summary>
        /// Built on first read from ServerPath, a "/" separator and a file name. In WERPatch mode
        /// the name is TVT plus ".manifest.xml"; in other modes it is the Manifest property. For
        /// example, ServerPath S with tvt "X" gives S + "/X.manifest.xml". Both branches cache the
        /// result, so TVT or Manifest must be set beforehand.
        /// </summary>
        public static string ManifestServerPath
        {
            get
            {
                if (UpdateModeEnum.WERPatch == UpdateMode)
                {
                    if (manifestServerPath == null)
                    {
                        manifestServerPath = ServerPath + "/" + tvt + ".manifest.xml";
                    }
                }
                else
                {
                    if (manifestServerPath == null)
                    {
                        manifestServerPath = ServerPath + "/" + manifest;
                    }
                }
                return manifestServerPath;
            }
        }

        static string[] manifestSchemaPaths = null;
        /// <summary>
        /// Returns two schema file paths under InstallDir. The first depends on UpdateMode
        /// (Manifest.xsd for WERPatch, ManifestForUpdate.xsd otherwise); the second is
        /// ManifestSignature.xsd in both modes. The same cached array instance is handed to every
        /// caller, so changing one of its elements changes it for all of them.
        /// </summary>
        public static string[] ManifestSchemaPaths
        {
            get
            {
                if (manifestSchemaPaths == null)
                {
                    if (UpdateMode == UpdateModeEnum.WERPatch)
                    {
                        manifestSchemaPaths = new string[2] { Path.Combine(InstallDir, "Manifest.xsd"), Path.Combine(InstallDir, "ManifestSignature.xsd") };
                    }
                    else
                    {
                        manifestSchemaPaths = new string[2] { Path.Combine(InstallDir, "ManifestForUpdate.xsd"), Path.Combine(InstallDir, "ManifestSignature.xsd") };
                    }
                }
                return manifestSchemaPaths;
            }
        }

        static string rsaPublicKeyPath = null;
        /// <summary>
        /// Path to the public key file beside the executable, computed once from InstallDir. Only
        /// the path is built; the file's existence is not checked here.
        /// </summary>
        public static string RSAPublicKeyPath
        {
            get
            {
                if (rsaPublicKeyPath == null)
                {
                    rsaPublicKeyPath = Path.Combine(InstallDir, "rsaKeyPublic.xml");
                }
                return rsaPublicKeyPath;
            }
         }

        /// <summary>
        /// Stored in the current user's settings key under a subkey named by TVT and never cached,
        /// so each read reflects the registry at that moment.
        /// </summary>
        public static string LastModifiedOfManifest
        {
            get
            {
                string lastModified = null;
                // The lookup's success flag is ignored, so the getter returns whatever the lookup
                // left in the out value.
                RegistryUtil.GetRegistryValue<string>(
                                RegistryHive.CurrentUser, RegistryUtil.GetSubKey(RegistryHive.CurrentUser, KeyTypeEnum.SUPSubkey) + "\\" + tvt,
                                "LastModifiedOfManifest", RegistryValueKind.String, out lastModified);
                return lastModified;
            }
            set
            {
                // Null or empty values are rejected with ArgumentException before anything is
                // written.
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentException("Parameter is invalid when saving LastModifiedOfManifest to registry.");
                }
                RegistryUtil.SetRegistryValue(RegistryHive.CurrentUser,
                    RegistryUtil.GetSubKey(RegistryHive.CurrentUser, KeyTypeEnum.SUPSubkey) + "\\" + tvt,
                    "LastModifiedOfManifest", RegistryValueKind.String, value);
            }
        }
        
        static string installDir = null;
        /// <summary>
        /// The directory holding the running executable. ManifestSchemaPaths and RSAPublicKeyPath
        /// are built from it, so a null here carries into their paths.
        /// </summary>
        public static string InstallDir
        {
            get
            {
                if (installDir == null)
                {
                    Process currentProcess = Process.GetCurrentProcess();
                    // If the current process or its main module is unavailable, the field stays
                    // null and the next read tries again.
                    if (currentProcess != null && null != currentProcess.MainModule)
                    {
                        installDir = Path.GetDirectoryName(Application.ExecutablePath);
                    }
                }
                return installDir;
            }
        }

        static string executeFolder = null;
        /// <summary>
        /// Working folder under the all-users profile, created on first read if it is absent.
        /// </summary>
        public static string ExecuteFolder
        {
            get
            {
                if (executeFolder == null)
                {
                    // ALLUSERSPROFILE names the profile directory shared by all users;
                    // Path.Combine appends a fixed relative folder to it.
                    string allUserProfie = Environment.GetEnvironmentVariable("ALLUSERSPROFILE");
                    executeFolder = Path.Combine(allUserProfie, "Evritra\\SUP");
                    if (!Directory.Exists(executeFolder))
                    {
                        try
                        {
                            // A creation failure is logged rather than thrown, and the path is
                            // still cached and returned. Callers therefore cannot assume the
                            // folder exists, and the access grant below runs either way.
                            Directory.CreateDirectory(executeFolder);
                        }
                        catch (Exception ex)
                        {
                            Util.Logging.EventLogger.WriteException(string.Format("Can not create executeFolder \"{0}\": {1}", 
                                executeFolder, ex.Message));
                        }
                    }
                    //grant Everyone "full control" in the executeFolder
                    Util.SecurityUtil.GrantAccessToFolder(executeFolder, "Everyone");
                }
                return executeFolder;
            }
        }

        static bool? testMode = null;
        /// <summary>
        /// Read once from the Mode value of the machine settings key and cached. It is on only when
        /// the value equals TEST after trimming and upper-casing: " test " yields true, "testing"
        /// yields false, and a missing value leaves it false.
        /// </summary>
        public static bool TestMode
        {
            get
            {
                if (testMode == null)
                {
                    // Assigned before the lookup, so a missing or non-matching value still caches
                    // false and the registry is not read again.
                    testMode = false;
                    string value = null;
                    bool result = RegistryUtil.GetRegistryValue<string>(
                                    RegistryHive.LocalMachine, RegistryUtil.GetSubKey(RegistryHive.LocalMachine, KeyTypeEnum.SUPSubkey),
                                    "Mode", RegistryValueKind.String, out value);
                    if (result)
                    {
                        if (value.ToUpper().Trim() == "TEST")
                        {
                            testMode = true;
                        }
                    }
                }
                return (bool)testMode;
            }
        }

        static bool? askBeforeSearch = null;
        /// <summary>
        /// In WERPatch mode the value is read once and cached. In any other mode the getter returns
        /// only what the setter stored, so the setter must run before the first read.
        /// </summary>
        public static bool AskBeforeSearch
        {
            get
            {
                if (updatemode == UpdateModeEnum.WERPatch)
                {
                    if (askBeforeSearch == null)
                    {
                        // The default, kept unless the deciding source says YES.
                        askBeforeSearch = false;
                        string temp_Pol;
                        bool result_Pol = RegistryUtil.GetRegistryValue(RegistryHive.LocalMachine, RegistryUtil.GetSubKey(RegistryHive.LocalMachine, KeyTypeEnum.SUPPolicySubKey),
                                                    "AskBeforeSearch", RegistryValueKind.String, out temp_Pol);

                        string temp_Pol_User;
                        bool result_Pol_User = RegistryUtil.GetRegistryValue(RegistryHive.CurrentUser, RegistryUtil.GetSubKey(RegistryHive.CurrentUser, KeyTypeEnum.SUPPolicySubKey),
                                                    "AskBeforeSearch", RegistryValueKind.String, out temp_Pol_User);

                        // The first source whose lookup succeeds decides on its own: machine
                        // policy, then user policy, then machine setting, then user setting. Only
                        // "YES", ignoring case and surrounding spaces, gives true. For example, a
                        // machine policy of "no" together with a user setting of "yes" yields
                        // false.
                        if (result_Pol)
                        {
                            if (temp_Pol.Trim().ToUpper() == "YES")
                            {
                                askBeforeSearch = true;
                            }
                        }
                        else if (result_Pol_User)
                        {
                            if (temp_Pol_User.Trim().ToUpper() == "YES")
                            {
                                askBeforeSearch = true;
                            }
                        }
                        else
                        {
                            // The ordinary settings keys are read only when neither policy value
                            // exists.
                            string temp;
                            bool result = RegistryUtil.GetRegistryValue(RegistryHive.LocalMachine, RegistryUtil.GetSubKey(RegistryHive.LocalMachine, KeyTypeEnum.SUPSubkey),
                                                    "AskBeforeSearch", RegistryValueKind.String, out temp);

                            string temp_User;
                            bool result_User = RegistryUtil.GetRegistryValue(RegistryHive.CurrentUser, RegistryUtil.GetSubKey(RegistryHive.CurrentUser, KeyTypeEnum.SUPSubkey),
                                                        "AskBeforeSearch", RegistryValueKind.String, out temp_User);
                            if (result)
                            {
                                if (temp.Trim().ToUpper() == "YES")
                                {
                                    askBeforeSearch = true;
                                }
                            }
                            else if (result_User)
                            {
                                if (temp_User.Trim().ToUpper() == "YES")
                                {
                                    askBeforeSearch = true;
                                }
                            }
                        }
                    }
                }
                return (bool)askBeforeSearch;
            }
            set
            {
                // In WERPatch mode the choice is saved as YES or NO in the current user's settings
                // key, which is the lowest-precedence source. The cached value is also replaced,
                // so the new choice is returned for the rest of the process even when a policy
                // says otherwise. Other modes only cache the value.
                if (updatemode == UpdateModeEnum.WERPatch)
                {
                    string strValue = (bool)value ? "YES" : "NO";
                    RegistryUtil.SetRegistryValue(RegistryHive.CurrentUser,
                        RegistryUtil.GetSubKey(RegistryHive.CurrentUser, KeyTypeEnum.SUPSubkey),
                        "AskBeforeSearch", RegistryValueKind.String, strValue);
                    askBeforeSearch = value;
                }
                else
                {
                    askBeforeSearch = value;
                }
            }
        }

        static bool? promptonlypatchfound = null;
        /// <summary>
        /// Uses the same caching and policy-first order as AskBeforeSearch. Once no policy value
        /// exists, it consults only the current user's settings under the TVT subkey; there is no
        /// machine-wide setting at that level. TVT must therefore be set before the first read in
        /// WERPatch mode, and outside that mode only a value stored by the setter is returned.
        /// </summary>
        public static bool PromptOnlyPatchFound
        {
            get
            {
                if (updatemode == UpdateModeEnum.WERPatch)
                {
                    if (promptonlypatchfound == null)
                    {
                        promptonlypatchfound = false;
                        string temp_Pol;
                        bool result_Pol = RegistryUtil.GetRegistryValue(RegistryHive.LocalMachine, RegistryUtil.GetSubKey(RegistryHive.LocalMachine, KeyTypeEnum.SUPPolicySubKey),
                                                    "PromptOnlyPatchFound", RegistryValueKind.String, out temp_Pol);
                        string temp_Pol_User;
                        bool result_Pol_User = RegistryUtil.GetRegistryValue(RegistryHive.CurrentUser, RegistryUtil.GetSubKey(RegistryHive.CurrentUser, KeyTypeEnum.SUPPolicySubKey),
                                                    "PromptOnlyPatchFound", RegistryValueKind.String, out temp_Pol_User);

                        if (result_Pol)
                        {
                            if (temp_Pol.Trim().ToUpper() == "YES")
                            {
                                promptonlypatchfound = true;
                            }
                        }
                        else if (result_Pol_User)
                        {
                            if (temp_Pol_User.Trim().ToUpper() == "YES")
                            {
                                promptonlypatchfound = true;
                            }
                        }
                        else
                        {
                            string temp;
                            // The subkey is the user settings key plus "\" plus TVT, the same
                            // place the setter writes to.
                            bool result = RegistryUtil.GetRegistryValue(RegistryHive.CurrentUser, RegistryUtil.GetSubKey(RegistryHive.CurrentUser, KeyTypeEnum.SUPSubkey) + "\\" + tvt,
                                                    "PromptOnlyPatchFound", RegistryValueKind.String, out temp);
                            if (result)
                            {
                                if (temp.Trim().ToUpper() == "YES")
                                {
                                    promptonlypatchfound = true;
                                }
                            }
                         }
                    }
                }
                return (bool)promptonlypatchfound;
            }
            set
            {
                if (updatemode == UpdateModeEnum.WERPatch)
                {
                    // Saves YES or NO where the getter's last fallback reads it, then replaces the
                    // cached value so later reads skip the registry.
                    string strValue = (bool)value ? "YES" : "NO";
                    RegistryUtil.SetRegistryValue(RegistryHive.CurrentUser,
                        RegistryUtil.GetSubKey(RegistryHive.CurrentUser, KeyTypeEnum.SUPSubkey) + "\\" + tvt,
                        "PromptOnlyPatchFound", RegistryValueKind.String, strValue);
                    promptonlypatchfound = value;
                }
                else
                {
                    promptonlypatchfound = value;
                }
            }
        }

        static bool? supIsEnabled = null;
        /// <summary>
        /// Read once whatever the UpdateMode and then cached. It defaults to true and is disabled
        /// only by an explicit "NO" from the first existing source, checked in the order machine
        /// policy, user policy, machine setting, user setting. For example, a machine setting of
        /// "off" leaves it enabled, because only NO counts.
        /// </summary>
        public static bool SupIsEnabled
        {
            get
            {
                if (supIsEnabled == null)
                {
                    supIsEnabled = true;
                    string temp_Pol;
                    bool result_Pol = RegistryUtil.GetRegistryValue(RegistryHive.LocalMachine, RegistryUtil.GetSubKey(RegistryHive.LocalMachine, KeyTypeEnum.SUPPolicySubKey),
                                                "Enabled", RegistryValueKind.String, out temp_Pol);
                    string temp_Pol_User;
                    bool result_Pol_User = RegistryUtil.GetRegistryValue(RegistryHive.CurrentUser, RegistryUtil.GetSubKey(RegistryHive.CurrentUser, KeyTypeEnum.SUPPolicySubKey),
                                                "Enabled", RegistryValueKind.String, out temp_Pol_User);
                    if (result_Pol)
                    {
                        if (temp_Pol.Trim().ToUpper() == "NO")
                        {
                            supIsEnabled = false;
                        }
                    }
                    else if (result_Pol_User)
                    {
                        if (temp_Pol_User.Trim().ToUpper() == "NO")
                        {
                            supIsEnabled = false;
                        }
                    }
                    else
                    {
                        string temp;
                        bool result = RegistryUtil.GetRegistryValue(RegistryHive.LocalMachine, RegistryUtil.GetSubKey(RegistryHive.LocalMachine, KeyTypeEnum.SUPSubkey),
                                                "Enabled", RegistryValueKind.String, out temp);
                        string temp_User;
                        bool result_User = RegistryUtil.GetRegistryValue(RegistryHive.CurrentUser, RegistryUtil.GetSubKey(RegistryHive.CurrentUser, KeyTypeEnum.SUPSubkey),
                                                    "Enabled", RegistryValueKind.String, out temp_User);
                        if (result)
                        {
                            if (temp.Trim().ToUpper() == "NO")
                            {
                                supIsEnabled = false;
                            }
                        }
                        else if (result_User)
                        {
                            if (temp_User.Trim().ToUpper() == "NO")
                            {
                                supIsEnabled = false;
                            }
                        }
                    }
                }
                return (bool)supIsEnabled;
            }
        }

        static bool continueAfterSelfUpdate = false;
        public static bool ContinueAfterSelfUpdate { get { return continueAfterSelfUpdate; } set { continueAfterSelfUpdate = value; } }
       
        static string manifest = null;
        /// <summary>
        /// File name used by ManifestServerPath outside WERPatch mode; it must be set before that
        /// property's first read.
        /// </summary>
        public static string Manifest { get { return manifest; } set { manifest = value; } }

        static CallTypeEnum calltype = CallTypeEnum.MANUAL;
        public static CallTypeEnum Calltype { get { return calltype; } set { calltype = value; } }

        /// <summary>
        /// Defaults to WERPatch. ServerPath, ManifestServerPath and ManifestSchemaPaths cache the
        /// result of their first read in whatever mode is current, and the AskBeforeSearch and
        /// PromptOnlyPatchFound getters and setters behave differently per mode.
        /// </summary>
        static UpdateModeEnum updatemode = UpdateModeEnum.WERPatch;
        public static UpdateModeEnum UpdateMode { get { return updatemode; } set { updatemode = value; } }

        static NotificationMethodEnum notificationMethodForCritical = NotificationMethodEnum.DIALOG;
        /// <summary>
        /// Not cached: the registry is read on every access, so a changed value is seen on the next
        /// read. The sources, in order, are machine policy, user policy and machine setting, each
        /// looked up as a value named Critical under a NotificationMethod subkey. The first
        /// existing source decides. BALLOON, DIALOG and QUIET map to their enum values, ignoring
        /// case and surrounding spaces. Anything else, or no source at all, gives DIALOG.
        /// </summary>
        public static NotificationMethodEnum NotificationMethodForCritical
        {
            get
            {
                string temp_Pol;
                bool result_Pol = RegistryUtil.GetRegistryValue(RegistryHive.LocalMachine, RegistryUtil.GetSubKey(RegistryHive.LocalMachine, KeyTypeEnum.SUPPolicySubKey) + "\\NotificationMethod",
                                            "Critical", RegistryValueKind.String, out temp_Pol);
                string temp_Pol_User;
                bool result_Pol_User = RegistryUtil.GetRegistryValue(RegistryHive.CurrentUser, RegistryUtil.GetSubKey(RegistryHive.CurrentUser, KeyTypeEnum.SUPPolicySubKey) + "\\NotificationMethod",
                                            "Critical", RegistryValueKind.String, out temp_Pol_User);
                // Both policy lookups run on every read, even when the machine policy alone
                // decides the result.
                if (result_Pol)
                {
                    if (temp_Pol.Trim().ToUpper() == "BALLOON")
                    {
                        return NotificationMethodEnum.BALLOON;
                    }
                    else if (temp_Pol.Trim().ToUpper() == "DIALOG")
                    {
                        return NotificationMethodEnum.DIALOG;
                    }
                    else if (temp_Pol.Trim().ToUpper() == "QUIET")
                    {
                        return NotificationMethodEnum.QUIET;
                    }
                    else
                    {
                        return NotificationMethodEnum.DIALOG;
                    }
                }
                else if (result_Pol_User)
                {
                    if (temp_Pol_User.Trim().ToUpper() == "BALLOON")
                    {
                        return NotificationMethodEnum.BALLOON;
                    }
                    else if (temp_Pol_User.Trim().ToUpper() == "DIALOG")
                    {
                        return NotificationMethodEnum.DIALOG;
                    }
                    else if (temp_Pol_User.Trim().ToUpper() == "QUIET")
                    {
                        return NotificationMethodEnum.QUIET;
                    }
                    else
                    {
                        return NotificationMethodEnum.DIALOG;
                    }
                }
                else
                {
                    // Unlike the boolean settings, no per-user setting is consulted at this last
                    // level.
                    string temp;
                    bool result = RegistryUtil.GetRegistryValue(RegistryHive.LocalMachine, RegistryUtil.GetSubKey(RegistryHive.LocalMachine, KeyTypeEnum.SUPSubkey) + "\\NotificationMethod",
                                            "Critical", RegistryValueKind.String, out temp);
  
                    if (result)
                    {
                        if (temp.Trim().ToUpper() == "BALLOON")
                        {
                            return NotificationMethodEnum.BALLOON;
                        }
                        else if (temp.Trim().ToUpper() == "DIALOG")
                        {
                            return NotificationMethodEnum.DIALOG;
                        }
                        else if (temp.Trim().ToUpper() == "QUIET")
                        {
                            return NotificationMethodEnum.QUIET;
                        }
                        else
                        {
                            return NotificationMethodEnum.DIALOG;
                        }
                    }
                    else
                    {
                         return NotificationMethodEnum.DIALOG;
                    }
                }
            }
        }

        static NotificationMethodEnum notificationMethodForRecommended = NotificationMethodEnum.BALLOON;
        /// <summary>
        /// Follows the same lookup order as NotificationMethodForCritical, using the value name
        /// Recommended. The difference is that an unknown or missing value falls back to BALLOON
        /// rather than DIALOG. For example, a user policy of " quiet " with no machine policy
        /// yields QUIET.
        /// </summary>
        public static NotificationMethodEnum NotificationMethodForRecommended
        {
            get
            {
                string temp_Pol;
                bool result_Pol = RegistryUtil.GetRegistryValue(RegistryHive.LocalMachine, RegistryUtil.GetSubKey(RegistryHive.LocalMachine, KeyTypeEnum.SUPPolicySubKey) + "\\NotificationMethod",
                                            "Recommended", RegistryValueKind.String, out temp_Pol);
                string temp_Pol_User;
                bool result_Pol_User = RegistryUtil.GetRegistryValue(RegistryHive.CurrentUser, RegistryUtil.GetSubKey(RegistryHive.CurrentUser, KeyTypeEnum.SUPPolicySubKey) + "\\NotificationMethod",
                                           "Recommended", RegistryValueKind.String, out temp_Pol_User);
                if (result_Pol)
                {
                    if (temp_Pol.Trim().ToUpper() == "BALLOON")
                    {
                        return NotificationMethodEnum.BALLOON;
                    }
                    else if (temp_Pol.Trim().ToUpper() == "DIALOG")
                    {
                        return NotificationMethodEnum.DIALOG;
                    }
                    else if (temp_Pol.Trim().ToUpper() == "QUIET")
                    {
                        return NotificationMethodEnum.QUIET;
                    }
                    else
                    {
                        return NotificationMethodEnum.BALLOON;
                    }
                }
                else if (result_Pol_User)
                {
                    if (temp_Pol_User.Trim().ToUpper() == "BALLOON")
                    {
                        return NotificationMethodEnum.BALLOON;
                    }
                    else if (temp_Pol_User.Trim().ToUpper() == "DIALOG")
                    {
                        return NotificationMethodEnum.DIALOG;
                    }
                    else if (temp_Pol_User.Trim().ToUpper() == "QUIET")
                    {
                        return NotificationMethodEnum.QUIET;
                    }
                    else
                    {
                        return NotificationMethodEnum.BALLOON;
                    }
                }
                else
                {
                    string temp;
                    bool result = RegistryUtil.GetRegistryValue(RegistryHive.LocalMachine, RegistryUtil.GetSubKey(RegistryHive.LocalMachine, KeyTypeEnum.SUPSubkey) + "\\NotificationMethod",
                                            "Recommended", RegistryValueKind.String, out temp);
                                        
                    if (result)
                    {
                        if (temp.Trim().ToUpper() == "BALLOON")
                        {
                            return NotificationMethodEnum.BALLOON;
                        }
                        else if (temp.Trim().ToUpper() == "DIALOG")
                        {
                            return NotificationMethodEnum.DIALOG;
                        }
                        else if (temp.Trim().ToUpper() == "QUIET")
                        {
                            return NotificationMethodEnum.QUIET;
                        }
                        else
                        {
                            return NotificationMethodEnum.BALLOON;
                        }
                    }
                    else
                    {
                        return NotificationMethodEnum.BALLOON;
                    }

                }
            }
        }

        static NotificationMethodEnum curNotificationMethod = NotificationMethodEnum.DIALOG;
        /// <summary>
        /// Plain state assigned by callers; unlike the two properties above, it never consults the
        /// registry.
        /// </summary>
        public static NotificationMethodEnum CurNotificationMethod { get { return curNotificationMethod; } set { curNotificationMethod = value; } }

        static RetCode supReturnCode = RetCode.UnexpectedError;
        /// <summary>
        /// Starts as UnexpectedError and keeps that value until a caller assigns another result.
        /// </summary>
        public static RetCode SUPReturnCode { get { return supReturnCode; } set { supReturnCode = value; } }

        static bool custommode = false;
        public static bool CustomMode { get { return custommode; } set { custommode = value; } }

        static RebootTypeForCustomModeEnum reboottype = RebootTypeForCustomModeEnum.NONE;
        public static RebootTypeForCustomModeEnum RebootType { get { return reboottype; } set { reboottype = value; } }

        static bool iscrashoccured = false;
        /// <summary>
        /// Written by SetIsCrashOccured from the crash-history key, and can also be assigned
        /// directly.
        /// </summary>
        public static bool IsCrashOccured { get { return iscrashoccured; } set { iscrashoccured = value; } }

        static FailFormTypeEnum failformtype = FailFormTypeEnum.ATUONOPATCH;
        public static FailFormTypeEnum FailFormType { get { return failformtype; } set { failformtype = value; } }

        public static void SaveCurCrashInfoToReg(string value)
        {
            string CrashInfoStr = "";

            CrashInfoStr = CrashInformation.CrashInfo[0]
                + "_" + CrashInformation.CrashInfo[1]
                + "_" + CrashInformation.CrashInfo[2]
                + "_" + CrashInformation.CrashInfo[3]
                + "_" + CrashInformation.CrashInfo[4]
                + "_" + CrashInformation.CrashInfo[5]
                + "_" + CrashInformation.CrashInfo[6]
                + "_" + CrashInformation.CrashInfo[7]
                + "_" + CrashInformation.CrashInfo[8];

            if (string.IsNullOrEmpty(CrashInfoStr))
            {
                throw new ArgumentException("Parameter is invalid when saving crashInfo to registry.");
            }
            RegistryUtil.SetRegistryValue(
                           RegistryHive.CurrentUser, RegistryUtil.GetSubKey(RegistryHive.CurrentUser, KeyTypeEnum.SUPHisCrashInfokey),
                            CrashInfoStr, RegistryValueKind.String, value);
        }

        /// <summary>
        /// Builds the same nine-part name as SaveCurCrashInfoToReg and sets IsCrashOccured to
        /// whether a value of that name already exists, which tells a crash already recorded apart
        /// from a new one. Both methods must build the name identically for this match to work, and
        /// the same CrashInformation preconditions apply.
        /// </summary>
        public static void SetIsCrashOccured()
        {
            string CrashInfoStr = "";

            CrashInfoStr = CrashInformation.CrashInfo[0]
                   + "_" + CrashInformation.CrashInfo[1]
                   + "_" + CrashInformation.CrashInfo[2]
                   + "_" + CrashInformation.CrashInfo[3]
                   + "_" + CrashInformation.CrashInfo[4]
                   + "_" + CrashInformation.CrashInfo[5]
                   + "_" + CrashInformation.CrashInfo[6]
                   + "_" + CrashInformation.CrashInfo[7]
                   + "_" + CrashInformation.CrashInfo[8];

            if (string.IsNullOrEmpty(CrashInfoStr))
            {
                throw new ArgumentException("Parameter is invalid when judge crashInfo is occured.");
            }
            IsCrashOccured = RegistryUtil.IsRegeditItemExist(
                           RegistryHive.CurrentUser, RegistryUtil.GetSubKey(RegistryHive.CurrentUser, KeyTypeEnum.SUPHisCrashInfokey),
                           CrashInfoStr);
        }

        static string werfailureid = "";
        public static string WERFailureID
        {
            // Starts as an empty string rather than null, so reads before any assignment return
            // empty text.
            get { return werfailureid; }
            set { werfailureid = value; }
        }

        static bool? debugMode = null;
        /// <summary>
        /// Uses the same once-per-process lookup as TestMode, reading DebugMode from the machine
        /// settings key. Only "ON" after trimming and upper-casing enables it, so " on " counts and
        /// "1" does not.
        /// </summary>
        public static bool DebugMode
        {
            get
            {
                if (debugMode == null)
                {
                    debugMode = false;
                    string value = null;
                    bool result = RegistryUtil.GetRegistryValue<string>(
                                    RegistryHive.LocalMachine, RegistryUtil.GetSubKey(RegistryHive.LocalMachine, KeyTypeEnum.SUPSubkey),
                                    "DebugMode", RegistryValueKind.String, out value);
                    if (result)
                    {
                        if (value.ToUpper().Trim() == "ON")
                        {
                            debugMode = true;
                        }
                    }
                }
                return (bool)debugMode;
            }
        }

        #endregion
    }
}
