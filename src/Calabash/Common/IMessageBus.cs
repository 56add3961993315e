using System;

namespace Calabash.Common
{
    public interface IMessageBus
    {
        /// <summary>
        /// Handlers of a message type run in order of priority, highest first.
        /// </summary>
        void Subscre<T>(Action<T> handler, int priority);
        void Publish<T>(T message);
    }

    public interface IComponentManger
    {
        /// <summary>
        /// Raised with the number of components and how many of them are initialized.
        /// </summary>
        event Action<int, int> OnProgress;
        event Action<string> OnMessage;
        void Initialize();
        void ShutDown();
    }
}
