/*
 * Runs external commands through a new ProcessManager for each call and keeps the latest one, so
 * KillProcess can stop it.
 */
using System.IO;

namespace UIApplication.Models.Utils
{

    class ProcessRunner
    {
        private ProcessManager _process;

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        private static int TIMEOUT_S = 600; // 10 min

        public int RunCommandFile(string FileName, string CommandArgs)
        {
            _process = new ProcessManager(TIMEOUT_S);
            // The working directory is the file's folder; for a bare name such as msiexec.exe,
            // that folder part is empty.
            return _process.RunCommandManaged(FileName, CommandArgs, Path.GetDirectoryName(FileName));
        }

        public int RunCommandString(string CommandString, string CommandArgs)
        {
            _process = new ProcessManager(TIMEOUT_S);
            return _process.RunCommandManaged(CommandString, CommandArgs, FSUtils.GetTempDir());
        }

        public void KillProcess()
        {
            if (_process != null)
            {
                _process.Kill();
            }
        }
    }
}
