/*
 * Configures NLog once at construction to send every level from every logger to a daily log file
 * and to the console, then hands out named loggers. The configuration is assigned to the global
 * LogManager, so it covers all NLog loggers in the process.
 */
using Calabash.Common;
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;

namespace Calabash.App.Common
{
    class LoggerProvider : ILoggerProvider
    {
        private readonly string logger_path;
        private readonly ConcurrentDictionary<string, ILogger> loggers = new ConcurrentDictionary<string, ILogger>();

        public LoggerProvider(IAppConfigure appConfigure)
        {
            this.logger_path = appConfigure.ApplicationDataPath;
            Initialize();
        }

        private void Initialize()
        {
            LoggingConfiguration config = new LoggingConfiguration();

            // Logs go to a logs folder under the application data path from IAppConfigure.
            string logFilePath = Path.Combine(logger_path, "logs");

            var fileTarget = new FileTarget();
            fileTarget.FileName = Path.Combine(logFilePath, "${date:format=yyyy-MM-dd}.log");
            // Starts a new file each day; within a day a file is archived once it passes 10 MB
            // (10,485,760 bytes), with numbered archives and at most 50 kept.
            fileTarget.ArchiveEvery = FileArchivePeriod.Day;
            fileTarget.ArchiveNumbering = ArchiveNumberingMode.Rolling;
            fileTarget.ArchiveFileName = Path.Combine(logFilePath, "${date:format=yyyy-MM-dd}_{#}.log");
            fileTarget.MaxArchiveFiles = 50;
            fileTarget.ArchiveAboveSize = 1024 * 1024 * 10;
            fileTarget.Encoding = Encoding.UTF8;
            fileTarget.Layout = new SimpleLayout("" +
                                                 @"${date:format=yyyy-MM-dd HH\:mm\:ss} " +
                                                 @"${level:uppercase=true} " +
                                                 @"${logger} - " +
                                                 @"${message} " +
                                                 @"${exception} ${all-event-properties}");

            config.AddTarget("file", fileTarget);

            var consoleTarget = new ConsoleTarget();
            // The console reuses the file layout, so both targets print identical lines.
            consoleTarget.Layout = fileTarget.Layout;
            config.AddTarget("console", consoleTarget);

            LogManager.Configuration = config;

            config.AddRuleForAllLevels("file", "*");
            config.AddRuleForAllLevels("console", "*");
        }

        ILogger ILoggerProvider.GetLogger(string logName)
        {
            // A null or empty name returns null instead of a logger.
            if (string.IsNullOrEmpty(logName))
            {
                return null;
            }
            // Names are trimmed before lookup, so " app " and "app" share one cached Logger, and
            // GetOrAdd keeps one stored instance per name even under concurrent calls.
            return loggers.GetOrAdd(logName.Trim(), key => { return new Logger(LogManager.GetLogger(key)); });
        }
    }
}
