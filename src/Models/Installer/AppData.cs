/*
 * Holds one installable application's metadata and its installation progress, and provides the
 * pipeline step that puts its installer file in place. AppData derives its working folder from the
 * temp directory, name and version. It guards InstallationState so the state can only move
 * forward, and it notifies listeners after each change. DownloadingState reuses an installer
 * already at app.FilePath when ValidateFileChecksum accepts it against app.Hash; otherwise it
 * downloads from app.Link to that path and turns a failed download into InstallerDownloadFailed.
 * FilePath must be set before that step runs, because the constructor leaves it empty.
 */
using System.IO;
using UIApplication.Models.DownloadUtils;
using UIApplication.Models.Utils;

namespace UIApplication.Models.Installer
{
    public class AppData : BasePropertyNotifier
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        public AppData(string name, string description, DescriptionLocalization localization,
            Version version, bool upgradeable, bool mandatory, string licenseType,
            string hash, string link, bool silentInstall, bool rebootRequired)
        {
            Name = name;
            Description = description;
            Localization = localization;
            Version = version;
            Upgradeable = upgradeable;
            Mandatory = mandatory;
            LicenseType = licenseType;
            Link = link;
            Hash = hash;
            // Each app gets its own folder under the shared temp directory; for example, name Tool
            // with a Version whose text is 1.2 gives <temp>\BRAROZO\Tool-1.2.
            DirPath = Path.Combine(FSUtils.GetTempDir(), $"{Name}-{Version}");
            // Stays empty until a caller sets it; DownloadingState reads and writes the installer
            // at this path, and InstallerUtils picks the install method from its ending.
            FilePath = "";
            _installationState = InstallationState.NotReady;
            SilentInstall = silentInstall;
            RebootRequired = rebootRequired;
            InstallationSkipped = false;
        }

        // constructor parameters
        public string Name { get; }
        public string Description { get; }
        public DescriptionLocalization Localization { get; }
        public string LicenseType { get; }
        public bool Upgradeable { get; }
        public bool Mandatory { get; }
        public Version Version { get; }
        public string Hash { get; }
        public string Link { get; }
        public string DirPath { get; set; }
        public string FilePath { get; set; }
        public bool SilentInstall { get; set; }
        public bool RebootRequired { get; set; }
        public bool InstallationSkipped { get; set; }

        /// <summary>
        /// Guarded by _installationStateLockObject, so reads and the compare-and-set in the setter
        /// see one consistent value across threads.
        /// </summary>
        private InstallationState _installationState;
        private readonly object _installationStateLockObject = new object();

        public InstallationState InstallationState
        {
            get
            {
                lock (_installationStateLockObject)
                {
                    return _installationState;
                }
            }
            set
            {
                bool IsChanged = false;
                lock (_installationStateLockObject)
                {
                    if (_installationState != value)
                    {
                        // Enum values are compared by their underlying numbers, so only a move to
                        // a later state is accepted; setting the current value again is ignored
                        // and raises no notification.
                        if (value > _installationState)
                        {
                            _installationState = value;
                            IsChanged = true;
                        }
                        else
                        {
                            Logger.Error($"Trying to set app state to bad value. Current state {_installationState} new state {value}");
                            // A backward move is logged and thrown instead of being applied, so
                            // the state stays as it was.
                            throw new AppStateException();
                        }
                    }
                }
                // The change event fires after the lock is released, so handlers that read
                // InstallationState do not run while the lock is held.
                if (IsChanged)
                {
                    OnPropertyChanged(nameof(InstallationState));
                }
            }
        }
    }

    class DownloadingState : ExecutionState
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        private DownloaderUtil _downloader;
        public DownloadingState(AppData app, DownloaderUtil downloader) : base(app, InstallationState.Downloading)
        {
            this._downloader = downloader;
        }

        /// <summary>
        /// Downloads dependence installer
        /// </summary>
        /// <param name="app"> dependence to download </param>
        /// <returns> task status code </returns>
        public int DownloadInstaller(AppData app)
        {
            Logger.Info("Trying to download installer for application " + app.Name + ".");
            Logger.Debug("Url for download: " + app.Link);
            try
            {
                // The async download is waited on synchronously; GetAwaiter().GetResult() rethrows
                // the original exception rather than an AggregateException, and the catch below
                // turns it into -1.
                _downloader.DownloadFile(app.Link, app.FilePath).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                Logger.Warn($"Downloading {app.Name} installer has failed with exception: {e}");
                return -1;
            }
            Logger.Info("Installer for " + app.Name + " has been downloaded succesfully");
            return 0;
        }

        /// <summary>
        /// Checks if app is already downloaded
        /// </summary>
        /// <param name="app"> dependence to check </param>
        /// <returns> true if installer is already there and is valid </returns>
        private bool CheckFileExists(AppData app)
        {
            Logger.Trace("Checking if installer file already exists for application " + app.Name + " on path " + app.FilePath);
            try
            {
                // A file is reused only if it exists and its contents pass the checksum test
                // against app.Hash; a mismatching file falls through to false and is downloaded
                // again.
                if (File.Exists(app.FilePath))
                {
                    using (FileStream stream = File.OpenRead(app.FilePath))
                    {
                        if (SHA512HashCheck.ValidateFileChecksum(stream, app.Hash))
                        {
                            Logger.Trace("Installer for application " + app.Name + " already exists.");
                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure while opening or hashing, such as a locked file, counts as not
                // present and leads to a fresh download.
                Logger.Trace("File check has crashed for application " + app.Name + " on path " + app.FilePath);  
            }
            return false;
        }

        protected override void RunImpl()
        {
            // The check short-circuits: when a valid file is already in place, DownloadInstaller
            // is not called; otherwise a download that returns nonzero throws.
            if (!CheckFileExists(_app) && (DownloadInstaller(_app) != 0))
                throw new InstallerDownloadFailed();
        }

        protected override void AbortImpl()
        {
            // Passes the abort on to the same downloader that DownloadInstaller uses.
            _downloader.AbortConnections();
        }
    }
}
