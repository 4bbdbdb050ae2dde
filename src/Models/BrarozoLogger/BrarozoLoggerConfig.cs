/*
 * Sets up, switches off and removes the installer's NLog file logging. ConfigureNLog replaces the
 * whole NLog configuration with one file target and one rule. DisableNLog drops the rules of the
 * active configuration, and DeleteLogFiles removes the log file. All three use the same fixed path
 * in the all-users Documents folder.
 */
using System.IO;
using UIApplication.Models.Utils;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace UIApplication.Models.BrarozoLogger
{
    internal class BrarozoLoggerConfig
    {
        private static string LogFileName = "BRAROZOInstaller.log";
        private static string LogFilePath = System.IO.Path.Combine(FSUtils.GetPublicDocumentDir(), LogFileName);

        public static void ConfigureNLog(BRAROZOLogLevel logLevel)
        {
            LoggingConfiguration config = new LoggingConfiguration();

            FileTarget fileTarget = new FileTarget("LoggerFile")
            {
                FileName = LogFilePath,
                Layout = "${longdate} | ${level: uppercase = true} | ${callsite} | ${message}"
            };

            config.AddTarget(fileTarget);

            // Any BRAROZOLogLevel value not listed in the switch keeps Info.
            LogLevel currLogLevel = LogLevel.Info;
            switch (logLevel)
            {
                case BRAROZOLogLevel.Info:
                    currLogLevel = LogLevel.Info;
                    break;
                case BRAROZOLogLevel.Debug:
                    currLogLevel = LogLevel.Debug;
                    break;
                case BRAROZOLogLevel.Trace:
                    currLogLevel = LogLevel.Trace;
                    break;
            }

            // One rule covers every logger name ("*") from the chosen level up to Fatal; with
            // Debug chosen, Debug through Fatal are written and Trace is dropped.
            config.AddRule(currLogLevel, LogLevel.Fatal, fileTarget, "*");

            LogManager.Configuration = config;
        }

        public static void DisableNLog()
        {
            LogManager.Configuration.LoggingRules.Clear();
            // Loggers created earlier keep using their old rules until this call applies the
            // emptied rule set to them.
            LogManager.ReconfigExistingLoggers();
        }

        public static void DeleteLogFiles()
        {
            if (File.Exists(LogFilePath)) {
                File.Delete(LogFilePath);
            }
        }
    }
}
