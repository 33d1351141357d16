/*
 * Applies an optional UI-culture override from the registry to the calling thread, and separately
 * removes leftover ExtractFolder directories from up to three locations. The two static methods
 * share no state and can be called in either order.
 */
using System.Globalization;
using System.IO;
using Evritra.SystemUpdatePatch.Util;
using Evritra.SystemUpdatePatch.Util.Logging;
using Microsoft.Win32;
using System.Threading;
using System;
using Evritra.SystemUpdatePatch.Util.LocalMachine;
using System.Management;
using System.Windows.Forms;

namespace Evritra.SystemUpdatePatch.SupEnvironment
{
    class SupEnvironmentManager
    {
        public static void SetOverridingCurrentUICulture()
        {
            string languageOverride = "en-US";

            // The out argument replaces the "en-US" initializer on every call, so that default is
            // never used. The culture changes only when the lookup returns true.
            if (RegistryUtil.GetRegistryValue<string>(
                RegistryHive.LocalMachine,
                RegistryUtil.GetSubKey(RegistryHive.LocalMachine, KeyTypeEnum.SUPSubkey),
                "LanguageOverride",
                RegistryValueKind.String,
                out languageOverride))
            {
                // An empty registry value means no override, so the thread keeps its current UI
                // culture.
                if (!languageOverride.Equals(string.Empty))
                {
                    try
                    {
                        // Only the current thread is changed; threads started elsewhere keep their
                        // own culture.
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo(languageOverride);
                    }
                    catch (ArgumentException e)
                    {
                        // An unknown culture name is logged and otherwise ignored, and the
                        // thread's culture stays as it was.
                        EventLogger.WriteException(String.Format("The LanguageOverride setting \"{0}\" is not valid. Error message: {1}",
                            languageOverride,
                            e.Message));
                    }
                }
            }
        }

        public static void CleanupExtractFolder()
        {
            try
            {
                string strFolder = Path.Combine(ConfigManager.ExecuteFolder,"ExtractFolder");

                string dir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                string dir2 = Path.Combine(dir, "Evritra\\SUP\\ExtractFolder");

                // The three deletions run in this order inside one try block. If one recursive
                // delete throws, for example on a locked file, the folders after it are left in
                // place.
                if (Directory.Exists(ConfigManager.InstallDir + "\\ExtractFolder"))
                {
                    Directory.Delete(ConfigManager.InstallDir + "\\ExtractFolder", true);
                }

                if (Directory.Exists(dir2))
                {                    
                    Directory.Delete(dir2, true);
                }

                if (Directory.Exists(strFolder))
                {
                    Directory.Delete(strFolder, true);
                }
            }
            catch(Exception)
            {
                //We don't want to increase the chance we break the whole process.
            }
        }
    }
}
