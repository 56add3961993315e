namespace Calabash.Common
{
    public interface IAppConfigure
    {
        string ApplicationDataPath { get; }
    }

    public interface IAppCommandLineArgs
    {
        /// <summary>
        /// Looks up a "--key=value" argument by its key, dashes included.
        /// </summary>
        bool TryGetValue(string key, out string value);
    }

    public interface IApplicationHostConfigure
    {
        string AppId { get; }
        string ApplicationMutexName { get; }
    }

    public interface IStartupController
    {
        void Abort(string error_msg, string title);
        void Message(string msg);
        void Process(int value);
    }
}
