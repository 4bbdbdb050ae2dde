/*
 * Installs and uninstalls an application from its downloaded installer and checks the outcome in
 * the registry. Install and Uninstall choose the method from the ending of app.FilePath: msi runs
 * msiexec, exe runs the file itself, and zip extracts the archive and runs the setup.exe found in
 * it. The MSI and EXE methods run a file only after FileSignatureUtil.CheckSignature accepts it.
 * Uninstall prefers the registry UninstallString when there is one. Both then look the app up by
 * name through InstalledPackagesReg to confirm the change, and StopCommand asks the shared
 * ProcessRunner to kill the process of its latest command.
 */
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using UIApplication.Models.Installer;
using UIApplication.Models.PackagesUtils;

namespace UIApplication.Models.Utils
{
    internal class InstallerUtils
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// One runner serves every command, so StopCommand reaches the process of the most recent
        /// call.
        /// </summary>
        private ProcessRunner _runner = new ProcessRunner();
        private FSUtils _fsUtils = new FSUtils();
        private InstalledPackagesReg _installedPackages = new InstalledPackagesReg();

        public int InstallMsi(AppData app)
        {
            if (!FileSignatureUtil.CheckSignature(app))
            {
                Logger.Error("Cancelling installation of MSI package for [" + app.Name + "]");
                return -1;
            }
            Logger.Debug("Installing MSI package for application " + app.Name);
            string cmdArgsQuiet = " /quiet";
            // For example, FilePath C:\t\a.msi with SilentInstall gives /i "C:\t\a.msi" /norestart
            // /quiet; the quotes keep a path with spaces as one argument.
            string cmdArgsBase = "/i \"" + app.FilePath + "\" /norestart";
            if (app.SilentInstall)
            {
                cmdArgsBase += cmdArgsQuiet;
            }
            return _runner.RunCommandFile("msiexec.exe", cmdArgsBase);
        }

        public int UninstallMsi(AppData app)
        {
            if (!FileSignatureUtil.CheckSignature(app))
            {
                Logger.Error("Cancelling uninstallation of MSI package for [" + app.Name + "]");
                return -1;
            }
            Logger.Debug("UnInstalling MSI package for application " + app.Name);

            string cmdArgsQuiet = " /quiet";
            string cmdArgsBase = "/x \"" + app.FilePath + "\" /norestart";
            if (app.SilentInstall)
            {
                cmdArgsBase += cmdArgsQuiet;
            }
            return _runner.RunCommandFile("msiexec.exe", cmdArgsBase);
        }

        public int InstallExe(AppData app)
        {
            if (!FileSignatureUtil.CheckSignature(app))
            {
                Logger.Error("Cancelling installation of EXE package for [" + app.Name + "]");
                return -1;
            }
            Logger.Debug("Installing EXE package for application " + app.Name);

            // With SilentInstall these arguments, including a quoted /qn REBOOT=ReallySuppress
            // part, are passed to the installer; without it the exe runs with no arguments.
            string cmdArgsQuiet = @"/s /v"" /qn REBOOT=ReallySuppress""";
            string cmdArgsBase = "";
            if (app.SilentInstall)
            {
                cmdArgsBase += cmdArgsQuiet;
            }
            return _runner.RunCommandFile(app.FilePath, cmdArgsBase);
        }

        public int UninstallExe(AppData app)
        {
            if (!FileSignatureUtil.CheckSignature(app))
            {
                Logger.Error("Cancelling uninstallation of EXE package for [" + app.Name + "]");
                return -1;
            }
            string cmdArgsQuiet = @"/s /v"" /qn REBOOT=ReallySuppress""";
            string cmdArgsBase = "/x";
            if (app.SilentInstall)
            {
                // A silent uninstall gives /x /s /v" /qn REBOOT=ReallySuppress".
                cmdArgsBase += " " + cmdArgsQuiet;
            }
            Logger.Debug("UnInstalling MSI package for application " + app.Name);
            return _runner.RunCommandFile(app.FilePath, cmdArgsBase);
        }

        public int InstallZip(AppData app)
        {
            Logger.Debug("Installing ZIP package for application " + app.Name);
            int installationResult = -1;
            try
            {
                // The folder is emptied except for the archive itself, so extraction does not run
                // into files left from an earlier run; ExtractToDirectory throws if a file it
                // writes already exists.
                _fsUtils.DeleteSubdirectories(app.DirPath);
                _fsUtils.DeleteAllFilesExcept(app.DirPath, Path.GetFileName(app.FilePath));
                Logger.Debug("Extracting ZIP package for application " + app.Name);
                ZipFile.ExtractToDirectory(app.FilePath, app.DirPath);

                var setupExeFiles = _fsUtils.FindFiles(app.DirPath, "setup.exe");
                // With no setup.exe in the archive, the result stays -1 and no error is logged.
                if (setupExeFiles.Count() != 0)
                {
                    // FilePath now points at the extracted setup.exe, so the signature check and
                    // the run in InstallExe apply to it, and later steps see an exe path.
                    app.FilePath = setupExeFiles.First();
                    installationResult = InstallExe(app);
                }
            }
            catch (Exception e)
            {
                Logger.Warn($"Installing/Extraction of ZIP package for application {app.Name} has failed with {e}");
                return -1;
            }
            // Only subdirectories are removed, so files extracted at the top level stay in
            // DirPath, setup.exe among them when it sits there. This step is skipped when an
            // exception has already returned -1.
            _fsUtils.DeleteSubdirectories(app.DirPath);
            return installationResult;
        }

        public int UninstallZip(AppData app)
        {
            Logger.Debug("UnInstalling ZIP package for application " + app.Name);
            // The archive carries no signature of its own; as on install, its setup.exe is
            // extracted and run, and FilePath then refers to it.
            try
            {
                _fsUtils.DeleteSubdirectories(app.DirPath);
                _fsUtils.DeleteAllFilesExcept(app.DirPath, Path.GetFileName(app.FilePath));
                ZipFile.ExtractToDirectory(app.FilePath, app.DirPath);
                // First throws when the archive holds no setup.exe, which also gives -1.
                app.FilePath = _fsUtils.FindFiles(app.DirPath, "setup.exe").First();
            }
            catch (Exception e)
            {
                Logger.Warn($"Extraction of ZIP package for application {app.Name} has failed with {e}");
                return -1;
            }
            return UninstallExe(app);
        }

        private (string, string) ParseUninstallString(string uninstallString)
        {
            string exe = "";
            string args = "";

            if (uninstallString.StartsWith("\""))
            {
                string pattern = "^\"([^\"]+)\"\\s*(.*)$";
                Match match = Regex.Match(uninstallString, pattern, RegexOptions.None, TimeSpan.FromSeconds(1)); // Protect against regex DoS
                if (match.Success)
                {
                    exe = match.Groups[1].Value.Trim();
                    args = match.Groups[2].Value.Trim();
                }
            }
            else
            {
                var parts = uninstallString.Split(new char[] { ' ' }, 2);
                // An unquoted program path may hold spaces, so it runs to its ".exe" where it has
                // one, and to the first space otherwise.
                int exeIndex = uninstallString.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
                if (exeIndex >= 0)
                {
                    int exeEnd = exeIndex + ".exe".Length;
                    parts = new[] { uninstallString.Substring(0, exeEnd), uninstallString.Substring(exeEnd) };
                }
                exe = parts[0].Trim();
                args = parts.Length > 1 ? parts[1].Trim() : "";
            }

            return (exe, args);
        }

        public int UninstallString(string uninstallString)
        {
            var (exe, args) = ParseUninstallString(uninstallString);
            // The test is case-sensitive, so only a command containing MsiExec.exe gets its /I
            // switched to /X and the quiet and no-restart switches added; for example, /I{...}
            // becomes /X{...} /quiet /norestart.
            if (exe.Contains("MsiExec.exe"))
            {
                if (args.StartsWith("/I"))
                {
                    args = "/X" + args.Substring(2);
                }
                args += " /quiet /norestart";
            }
            Logger.Trace($"Runing command string [ {exe} ] with [ {args} ]");
            // Runs with the temp folder as the working directory, unlike RunCommandFile, which
            // uses the file's own folder.
            return _runner.RunCommandString(exe, args);
        }

        public int Install(AppData app)
        {
            int installationResult = -1;
            // The ending is matched case-sensitively and without the dot, so a file ending in .MSI
            // reaches the unknown-extension branch.
            if (app.FilePath.EndsWith("msi"))
            {
                installationResult = InstallMsi(app);
            }
            else if (app.FilePath.EndsWith("exe"))
            {
                installationResult = InstallExe(app);
            }
            else if (app.FilePath.EndsWith("zip"))
            {
                installationResult = InstallZip(app);
            }
            else
            {
                Logger.Error("Unknown installer extension for [" + app.Name + "]");
                installationResult = -1;
            }

            // 3010 is the Windows result for success that needs a restart, so it is counted as
            // success before the registry check.
            if (installationResult == 3010) // reboot requested
            {
                Logger.Info("Application [" + app.Name + "] requested restart after installation");
                installationResult = 0;
            }

            // A zero exit code is not enough: the app must also appear in the registry under
            // exactly app.Name, or the result becomes -1.
            if (installationResult == 0 && FindInstalled(app) == null)
            {
                Logger.Error("Application [" + app.Name + "] not found in registry after installation");
                installationResult = -1;
            }

            return installationResult;
        }

        public int Uninstall(AppData app)
        {
            int uninstallationResult = -1;

            // An app that is not listed under its name needs no removal, so the result is 0
            // without running anything.
            Package appPackage = FindInstalled(app);
            if (appPackage == null)
            {
                // to be able to skip uninstallation when the app is not found in registry
                uninstallationResult = 0;
            }
            else
            {
                // The registry's own uninstall command is preferred; the downloaded installer is
                // used only when that command is missing or empty.
                if  (appPackage.UninstallString is not null && appPackage.UninstallString != "")
                {
                    uninstallationResult = UninstallString(appPackage.UninstallString);
                }
                else if (app.FilePath.EndsWith("msi"))
                {
                    uninstallationResult = UninstallMsi(app);
                }
                else if (app.FilePath.EndsWith("exe"))
                {
                    uninstallationResult = UninstallExe(app);
                }
                else if (app.FilePath.EndsWith("zip"))
                {
                    uninstallationResult = UninstallZip(app);
                }
                else
                {
                    uninstallationResult = -1;
                }

                // A zero result is confirmed by a second registry lookup; if the name is still
                // listed, the result becomes -1.
                if (uninstallationResult == 0)
                {
                    appPackage = FindInstalled(app);
                    if (appPackage != null)
                    {
                        Logger.Error("Application [" + app.Name + "] found in registry after uninstallation");
                        uninstallationResult = -1;
                    }
                }
            }

            return uninstallationResult;
        }

        public Package? FindInstalled(AppData app)
        {
            // Uses an exact, case-sensitive name match against the registry listing, which is
            // re-read on every call.
            return _installedPackages.GetPackageByName(app.Name);
        }

        public void StopCommand()
        {
            Logger.Trace("Stopping command...");
            // Kills only the process of the latest command; when none has been started yet, this
            // does nothing.
            _runner.KillProcess();
        }
    }
}
