using NLog;
using UIApplication.Models.Utils;

namespace UIApplication.Models.Installer
{
    /// <summary>
    /// Base class for all states, either wrapper or actual internal state
    /// </summary>
    internal abstract class ExecutionState : IExecutionState
    {
        /// <summary>
        /// Set by derived class, passed by constructor
        /// </summary>
        protected InstallationState _state;
        protected AppData _app;

        protected abstract void RunImpl();
        protected abstract void AbortImpl();

        protected ExecutionState(AppData app, InstallationState currentState)
        {
            Logger.Trace($"Creating execution state for application {app.Name} with state {currentState}");
            _state = currentState;
            _app = app;
        }

        //public member methods
        public void Run()
        {
            Logger.Trace($"Trying to run application {_app.Name} with new state {_state}");
            // The state is published before RunImpl so observers see this step as current even
            // while it runs.
            _app.InstallationState = _state;
            try
            {
                RunImpl();
                Logger.Trace($"Application {_app.Name} has run succesfully in state {_app.InstallationState}");
            }
            catch (Exception e)
            {
                Logger.Warn($"RunImpl has thrown an exception! Application {_app.Name} exception {e}");
                // A step that fails because Abort stopped it is no failure: the app stays
                // Cancelling, as InProgressState also treats an aborted command's result.
                if (_app.InstallationState != InstallationState.Cancelling)
                    _app.InstallationState = InstallationState.Failed;
            }
        }
        public void Abort()
        {
            Logger.Trace("Trying to abort application " + _app.Name + ".");
            try
            {
                AbortImpl();
            }
            catch (Exception e)
            {
                Logger.Warn($"Aborting application {_app.Name} has thrown an exception! Exception: {e}");
            }
            // Set after AbortImpl, so this overrides whatever state the derived class left, even
            // if AbortImpl threw.
            _app.InstallationState = InstallationState.Cancelling; // in case some derived classes do not update state
        }


        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    }
}
