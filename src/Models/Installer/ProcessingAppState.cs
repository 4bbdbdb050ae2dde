/*
 * First step for an app, run while it is Pending: asks the server for the link's last path segment
 * to set FilePath, blocking on the async call; aborting cancels the downloader's connections.
 */
using NLog;
using UIApplication.Models.DownloadUtils;
using UIApplication.Models.Utils;

namespace UIApplication.Models.Installer
{
    internal class ProcessingAppState : ExecutionState
    {
        DownloaderUtil _downloader;

        public ProcessingAppState(AppData app, DownloaderUtil downloader) : base(app, InstallationState.Pending)
        {
            _downloader = downloader;
        }

        protected override void RunImpl() {
            _app.FilePath = _downloader.CheckOnlineFileName(_app.Link, _app.DirPath).GetAwaiter().GetResult();
        }

        protected override void AbortImpl() {
            _downloader.AbortConnections();
        }

    }
}
