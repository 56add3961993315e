using System;

namespace Calabash.Common.Messages
{
    /// <summary>
    /// Published once the application has subscribed its handlers, before the components load.
    /// </summary>
    public class AppStarting
    {
    }

    public class ComponetInitializeCompleted
    {
    }

    public class ComponetInitializeError
    {
        public string ComponentName { get; set; }
        public Exception Error { get; set; }
    }
}
