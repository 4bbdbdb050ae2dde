namespace UIApplication.Models.Installer
{
    /// <summary>
    /// States of one app. AppData only lets the state move forward, so the order is the order of
    /// every move the installer makes; PackageProgress.MoveToNextState also steps through it.
    /// </summary>
    public enum InstallationState
    {
        NotReady,
        Pending,
        Downloading,
        InProgress,
        Done,
        Failed,
        Cancelling,
        Cancelled,
        Uninstalling,
        Uninstalled
    }
}
