/*
 * Installs a list of apps one after another and keeps an overall installer state for listeners.
 * Each app is skipped when an equal or newer version is already installed; otherwise it runs a
 * chain of execution states ending with InProgressState, and its final state becomes Done,
 * Cancelled or Failed. One failure cancels the apps after it, while CancelInstallation, which may
 * be called while installing runs, aborts the current state and leads to a rollback that
 * uninstalls, in reverse order, the apps this run handled. The overall state only moves forward
 * through the InstallerState order.
 */
using NLog;
using UIApplication.Models.Utils;
using UIApplication.Models.DownloadUtils;

namespace UIApplication.Models.Installer{
    //enum defining actual states the installer can be in
    public enum InstallerState {
        /// <summary>
        /// Declaration order is meaningful: the State setter only accepts a value later in this
        /// list than the current one.
        /// </summary>
        Waiting,
        Started,
        Cancellation,
        Failed,
        Completed,
        Rollback,
        Cancelled
    }

    /// <summary>
    /// Acts as high-level glue between the other Installer classes. Expected to grow into a true driver
    /// for the installation process.
    /// </summary>
    /// 
    public class Installer : BasePropertyNotifier
    {
        private List<AppData> _appList = new List<AppData>();
        private DownloaderUtil _downloader = new();
        private FSUtils _fsUtils = new();
        private InstallerUtils _installer = new();
        /// <summary>
        /// The state being run for the current app, or null between apps; CancelInstallation may
        /// read it while an app runs, under _currentStateLockObject.
        /// </summary>
        private IExecutionState? _currentState;
        private readonly object _currentStateLockObject = new();
        private InstallerState _state = InstallerState.Waiting;
        private readonly object _stateLockObject = new();

        /// <summary>
        /// Setting the current value again does nothing; a later value is stored and reported
        /// through OnPropertyChanged, called outside the lock; an earlier one throws
        /// InstallerStateException. For example Started to Cancellation passes, but once State is
        /// Failed, setting Cancellation throws.
        /// </summary>
        public InstallerState State
        {
            get {
                lock (_stateLockObject) {
                    return _state;
                }
            }
            set
            {
                bool callback = false;
                lock (_stateLockObject)
                {
                    if (_state != value)
                    {
                        if (value > _state)
                        {
                            _state = value;
                            callback = true;
                        }
                        else
                        {
                            Logger.Error($"Trying to set installer state to lower value. Current state {_state} new state {value}");
                            throw new InstallerStateException();
                        }
                    }
                }

                if (callback)
                {
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Walks the apps in reverse install order. Pending, Cancelled and Failed apps are left
        /// alone; apps skipped because a good version was already installed are only marked
        /// Cancelled, so their existing install survives. Any other app is uninstalled and marked
        /// Uninstalled even when Uninstall throws, as the exception is only logged.
        /// </summary>
        private void StartRollback()
        {
            Logger.Info("Starting rollback of installed software.");
            foreach (var app in _appList.AsEnumerable().Reverse())
            {
                if (app.InstallationState != InstallationState.Pending &&
                    app.InstallationState != InstallationState.Cancelled &&
                    app.InstallationState != InstallationState.Failed)
                {
                    if (app.InstallationSkipped)
                    {
                        app.InstallationState = InstallationState.Cancelled;
                        continue;
                    }

                    try
                    {
                        app.InstallationState = InstallationState.Uninstalling;
                        Logger.Info("Uninstalling application " + app.Name);
                        _installer.Uninstall(app);
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn($"Uninstall failed with exception: {ex}");
                    }
                    app.InstallationState = InstallationState.Uninstalled;
                    Logger.Info("Application " + app.Name + " has been uninstalled succesfully.");
                }
            }
        }

        /// <summary>
        /// Removes installer logs from localappdata directory.
        /// </summary>
        public void CleanTempDir()
        {
            Logger.Trace("Deleting files from temp dir.");
            _fsUtils.DeleteDir(FSUtils.GetTempDir());
        }

        /// <summary>
        /// Calls Abort for currently running state.
        /// </summary>
        public void CancelInstallation()
        {
            Logger.Info("Cancelling installation");
            // State is set first so the install loops stop starting new steps and apps even when
            // no state is running.
            State = InstallerState.Cancellation;

            // Same lock as the state switch in StartInstallation, so the abort reaches whichever
            // state is current at that moment.
            lock(_currentStateLockObject) {
                if (_currentState != null)
                {
                    Logger.Debug($"Aborting current state {_currentState}");
                    _currentState.Abort();
                }
            }
        }

        /// <summary>
        /// Skips only when an installed package has a known version at least the required one:
        /// required 1.2 against installed 1.2 or 1.3 returns false, against 1.1 or no version
        /// returns true.
        /// </summary>
        private bool ShouldInstall(AppData app)
        {
            var installed = _installer.FindInstalled(app);
            if (installed != null && installed.Version != null && app.Version.CompareTo(installed.Version) <= 0)
            {
                Logger.Info($"Not installing {app.Name}. Installed ({installed.Version}) is newer or same as required ({app.Version})");
                return false;
            }

            Logger.Info("Application " + app.Name + " should be installed");
            return true;
        }

        // Declare and initialize the execution chain with the necessary states
        public List<IExecutionState> PrepareExecution(AppData app)
        {
            Logger.Debug("Preparing application " + app.Name + " for execution.");
            List<IExecutionState> res = new List<IExecutionState>();
            // Order matters: ProcessingAppState sets FilePath, which InProgressState later opens;
            // new state objects are built for each app.
            res.Add(new ProcessingAppState(app,_downloader));
            res.Add(new DownloadingState(app, _downloader));
            res.Add(new InProgressState(app,_installer));
            return res;
        }

        /// <summary>
        /// Maps what the steps left behind: Failed stays, Cancelling set by an abort becomes
        /// Cancelled, and any other state, such as InProgress after a normal run, becomes Done.
        /// </summary>
        private void SetFinalAppState(AppData app)
        {
            Logger.Trace("Trying to set final app state for application " + app.Name);
            // Set to Done if execution did not failed, all failures are cought in Run method per ExecutionState
            if (app.InstallationState != InstallationState.Failed)
            {
                // (Explicitly) Cancelling state provides way to async Abort by setting Abort flag. App looks Done otherwise even if its Cancelling
                if (app.InstallationState == InstallationState.Cancelling)
                {
                    Logger.Debug("Setting final state for " + app.Name + " as Cancelled");
                    app.InstallationState = InstallationState.Cancelled;
                    return;
                }
                Logger.Debug("Setting final state for " + app.Name + " as Done.");
                app.InstallationState = InstallationState.Done;
            }
            // Thats it. Other states are already handled.
        }

        public void StartInstallation(AppData app)
        {
            Logger.Info("Starting installation for application " + app.Name);

            // A skipped app counts as Done at once and is flagged so rollback marks it Cancelled
            // instead of uninstalling the version already present.
            if (!ShouldInstall(app))
            {
                app.InstallationSkipped = true;
                app.InstallationState = InstallationState.Done;
                return;
            }

            var stateMachine = PrepareExecution(app);
            foreach (var state in stateMachine)
            {
                Logger.Trace($"Starting {state} state for application {app.Name}");

                // Published before the checks below so an abort arriving now targets this step.
                lock (_currentStateLockObject) {
                    _currentState = state;
                }
                // After a cancellation or a failed step the remaining steps are still visited but
                // not run; a later step would otherwise try to move the app back from Failed.
                if (State != InstallerState.Cancellation && app.InstallationState != InstallationState.Failed)
                {
                    Logger.Trace($"Running {state} state of application {app.Name}");
                    state.Run();
                }
            }
            // The finished application's last step is no longer aborted by a cancellation that
            // comes before the next application starts.
            lock (_currentStateLockObject) {
                _currentState = null;
            }
            SetFinalAppState(app);
        }

        /// <summary>
        /// Rollback runs only after a cancellation, moving through Cancellation, Rollback and
        /// Cancelled in enum order so the State setter accepts each; a run that failed without
        /// cancellation is not rolled back.
        /// </summary>
        private void FinalizeInstallation(bool failed)
        {
            Logger.Debug($"Finalizing installation with failed flag as {failed}");
            
            if (State == InstallerState.Cancellation)
            {
                // What this run installed is removed again before the run counts as cancelled.
                State = InstallerState.Rollback;
                StartRollback();
                Logger.Debug($"Setting installer state as {State}");
                State = InstallerState.Cancelled;
            }
            else if (failed)
            {
                Logger.Debug($"Setting installer state as {State}");
                State = InstallerState.Failed;
            }
            else
            {
                Logger.Debug($"Setting installer state as {State}");
                State = InstallerState.Completed;
            }           
        }

        //main entry point of whole SW
        public void StartInstallation(List<AppData> apps)
        {
            Logger.Info("Starting installation for selected apps.");

            Logger.Debug("Selected applications:");
            foreach(var app in apps) {
                Logger.Debug("Application name: " + app.Name);
            }

            // The list is kept so StartRollback can walk the same apps after the loop.
            _appList = apps;
            State = InstallerState.Started;

            bool failed = false;
            foreach (var app in _appList)
            {
                // After the first failure the remaining apps are marked Cancelled without running.
                if (failed) {
                    Logger.Debug($"One or more of previous apps failed to install, setting 'cancelled' state for {app.Name}");
                    app.InstallationState = InstallationState.Cancelled;
                    continue;
                }

                if (State != InstallerState.Cancellation)
                {
                    StartInstallation(app);
                }
                else
                {
                    app.InstallationState = InstallationState.Cancelled;
                }

                // State is set to Failed right away so listeners see it before
                // FinalizeInstallation runs.
                if (app.InstallationState == InstallationState.Failed)
                {
                    State = InstallerState.Failed;
                    failed = true;
                }
            }
            FinalizeInstallation(failed);
        }

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    }
}
