using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Collections.Generic;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using NLog;

/// <summary>
/// Runs one installer command under a time limit and tracks it in activeProcesses; on timeout the
/// tracked processes are killed along with their process trees.
/// </summary>
class ProcessManager
{
	private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
	// Import the CreateProcess API
	[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
	static extern bool CreateProcess(
		string lpApplicationName,
		StringBuilder lpCommandLine,
		IntPtr lpProcessAttributes,
		IntPtr lpThreadAttributes,
		bool bInheritHandles,
		uint dwCreationFlags,
		IntPtr lpEnvironment,
		string lpCurrentDirectory,
		ref STARTUPINFO lpStartupInfo,
		out PROCESS_INFORMATION lpProcessInformation);
	private int timeoutSeconds;
	/// <summary>
	/// activeProcesses holds PIDs still running; RemoveExitedProcesses moves a PID to
	/// inactiveProcesses once it is gone, so a later child can still be matched to a parent that
	/// already exited.
	/// </summary>
	private HashSet<int> activeProcesses = new HashSet<int>();
	private HashSet<int> inactiveProcesses = new HashSet<int>();
	private object lockObj = new object();
	private ManualResetEvent allProcessesExited = new ManualResetEvent(false);
	private bool running = true;
	private ManagementEventWatcher? creationWatcher;
	private ManagementEventWatcher? deletionWatcher;
	private Thread cleanupThread;
	private int rootParentProcessId; // Track the root parent process ID

	public ProcessManager(int timeoutSeconds)
	{
		this.timeoutSeconds = timeoutSeconds; // Timeout set
		// Treated as the root parent by IsChildOrDescendantProcess, so processes started directly
		// by this application count as descendants.
		rootParentProcessId = Process.GetCurrentProcess().Id; // Store the current process ID as root parent
	}

	public int RunCommandManaged(string fileName, string commandArgs, string? workingDirectory = null)
	{
		// The cleanup thread is created on every call, and running is never set back to true, so a
		// second call on the same instance has its cleanup loop exit after one pass.
		cleanupThread = new Thread(PeriodicCleanup);
		cleanupThread.Start();

		int exitCode = -1;

		using var process = new Process()
		{
			StartInfo = new ProcessStartInfo
			{
				FileName = fileName,
				Arguments = commandArgs,
				UseShellExecute = false,
				CreateNoWindow = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				WorkingDirectory = string.IsNullOrEmpty(workingDirectory) ? "" : workingDirectory
			}
		};

		try
		{
			process.Start();
		}
		catch
		{
			// The cleanup loop is stopped before the error goes on, or its thread would keep the
			// application from exiting.
			running = false;
			cleanupThread.Join();
			throw;
		}
		// Both streams are drained asynchronously before waiting; if the child fills a redirected
		// pipe nobody reads, it blocks and the wait would run into the timeout.
		Task<string> outputTask = process.StandardOutput.ReadToEndAsync();
		Task<string> errorTask = process.StandardError.ReadToEndAsync();
		int pid = process.Id;

		if (pid == -1)
		{
			Logger.Error("Failed to start the process.");
			exitCode = -1;
		}
		else
		{
			lock (lockObj) { activeProcesses.Add(pid); }
			Logger.Trace($"Started process (PID: {pid}).");

			Logger.Trace($"Waiting for ALL processes to exit (Timeout: {timeoutSeconds} seconds)");

			// Wait for the process to complete or timeout
			if (process.WaitForExit(timeoutSeconds * 1000)) // Timeout milliseconds
			{
				// Safe to block on Result here because the process has exited and its pipes are
				// closing.
				string output = outputTask.Result;
				string error = errorTask.Result;
				exitCode = process.ExitCode;

				Logger.Info($"Process exited with code: {exitCode}");

				if (!string.IsNullOrWhiteSpace(output))
					Logger.Info($"Output: {output}");

				if (!string.IsNullOrWhiteSpace(error))
					Logger.Warn($"Error: {error}");
			}
			else
			{
				Logger.Error("Timeout reached! Forcefully terminating all remaining processes...");
				// Kill takes lockObj and kills each tracked PID with its whole process tree, then
				// clears the set.
				Kill();
				exitCode = -1; // Timeout, considered an error
			}
		}

		// The cleanup loop checks this flag only between its 2-second sleeps, so Join can wait up
		// to about 2 seconds.
		running = false;

		cleanupThread.Join();

		CleanupWatchers();
		Logger.Trace("All processes and child processes have exited.");

		return exitCode;
	}

	// Check if any process is the root process or a direct child of the root parent process
	private bool IsChildOrDescendantProcess(int parentProcessId)
	{
		// Check if the process is the root parent process
		if (parentProcessId == rootParentProcessId)
		{
			return true; // The root process is allowed
		}

		// Check if the process is a child of any active process
		lock (lockObj)
		{
			// A parent that already exited still matches through inactiveProcesses, so
			// grandchildren stay attributed to the tree.
			return activeProcesses.Contains(parentProcessId) || inactiveProcesses.Contains(parentProcessId);
		}
	}

	// Start a new process
	private int StartNewProcessWin32(string processName, string? workingDirectory = null)
	{
		// Prepare the STARTUPINFO structure
		STARTUPINFO startupInfo = new STARTUPINFO();
		// CreateProcess requires cb to hold the structure size.
		startupInfo.cb = (uint)Marshal.SizeOf(startupInfo);

		// Prepare the PROCESS_INFORMATION structure
		PROCESS_INFORMATION processInfo;

		StringBuilder cmd = new StringBuilder(processName);
		Logger.Trace($"Starting command p{cmd}]");

		// Call CreateProcess
		if (CreateProcess(null, cmd, IntPtr.Zero, IntPtr.Zero, true, 0, IntPtr.Zero, workingDirectory, ref startupInfo, out processInfo))
		{
			return (int)processInfo.dwProcessId;
		}
		else
		{
			Logger.Error("Error starting process: " + Marshal.GetLastWin32Error().ToString());
			return -1;
		}
	}

	// Periodically clean up the list of processes
	private void PeriodicCleanup()
	{
		while (running)
		{
			Thread.Sleep(2000);
			RemoveExitedProcesses();
			CheckIfAllProcessesExited();
		}
	}

	// Remove exited processes from the list
	private void RemoveExitedProcesses()
	{
		lock (lockObj)
		{
			List<int> exitedPIDs = new List<int>();

			// Removal is deferred to a second loop because a HashSet must not change while it is
			// being enumerated.
			foreach (int pid in activeProcesses)
			{
				if (!ProcessExists(pid))
				{
					Logger.Trace($"Detected manually: Process exited (PID {pid})");
					exitedPIDs.Add(pid);
				}
			}

			foreach (int pid in exitedPIDs)
			{
				activeProcesses.Remove(pid);
				inactiveProcesses.Add(pid);
			}
		}
	}

	// Check if a process exists in the system
	private bool ProcessExists(int processId)
	{
		try
		{
			Process.GetProcessById(processId);
			return true; // The process exists
		}
		catch (ArgumentException)
		{
			return false; // The process does not exist
		}
	}

	// Check if all processes have exited
	private void CheckIfAllProcessesExited()
	{
		lock (lockObj)
		{
			if (activeProcesses.Count == 0)
			{
				Logger.Trace("All tracked processes exited. Stopping monitoring.");
				// Runs under lockObj, so watcher disposal cannot interleave with Kill doing the
				// same.
				CleanupWatchers();
				allProcessesExited.Set();
			}
		}
	}

	// Terminate all processes
	public void Kill()
	{
		lock (lockObj)
		{
			Logger.Error("Kill() invoked: Terminating all tracked processes...");
			// Iterates over a copy so the set can be cleared afterwards without breaking
			// enumeration.
			foreach (int pid in new List<int>(activeProcesses))
			{
				try
				{
					Process process = Process.GetProcessById(pid);
					process.Kill(entireProcessTree: true); // Terminate process tree
					Logger.Debug($"Killed process (PID: {pid})");
				}
				catch (Exception ex)
				{
					Logger.Error($"Failed to kill process {pid}: {ex.Message}");
				}
			}
			activeProcesses.Clear();
			CleanupWatchers();
			allProcessesExited.Set();
		}
	}

	// Clean up WMI listeners
	private void CleanupWatchers()
	{
		// Each watcher is nulled after disposal, so repeated calls from Kill, the cleanup loop and
		// RunCommandManaged do nothing.
		if (creationWatcher != null)
		{
			creationWatcher.Stop();
			creationWatcher.Dispose();
			creationWatcher = null;
			Logger.Trace("Creation watcher disposed.");
		}
		if (deletionWatcher != null)
		{
			deletionWatcher.Stop();
			deletionWatcher.Dispose();
			deletionWatcher = null;
			Logger.Trace("Deletion watcher disposed.");
		}
	}


	// Define PROCESS_INFORMATION structure
	[StructLayout(LayoutKind.Sequential)]
	private struct PROCESS_INFORMATION
	{
		public IntPtr hProcess;
		public IntPtr hThread;
		public uint dwProcessId;
		public uint dwThreadId;
	}

	// Define STARTUPINFO structure
	[StructLayout(LayoutKind.Sequential)]
	private struct STARTUPINFO
	{
		public uint cb;
		public string lpReserved;
		public string lpDesktop;
		public string lpTitle;
		public uint dwX;
		public uint dwY;
		public uint dwXSize;
		public uint dwYSize;
		public uint dwXCountChars;
		public uint dwYCountChars;
		public uint dwFillAttribute;
		public uint dwFlags;
		public ushort wShowWindow;
		public ushort cbReserved2;
		public IntPtr lpReserved2;
		public IntPtr hStdInput;
		public IntPtr hStdOutput;
		public IntPtr hStdError;
	}

}
