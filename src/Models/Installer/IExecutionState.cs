namespace UIApplication.Models.Installer
{
    /// <summary>
    /// One step of an app's install chain, run in order by the Installer and aborted on cancel.
    /// </summary>
    public interface IExecutionState
    {
        void Run();
        void Abort();
    }
}
