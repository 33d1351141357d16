/*
 * Declares a download contract taking a source and destination path.
 */
namespace Evritra.SystemUpdatePatch.BackgroundWorkers
{
    interface IDownloader
    {
        void Download(string srcPath, string destPath);
    }
}
