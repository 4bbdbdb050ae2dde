/*
 * Main calls SingleInstanceManager.EnsureSingleInstance, sets the console log level from the
 * arguments, then shows the main window and runs a dispatcher message loop on this STA thread
 * until the loop is shut down. Any exception from setup or the loop is logged as fatal and turns
 * the exit code into -1. SingleInstanceManager.Release runs after the try block whether or not an
 * exception was caught.
 */
using System;
using System.Linq;
using System.Management;
using System.Text.Json;
using System.Windows;
using System.Windows.Threading;
using NLog;
using UIApplication.Models.Installer;
using UIApplication.Models.BrarozoLogger;
using UIApplication.Models.Utils;

namespace UIApplication;

class Program
{
	private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
	private static Dispatcher BootstrapperDispatcher;

	private static void InitializeInstaller()
	{
		Logger.Info("Initializing BRAROZO Installer");

		// Stored so that InvokeShutdown, called from other classes, can stop this same loop.
		BootstrapperDispatcher = Dispatcher.CurrentDispatcher;

		// Create an instance of the main application
		var mainWindow = new MainWindow();
		// Shutting down the dispatcher makes Dispatcher.Run return, so Main goes on to log closing
		// and release.
		mainWindow.Closed += (sender, e) => BootstrapperDispatcher.InvokeShutdown();
		mainWindow.DataContext = mainWindow;

		// Display the main window
		mainWindow.Show();

		// Run the application with a message loop
		Dispatcher.Run();
	}

	private static void ConfigureLogger(string[] args)
	{
		string? logLevel = args.FirstOrDefault(arg => arg.StartsWith("--log-level=", StringComparison.OrdinalIgnoreCase));
		BRAROZOLogLevel consoleLogLevel = BRAROZOLogLevel.Info;

		// For example "--log-level=debug" splits to "debug" and parses case-insensitively; a
		// missing, empty or unknown value keeps Info.
		if (logLevel != null && Enum.TryParse(logLevel.Split('=')[1], true, out BRAROZOLogLevel parsedLogLevel))
		{
			consoleLogLevel = parsedLogLevel;
		}

		BrarozoLoggerConfig.ConfigureNLog(consoleLogLevel);
	}

	/// <summary>
	///  The main entry point for the application.
	/// </summary>
	[STAThread]
	private static int Main(string[] args)
	{
		SingleInstanceManager.EnsureSingleInstance();

		int exitCode = 0;

		try
		{
			ConfigureLogger(args);
			InitializeInstaller();
		}
		catch (Exception e)
		{
			Logger.Fatal($"Exception caught in main method {e}");
			exitCode = -1;
		}

		Logger.Info("Closing BRAROZO Installer");
		SingleInstanceManager.Release();
		return exitCode;
	}

	public static void InvokeShutdown()
	{
		// A call made before InitializeInstaller has stored the dispatcher does nothing.
		if (BootstrapperDispatcher != null)
		{
			BootstrapperDispatcher.InvokeShutdown();
		}
	}
}
