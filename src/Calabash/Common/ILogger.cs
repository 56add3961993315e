namespace Calabash.Common
{
    public interface ILogger
    {
        void Debug(string message, params object[] args);
        void Info(string message, params object[] args);
        void Warn(string message, params object[] args);
        void Error(string message, params object[] args);
        void Trace(string message, params object[] args);
    }

    public interface ILoggerProvider
    {
        ILogger GetLogger(string logName);
    }
}
