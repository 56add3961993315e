using System;
using System.Collections.Generic;

namespace Calabash.Common
{
    public interface IWebSocketMessageHandler
    {
    }

    public interface IWebSocketMessageHandlerRegister
    {
        bool Register(string business_key, IWebSocketMessageHandler handler);
    }

    public interface IWebSocketBusinessKeyProvider
    {
        IReadOnlyDictionary<string, IWebSocketMessageHandler> Handklers { get; }
        event EventHandler HandklerListChanged;
    }
}
