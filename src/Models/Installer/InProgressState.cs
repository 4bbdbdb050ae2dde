/*
 * Runs the install step for one app: it checks the downloaded file against the app's SHA-512 hash,
 * plans from the installed package's version whether to install, uninstall then install, or do
 * nothing, and runs that plan through InstallerUtils. An abort can arrive while a command runs;
 * AbortImpl sets a lock-guarded flag and stops the current command, and RunImpl checks the flag
 * after each command so a result cut short by the abort is not reported as a failure. Any
 * exception thrown here becomes Failed state in the base Run unless the app is already Cancelling.
 */
using NLog;
using UIApplication.Models.DownloadUtils;
using UIApplication.Models.Utils;
using UIApplication.Models.PackagesUtils;

namespace UIApplication.Models.Installer
{
    internal class InProgressState : ExecutionState
    {
        /// <summary>
        /// Plan chosen by PlanOperation; UninstallInstall is used when the installed version is
        /// lower and the app is not upgradeable.
        /// </summary>
        internal enum InstallSteps
        {
            NoOperation,
            Install,
            UninstallInstall
        }

        
        private InstallerUtils _installerUtil;
        /// <summary>
        /// Aborted is written by AbortImpl and read by RunImpl, possibly at the same time, so both
        /// sides take this lock.
        /// </summary>
        private readonly object _abortedLockObject = new();
        private bool _aborted;
        public bool Aborted {
            get {
                lock (_abortedLockObject) {
                    return _aborted;
                }
            }
            set {
                lock (_abortedLockObject) {
                    Logger.Trace($"Setting 'Aborted' flag from {_aborted} to {value}");
                    _aborted = value;
                }
            }
        }

        public InProgressState(AppData app, InstallerUtils installer) :
            base(app, InstallationState.InProgress)
        {
            Logger.Trace("Creating InProgress state for application " + app.Name + ".");
            _installerUtil = installer;
        }

        /// <summary>
        /// Decides from the installed package and the required version. For example, required 2.1
        /// against installed 2.0 gives Install when Upgradeable and UninstallInstall otherwise;
        /// installed 2.1 or 3.0 gives NoOperation; an installed package with no version, or none
        /// installed at all, gives Install.
        /// </summary>
        private InstallSteps PlanOperation(AppData app)
        {
            Logger.Trace("Starting to plan operation for application " + app.Name);

            Package? installedPackage = _installerUtil.FindInstalled(app);

            InstallSteps ret = InstallSteps.NoOperation;

            if (installedPackage != null)
            {
                Logger.Info("Application " + app.Name + " is already installed, deciding how to proceed..");

                var installedVersion = installedPackage.Version;
                if (installedVersion != null)
                {
                    int verComp = _app.Version.CompareTo(installedVersion);
                    if (verComp > 0)
                    {
                        Logger.Info("Application " + app.Name + " is installed with lower version");
                        if (_app.Upgradeable)
                        {
                            Logger.Info("Application " + app.Name + " supports upgrading, proceeding with regular installation.");
                            ret = InstallSteps.Install;
                        }
                        else
                        {
                            Logger.Info("Application " + app.Name + " does not support upgrading, proceeding to uninstall -> install flow.");
                            ret = InstallSteps.UninstallInstall;
                        }
                    }
                    else if (verComp < 0)
                    {
                        Logger.Info("Application " + app.Name + " is installed with greater version, not installing again.");
                        ret = InstallSteps.NoOperation;
                    }
                    else
                    {
                        Logger.Info("Application " + app.Name + " is installed with the same version, not installing again.");
                        ret = InstallSteps.NoOperation;
                    }
                }
                else
                {
                    Logger.Info("Installed version of application " + app.Name + " is undefined, proceeding to regular installation.");
                    ret = InstallSteps.Install;
                }
            }
            else
            {
                Logger.Trace("Application " + app.Name + " is not already installed, proceeding to installation.");
                ret = InstallSteps.Install;
            }
            return ret;
        }

        protected override void RunImpl()
        {
            Logger.Info("Trying to run implementation of InProgressState of application " + _app.Name);
            Logger.Trace($"Version: {_app.Version}  Upgradable: {_app.Upgradeable}  Mandatory: {_app.Mandatory}");
            Logger.Trace("Dir Path: " + _app.DirPath);
            Logger.Trace("File Path: " + _app.FilePath);

            // The file is opened before anything is installed, so a missing file or empty path
            // throws here and the app fails; the stream stays open until RunImpl returns.
            using var fileStream = File.OpenRead(_app.FilePath);

            Logger.Debug("Checking SHA of downloaded application " + _app.Name);
            // A mismatch throws before planning, so nothing is uninstalled or installed from a
            // file that fails the check.
            if (!SHA512HashCheck.ValidateFileChecksum(fileStream, _app.Hash)) {
                Logger.Warn("Application " + _app.Name + " has wrong hash!");
                throw new FileHashException(); //abortion
            }


            InstallSteps installPlan = PlanOperation(_app);

            if (installPlan == InstallSteps.UninstallInstall)
            {
                Logger.Trace("Application " + _app.Name + " has uninstall -> install flow...");
                // The flag is checked before each command so an abort that came earlier starts
                // nothing.
                if (Aborted == false)
                {
                    Logger.Info("Starting to uninstall application " + _app.Name);
                    int uninstallRet = _installerUtil.Uninstall(_app);
                    // A nonzero result counts as failure only without an abort, since stopping the
                    // command can make it return nonzero; after an abort the code goes on and the
                    // install block below is skipped.
                    if (uninstallRet != 0 && Aborted == false)
                    {
                        Logger.Warn($"Uninstall of application {_app.Name} has failed with result {uninstallRet}");
                        throw new UninstallException();
                    }
                    if (Aborted != false)
                    {
                        Logger.Trace("Uninstall of application " + _app.Name + " has been aborted.");
                    }
                    Logger.Info("Uninstall of application " + _app.Name + " has finished.");
                }
                else
                {
                    Logger.Info("Not uninstalling application " + _app.Name + " as the installation has been aborted.");
                }
            }
            // Reached after a successful uninstall too, which is how UninstallInstall continues
            // into the install.
            if (installPlan == InstallSteps.Install || installPlan == InstallSteps.UninstallInstall)
            {
                if (Aborted == false)
                {
                    Logger.Info("Starting installation of application " + _app.Name);
                    int installRet = _installerUtil.Install(_app);
                    // If the abort came during the install, a nonzero result is not an error and
                    // no exception is thrown.
                    if (Aborted == false)
                    {
                        if (installRet != 0)
                        {
                            Logger.Warn($"Installation of application {_app.Name} has failed with result {installRet}");
                            throw new InstallException();
                        }
                        Logger.Info("Installation of application " + _app.Name + " has been succesfull.");
                    }
                    else if (installRet == 0)
                    {
                        Logger.Debug("Installation of application " + _app.Name + " has been succesfull, however Abort has been requested so the application will be uninstalled.");
                        // An install that completed although abort was requested is removed again
                        // so the cancelled app is not left installed; this uninstall's result is
                        // ignored.
                        _installerUtil.Uninstall(_app);
                    }
                }
                else
                {
                    Logger.Info("Installation of application " + _app.Name + " has been aborted, install flow will not be started.");
                }
                
            }
            if (installPlan == InstallSteps.NoOperation)
            {
                Logger.Debug("Operation plan for application " + _app.Name + " has been determined to be 'NoOperation'.");
            }
        }


        /// <summary>
        /// Sets the flag before stopping the command so that, when the stopped command returns,
        /// RunImpl already sees Aborted and treats its result as cancelled.
        /// </summary>
        protected override void AbortImpl()
        {
            Logger.Info("Application " + _app.Name + " has received an abortion request.");
            Aborted = true;
            _installerUtil.StopCommand();
        }


        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    }
}
