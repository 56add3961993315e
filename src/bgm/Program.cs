using Calabash.App.Common;
using Calabash.Common;
using System;
using System.Threading;

namespace bgm
{
    /// <summary>
    /// The start: one bgm at a time, hosted by the framework on a free local port.
    /// </summary>
    class Program : AppHost<Startup>
    {
        private Program(IApplicationHostConfigure configure, IStartupController startupController, string[] environment_path, string[] assemblies, int listener_port)
            : base(configure, startupController, environment_path, assemblies, listener_port)
        {
        }

        /// <summary>
        /// A second start only signals the running bgm, which then shows its main window.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            var configure = new HostConfigure();
            using (var mutex = new Mutex(true, configure.ApplicationMutexName, out bool created_new))
            {
                if (!created_new)
                {
                    if (EventWaitHandle.TryOpenExisting($"{configure.ApplicationMutexName}.ShowMainWindow", out var show_event))
                    {
                        show_event.Set();
                        show_event.Dispose();
                    }
                    return;
                }

                new Program(configure, new StartupController(), new string[0], new string[0], FreePort.FindNextAvailableTCPPort(18080)).Run(args);
            }
        }
    }

    /// <summary>
    /// Logs go under %APPDATA%\bgm\logs.
    /// </summary>
    class HostConfigure : IApplicationHostConfigure
    {
        public string AppId { get => "bgm"; }
        public string ApplicationMutexName { get => "bgm.ApplicationMutex.6E0B7F3C"; }
    }
}
