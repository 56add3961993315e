using Calabash.Common;

namespace Calabash.App.Common
{
    public class AppConfigure : IAppConfigure
    {
        private readonly int listener_port;

        public AppConfigure(int listener_port, string app_data_path)
        {
            this.listener_port = listener_port;
            ApplicationDataPath = app_data_path;
        }

        public string ApplicationDataPath { get; }
    }
}
