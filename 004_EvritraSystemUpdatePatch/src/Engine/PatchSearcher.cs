/*
 * Search makes one pass. It downloads the manifest, checks its signature and then its schema, and
 * offers a self-update. It then walks the candidates the manifest parser returns for the crash or
 * for the application version. Each candidate must pass the test and platform filters, download,
 * and pass its applicability command; the first that passes becomes WorkObject.PatchInfo. In WER
 * mode the find is only recorded; in update mode it is installed here only for an automatic, quiet
 * call. GetSuccessRetCode turns reboot settings into an exit code and is shared with MainForm.
 */
namespace Evritra.SystemUpdatePatch.Engine {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using Evritra.SystemUpdatePatch.BackgroundWorkers;
    using Evritra.SystemUpdatePatch.Core;
    using Evritra.SystemUpdatePatch.Exceptions;
    using Evritra.SystemUpdatePatch.SupEnvironment;
    using Evritra.SystemUpdatePatch.Util;
    using Evritra.SystemUpdatePatch.Util.Logging;

    /// <summary>
    /// Finds the patch for a crash (WER mode) or an update for an application (update mode):
    /// downloads and checks the manifest, picks the first patch that fits, downloads it.
    /// </summary>
    class PatchSearcher {
        /// <summary>
        /// Exactly one of these two is set, by whichever constructor was used. Search works in WER
        /// mode when crashInformation is not null.
        /// </summary>
        private readonly CrashInformation crashInformation;
        private readonly UpdateInformation updateInformation;

        internal PatchSearcher(CrashInformation crashInformation) {
            this.crashInformation = crashInformation;
        }

        internal PatchSearcher(UpdateInformation updateInformation) {
            this.updateInformation = updateInformation;
        }

        /// <summary>
        /// ConnectionFailureException goes up when the manifest's server gives no answer.
        /// </summary>
        internal RetCode Search() {
            bool werMode = crashInformation != null;
            HttpFileDownloader downloader = new HttpFileDownloader(ConfigManager.UserAgent);

            // The manifest is saved in ExecuteFolder under the address's file name and replaces
            // any earlier copy. A connection failure is not caught here.
            HttpFileDownloadInfo manifest = downloader.DownloadFile(new Uri(ConfigManager.ManifestServerPath), ConfigManager.ExecuteFolder, true);
            // Any status other than 200, including other success codes, counts as no manifest.
            if (manifest.HttpStatus != HttpStatusCode.OK) {
                EventLogger.WriteError(string.Format("The manifest {0} was not found on the server: {1}.", ConfigManager.ManifestServerPath, manifest.HttpStatus));
                return RetCode.NoManifestFound;
            }
            string manifestFile = manifest.AbsoulteFileName;
            // A bad signature and a bad schema both return NoManifestFound; only the event log
            // tells them apart.
            if (!XmlValidator.VerifySignature(ConfigManager.RSAPublicKeyPath, manifestFile)) {
                EventLogger.WriteError("The signature of the manifest is not valid.");
                return RetCode.NoManifestFound;
            }
            if (!XmlValidator.VerifySchema(ConfigManager.ManifestSchemaPaths, manifestFile)) {
                EventLogger.WriteError("The manifest does not fit its schema.");
                return RetCode.NoManifestFound;
            }

            ManifestParser parser = new ManifestParser(manifestFile);
            // When this flag is set, the self-update step is skipped. A successful install starts
            // Sup.exe from InstallDir with /continueafterselfupdate and the quoted ExecuteFolder.
            // It then exits this process with code 0, so the rest of Search never runs here.
            if (!ConfigManager.ContinueAfterSelfUpdate) {
                PatchInfo selfUpdator = parser.GetSelfUpdator();
                if (selfUpdator != null && SupSelfUpdator.Install(selfUpdator)) {
                    Process.Start(Path.Combine(ConfigManager.InstallDir, "Sup.exe"), "/continueafterselfupdate \"" + ConfigManager.ExecuteFolder + "\"");
                    Environment.Exit(0);
                }
            }

            List<string> werFailureIds = new List<string>();
            // werFailureIds is filled only in WER mode and lines up with the candidates by index.
            ArrayList candidates = werMode ? parser.GetPatchInfo(crashInformation, ref werFailureIds) : parser.GetPatchInfo(updateInformation);
            RetCode notFound = werMode ? RetCode.FailAndReportWER : RetCode.NoUpdateFound;

            for (int i = 0; i < candidates.Count; i++) {
                PatchInfo patch = (PatchInfo)candidates[i];
                if (patch.Test && !ConfigManager.TestMode) {
                    continue;
                }
                if (patch.Platform != null && !ApplicabilityChecker.IsTargetedPlatform(patch.Platform)) {
                    EventLogger.WriteInfo(string.Format("The patch \"{0}\" is not for this platform.", patch.Description));
                    continue;
                }

                // The patch is downloaded before its applicability command runs. So a failed
                // download ends the whole search with UpdateDownloadFailed in both modes, even
                // when candidates are left.
                string patchFile = DownloadPatch(downloader, patch);
                if (patchFile == null) {
                    return RetCode.UpdateDownloadFailed;
                }
                if (patch.ApplicabilityCommand != null && !ApplicabilityChecker.Verify(patch.ApplicabilityCommand)) {
                    EventLogger.WriteInfo(string.Format("The patch \"{0}\" does not apply to this PC.", patch.Description));
                    continue;
                }

                WorkObject.PatchInfo = patch;
                EventLogger.WriteInfo(string.Format("Found the patch \"{0}\".", patch.Description));
                if (werMode) {
                    ConfigManager.BWERPatchFound = true;
                    // With three candidates but only two failure ids, a patch found at index 2
                    // gets an empty failure id.
                    ConfigManager.WERFailureID = i < werFailureIds.Count ? werFailureIds[i] : "";
                    MetricCollection.WERPatchFound();
                } else if (ConfigManager.Calltype == CallTypeEnum.AUTO && ConfigManager.CurNotificationMethod == NotificationMethodEnum.QUIET) {
                    PatchInstaller installer = new PatchInstaller(patch, patchFile);
                    // On failure, Search returns whatever SUPReturnCode holds at that point. On
                    // success, SUPReturnCode gets the reboot-aware code while Search itself
                    // returns Success.
                    if (!installer.Install(false)) {
                        return ConfigManager.SUPReturnCode;
                    }
                    ConfigManager.SUPReturnCode = GetSuccessRetCode(patch);
                }
                return RetCode.Success;
            }

            EventLogger.WriteInfo("No patch fits.");
            return notFound;
        }

        /// <summary>
        /// The exit code of an installed update: by RebootType in custom mode, else by NeedReboot.
        /// </summary>
        internal static RetCode GetSuccessRetCode(PatchInfo patch) {
            // For example, CustomMode with FORCESHUTDOWN gives SuccessForUpdateAndShutdownForced.
            // Any RebootType outside the four cases gives SuccessForUpdate, and NeedReboot is
            // ignored in custom mode.
            if (patch.CustomMode) {
                switch (patch.RebootType) {
                    case RebootTypeForCustomModeEnum.NEEDREBOOT:
                        return RetCode.SuccessForUpdateAndRestartRequired;
                    case RebootTypeForCustomModeEnum.NEEDSHUTDOWN:
                        return RetCode.SuccessForUpdateAndShutdownRequired;
                    case RebootTypeForCustomModeEnum.FORCEREBOOT:
                        return RetCode.SuccessForUpdateAndRestartForced;
                    case RebootTypeForCustomModeEnum.FORCESHUTDOWN:
                        return RetCode.SuccessForUpdateAndShutdownForced;
                }
                return RetCode.SuccessForUpdate;
            }
            return patch.NeedReboot ? RetCode.SuccessForUpdateAndRestartRequired : RetCode.SuccessForUpdate;
        }

        /// <summary>
        /// Into ExecuteFolder\ExtractFolder; a path not starting with http is relative to ServerPath.
        /// Returns the saved file, or null when the download failed.
        /// </summary>
        private static string DownloadPatch(HttpFileDownloader downloader, PatchInfo patch) {
            string path = patch.CabFilePath.Trim();
            // The test ignores case, so https addresses count too. For example, " fixes/a.cab " is
            // trimmed and becomes ServerPath + "/fixes/a.cab".
            Uri uri = path.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? new Uri(path) : new Uri(ConfigManager.ServerPath + "/" + path);
            HttpFileDownloadInfo info;
            try {
                info = downloader.DownloadFile(uri, Path.Combine(ConfigManager.ExecuteFolder, "ExtractFolder"), true);
            } catch (ConnectionFailureException) {
                EventLogger.WriteError(string.Format("No answer while downloading the patch {0}.", uri));
                return null;
            }
            if (info.HttpStatus != HttpStatusCode.OK) {
                EventLogger.WriteError(string.Format("Failed to download the patch {0}: {1}.", uri, info.HttpStatus));
                return null;
            }
            return info.AbsoulteFileName;
        }
    }
}
