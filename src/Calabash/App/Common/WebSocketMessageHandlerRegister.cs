/*
 * Keeps WebSocket message handlers by business key. The Inject attribute marks it Singleton, so
 * BuilderHelper registers one shared instance under both of its interfaces.
 */
using Calabash.Common;
using System;
using System.Collections.Generic;

namespace Calabash.App.Common
{
    /// <summary>
    /// WebSocket POST OR RESPONSE 注册管理类
    /// </summary>
    [Inject(LifetimeType.Singleton, null)]
    class WebSocketMessageHandlerRegister : IWebSocketMessageHandlerRegister, IWebSocketBusinessKeyProvider
    {
        private Dictionary<string, IWebSocketMessageHandler> handklers = new  Dictionary<string, IWebSocketMessageHandler>();

        /// <summary>
        /// Exposes the same dictionary through a read-only interface, so later registrations show
        /// up here.
        /// </summary>
        public IReadOnlyDictionary<string, IWebSocketMessageHandler> Handklers { get => handklers; }

        public event EventHandler HandklerListChanged;

        public bool Register(string business_key, IWebSocketMessageHandler handler)
        {
            // TryAdd leaves an existing handler in place: a duplicate key returns false and raises
            // no event, and a null key throws.
            if (handklers.TryAdd(business_key, handler))
            {
                if (HandklerListChanged != null)
                {
                    HandklerListChanged(this, EventArgs.Empty);
                }
                return true;
            }
            return false;
        }
    }
}
