using Calabash.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calabash.App.Common
{
    /// <summary>
    /// Delivers each message, on the publishing thread, to the handlers subscribed for exactly its
    /// type: higher priority first, equal priorities in subscription order.
    /// </summary>
    [Inject(LifetimeType.Singleton)]
    class MessageBus : IMessageBus
    {
        private readonly Dictionary<Type, List<KeyValuePair<int, Delegate>>> handlers = new Dictionary<Type, List<KeyValuePair<int, Delegate>>>();

        public void Subscre<T>(Action<T> handler, int priority)
        {
            lock (handlers)
            {
                if (!handlers.TryGetValue(typeof(T), out var list))
                {
                    list = new List<KeyValuePair<int, Delegate>>();
                    handlers.Add(typeof(T), list);
                }
                list.Add(new KeyValuePair<int, Delegate>(priority, handler));
            }
        }

        public void Publish<T>(T message)
        {
            List<Action<T>> targets;
            // The handlers run outside the lock, so a handler may subscribe or publish in turn.
            lock (handlers)
            {
                if (!handlers.TryGetValue(typeof(T), out var list))
                {
                    return;
                }
                targets = list.OrderByDescending(p => p.Key).Select(p => (Action<T>)p.Value).ToList();
            }
            foreach (var handler in targets)
            {
                handler(message);
            }
        }
    }
}
