namespace Evritra.SystemUpdatePatch.BackgroundWorkers
{
    using System;
    using System.IO;
    using System.Net;
    using Evritra.SystemUpdatePatch.Exceptions;

    /// <summary>
    /// The outcome of one download: the HTTP status, and where the file was saved.
    /// </summary>
    class HttpFileDownloadInfo
    {
        internal HttpStatusCode HttpStatus { get; set; }
        internal string AbsoulteFileName { get; set; }
    }

    /// <summary>
    /// Downloads a file over HTTP into a folder, keeping the file name of the address.
    /// </summary>
    class HttpFileDownloader
    {
        private readonly string userAgent;

        internal HttpFileDownloader(string userAgent)
        {
            this.userAgent = userAgent;
        }

        /// <summary>
        /// An HTTP error status comes back in HttpStatus; no answer at all throws
        /// ConnectionFailureException. An existing file is kept unless overwrite is set.
        /// </summary>
        internal HttpFileDownloadInfo DownloadFile(Uri uri, string destFolder, bool overwrite)
        {
            HttpFileDownloadInfo info = new HttpFileDownloadInfo();
            info.AbsoulteFileName = Path.Combine(destFolder, Path.GetFileName(uri.LocalPath));

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.UserAgent = userAgent;
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    info.HttpStatus = response.StatusCode;
                    if (overwrite || !File.Exists(info.AbsoulteFileName))
                    {
                        Directory.CreateDirectory(destFolder);
                        using (Stream stream = response.GetResponseStream())
                        using (FileStream file = new FileStream(info.AbsoulteFileName, FileMode.Create))
                        {
                            stream.CopyTo(file);
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                HttpWebResponse response = ex.Response as HttpWebResponse;
                if (response == null)
                {
                    throw new ConnectionFailureException(string.Format("No answer from {0}.", uri), ex);
                }
                info.HttpStatus = response.StatusCode;
                response.Close();
            }
            return info;
        }
    }
}
