/*
 * Runs InstallerUtils and ProcessManager against small shell scripts written into a temporary
 * folder, checking which files are refused, how an uninstall string is split into command and
 * arguments, and that managed commands report their exit code or are killed past their limit. Each
 * script gets a sh shebang and the user's execute bit, so the tests need a host where such files
 * start as processes. xUnit builds a fresh instance for each test, so each test gets its own
 * folder, and Dispose deletes it.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Reflection;
using UIApplication.Models.Utils;
using Xunit;

namespace UIApplication.Tests;

public sealed class CommandTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("commands-").FullName;

    public CommandTests()
    {
        // RunCommandString runs its commands in the wizard's temp folder.
        Directory.CreateDirectory(FSUtils.GetTempDir());
    }

    /// <summary>
    /// Writes body as an executable sh script and returns its path; the name may hold a subfolder,
    /// as with "Tool Box/uninst.exe", which must already exist for the write to succeed.
    /// </summary>
    private string Script(string name, string body)
    {
        string path = Path.Combine(_folder, name);
        File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
        File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        return path;
    }

    [Fact]
    public void UnsignedExeAndZipWithoutSetupAreNotInstalled()
    {
        // The script would create this file if it ran, so its absence shows the unsigned file was
        // never executed.
        string marker = Path.Combine(_folder, "ran");
        var exeApp = InstallChainTests.NewApp("Unsigned Tool");
        Directory.CreateDirectory(exeApp.DirPath);
        exeApp.FilePath = Path.Combine(exeApp.DirPath, "tool.exe");
        File.Copy(Script("tool.exe", $"touch '{marker}'"), exeApp.FilePath);

        // Install gives -1 for both refused cases here, the unsigned script and the zip without a
        // setup.exe.
        Assert.Equal(-1, new InstallerUtils().Install(exeApp));
        Assert.False(File.Exists(marker));

        var zipApp = InstallChainTests.NewApp("Zipped Tool");
        Directory.CreateDirectory(zipApp.DirPath);
        zipApp.FilePath = Path.Combine(zipApp.DirPath, "tool.zip");
        using (var zip = ZipFile.Open(zipApp.FilePath, ZipArchiveMode.Create))
            zip.CreateEntry("readme.txt");

        Assert.Equal(-1, new InstallerUtils().Install(zipApp));

        // Uninstalling a zip checks and runs the setup.exe inside it, not the archive.
        File.Delete(zipApp.FilePath);
        using (var zip = ZipFile.Open(zipApp.FilePath, ZipArchiveMode.Create))
            zip.CreateEntry("bin/setup.exe");
        Assert.Equal(-1, new InstallerUtils().UninstallZip(zipApp));
        // After UninstallZip, FilePath is the setup.exe path under the app folder, matching the
        // entry's place bin/setup.exe in the archive.
        Assert.Equal(Path.Combine(zipApp.DirPath, "bin", "setup.exe"), zipApp.FilePath);
        Directory.Delete(exeApp.DirPath, true);
        Directory.Delete(zipApp.DirPath, true);
    }

    [Fact]
    public void UninstallStringRunsTheRegisteredCommand()
    {
        string msiExec = Script("MsiExec.exe", "echo \"$@\" > \"$(dirname \"$0\")/args\"");
        string exitWith = Script("exit-with.sh", "exit \"$1\"");
        var installer = new InstallerUtils();

        // The fake MsiExec.exe writes its arguments to a file, and the next assert shows the
        // registered /I switch turned into /X with /quiet /norestart added; the 0 is the script's
        // exit code.
        Assert.Equal(0, installer.UninstallString($"\"{msiExec}\" /I{{6F9619FF-8B86-D011-B42D-00C04FC964FF}}"));
        Assert.Equal("/X{6F9619FF-8B86-D011-B42D-00C04FC964FF} /quiet /norestart", File.ReadAllText(Path.Combine(_folder, "args")).Trim());

        // Unquoted: the first word is the command, the rest its arguments, unless the path runs
        // to an ".exe" across spaces.
        Assert.Equal(3, installer.UninstallString(exitWith + " 3"));
        Directory.CreateDirectory(Path.Combine(_folder, "Tool Box"));
        // The path has a space before uninst.exe, so this passes only if the split keeps "Tool
        // Box/uninst.exe" whole and passes 5 on as the argument.
        Assert.Equal(5, installer.UninstallString(Script("Tool Box/uninst.exe", "exit \"$1\"") + " 5"));
    }

    [Fact]
    public void ManagedCommandGivesItsExitCodeAndIsKilledPastItsLimit()
    {
        // The number given to ProcessManager bounds how long the command may run; with 10 the
        // script ends on its own and its exit code 4 comes back.
        Assert.Equal(4, new ProcessManager(10).RunCommandManaged(Script("four.sh", "exit 4"), ""));

        string pidFile = Path.Combine(_folder, "pid");
        // exec makes sleep take over the shell's process, so the id written from $$ is the process
        // that has to be killed.
        string sleeper = Script("sleeper.sh", $"echo $$ > '{pidFile}'\nexec sleep 30");
        var watch = Stopwatch.StartNew();
        Assert.Equal(-1, new ProcessManager(1).RunCommandManaged(sleeper, ""));
        // Finishing well before the 30-second sleep shows the wait ended at the limit rather than
        // with the command.
        Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20));

        int pid = int.Parse(File.ReadAllText(pidFile));
        // GetProcessById throws ArgumentException when no process has that id, so the sleeper was
        // killed, not merely left running.
        Assert.Throws<ArgumentException>(() => Process.GetProcessById(pid));

        // A command that cannot start leaves no cleanup thread running behind it.
        var missing = new ProcessManager(10);
        Assert.ThrowsAny<Exception>(() => missing.RunCommandManaged(Path.Combine(_folder, "missing.exe"), ""));
        // The field is private, so reflection reads it; the test needs it to hold a Thread even
        // though the command never started.
        var cleanup = (Thread)typeof(ProcessManager).GetField("cleanupThread", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(missing)!;
        Assert.False(cleanup.IsAlive);
    }

    public void Dispose() => Directory.Delete(_folder, true);
}
