/*
 * Declares what script code can call to exchange messages with a broker, manage resource
 * subscriptions by host and path, register callbacks, and read user, product and log data.
 */
using System;

namespace Dalrotia.OE.UiCore
{
    public interface IScriptingCommandHandlerWithMessageBroker :IScriptingCommandHandler
    {
        event EventHandler UiLoaded;
        bool SendMessage(string message);
        bool SubscribeForResource(string host, string path);
        void RegisterSubscriptionCallback(object callback);
        void RegisterSendMessageCallback(object callback);
        bool RemoveSubscription(string host, string resourcePath);
        bool ClearSubscriptions();
        string GetUserSid();
        void Log(string logLevel, string message);
        string GetProductName();
    }
}
