using Calabash.Common;
using Calabash.Common.Messages;
using Calabash.UI;
using System;
using System.Linq;

namespace Calabash.App.Common
{
    /// <summary>
    /// Initializes the registered modules one after another by loading their resources, and
    /// reports the outcome on the message bus.
    /// </summary>
    [Inject(LifetimeType.Singleton)]
    class ComponentManager : IComponentManger
    {
        private readonly ICalabashServiceProvider serviceProvider;
        private readonly IMessageBus messageBus;

        public event Action<int, int> OnProgress;
        public event Action<string> OnMessage;

        public ComponentManager(ICalabashServiceProvider serviceProvider, IMessageBus messageBus)
        {
            this.serviceProvider = serviceProvider;
            this.messageBus = messageBus;
        }

        /// <summary>
        /// The first module that fails ends the initialization: ComponetInitializeError is
        /// published instead of ComponetInitializeCompleted.
        /// </summary>
        public void Initialize()
        {
            var modules = serviceProvider.GetServices<ICalabashModule>().ToList();
            int completed = 0;
            foreach (var module in modules)
            {
                try
                {
                    module.Resources.ToList();
                }
                catch (Exception ex)
                {
                    messageBus.Publish(new ComponetInitializeError { ComponentName = module.Name, Error = ex });
                    return;
                }
                completed++;
                OnMessage?.Invoke(module.Name);
                OnProgress?.Invoke(modules.Count, completed);
            }
            messageBus.Publish(new ComponetInitializeCompleted());
        }

        public void ShutDown()
        {
            OnProgress = null;
            OnMessage = null;
        }
    }
}
