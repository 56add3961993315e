using Calabash.Common;
using System;
using System.Collections.Generic;

namespace Calabash.App.Common
{
    /// <summary>
    /// The process's "--key=value" arguments, looked up by "--key".
    /// </summary>
    public class AppCommandLineArgs : IAppCommandLineArgs
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public AppCommandLineArgs()
        {
            foreach (var arg in Environment.GetCommandLineArgs())
            {
                int split_index = arg.IndexOf('=');
                if (arg.StartsWith("--") && split_index > 0)
                {
                    values[arg.Substring(0, split_index)] = arg.Substring(split_index + 1);
                }
            }
        }

        public bool TryGetValue(string key, out string value)
        {
            return values.TryGetValue(key, out value);
        }
    }
}
