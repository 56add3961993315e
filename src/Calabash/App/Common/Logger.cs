/*
 * Wraps an NLog logger behind the application's ILogger interface, passing each message and its
 * format arguments to the NLog method of the same level. Instances are created and cached by
 * LoggerProvider.
 */
using Calabash.Common;
using NLog;
using System.Collections.Concurrent;

namespace Calabash.App.Common
{
    class Logger : ILogger
    {
        private readonly NLog.ILogger _logger;
        internal Logger(NLog.ILogger logger)
        {
            this._logger = logger;
        }

        void ILogger.Debug(string message, params object[] args)
        {
            this._logger.Debug(message, args);
        }

        void ILogger.Error(string message, params object[] args)
        {
            this._logger.Error(message, args);
        }

        void ILogger.Info(string message, params object[] args)
        {
            this._logger.Info(message, args);
        }

        void ILogger.Trace(string message, params object[] args)
        {
            this._logger.Trace(message, args);
        }

        void ILogger.Warn(string message, params object[] args)
        {
            this._logger.Warn(message, args);
        }
    }
}
