namespace Evritra.SystemUpdatePatch.Engine {
    using System;
    using System.IO;
    using System.Net;
    using Evritra.SystemUpdatePatch.BackgroundWorkers;
    using Evritra.SystemUpdatePatch.Core;
    using Evritra.SystemUpdatePatch.Exceptions;
    using Evritra.SystemUpdatePatch.SupEnvironment;
    using Evritra.SystemUpdatePatch.Util;
    using Evritra.SystemUpdatePatch.Util.Logging;

    class SupSelfUpdator {
        internal static bool Install(PatchInfo pSelfUpdate) {
            bool needRestartSelf = false;
            
            try {
                HttpFileDownloadInfo hfdi = DownloadSelfUpdatePatch(pSelfUpdate.CabFilePath);
                if (hfdi.HttpStatus == HttpStatusCode.OK) {
                    PatchInstaller pi = new PatchInstaller(pSelfUpdate, hfdi.AbsoulteFileName);
                    if (pi.Install(true)) {
                        EventLogger.WriteInfo("Self Update package has been installed successfully, Sup will be restarted.");

                        string argumentsFile = Path.Combine(ConfigManager.ExecuteFolder, "arguments.txt"); 
                        using (StreamWriter sw = new StreamWriter(argumentsFile))
                        {
                            sw.WriteLine(Environment.CommandLine);
                        }

                        needRestartSelf = true;
                    }                    
                }
            } catch (Exception ex) {
                EventLogger.WriteException(String.Format("Failed to install Sup self update package. Error: {0}", ex.Message));
            }

            return needRestartSelf;
        }

        static HttpFileDownloadInfo DownloadSelfUpdatePatch(String url) {
            HttpFileDownloadInfo hfdi = null;
            if (String.IsNullOrEmpty(url)) {
                throw new ArgumentException("The self update file name is null or empty.", "url");
            }

            Uri patchUri=null;
            try {
                if (url.Trim().StartsWith("http",StringComparison.OrdinalIgnoreCase)) {
                    patchUri = new Uri(url.Trim());
                }
                else {
                    patchUri = new Uri(ConfigManager.ServerPath + "/" + url.Trim());
                }
            } catch (UriFormatException fe) {
                EventLogger.WriteException(String.Format("self update file path \"{0}\" is not valid Uri format. Error Message: {1}", url, fe.Message));
                throw;
            }

            HttpFileDownloader downloader = new HttpFileDownloader(ConfigManager.UserAgent);
            
            try {
                string destPath = Path.Combine(ConfigManager.ExecuteFolder, "ExtractFolder");
                hfdi = downloader.DownloadFile(patchUri, destPath, true);
            } catch (ConnectionFailureException) {
                EventLogger.WriteException(String.Format("Connection failure while downloading self update file {0}.", patchUri.AbsolutePath));
                throw;
            }
            return hfdi;
        }
    }
}
