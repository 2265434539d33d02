/*
 * Publish/subscribe hub keyed by message type, with a shared default instance created on first
 * use. Handlers are stored per type as untyped delegates. Publish copies the matching handlers
 * under the lock and then calls them outside it, in the order they subscribed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrotia.Spotlight.Bootstrapper.Services.Messaging
{
    public class MessagingService : IMessagingService
    {
        private static IMessagingService _default;

        [DryIocAttributes.ExportEx(typeof(IMessagingService), DryIocAttributes.IfAlreadyExported.AppendNotKeyed)]
        public static IMessagingService Default
        {
            get
            {
                return _default ?? (_default = new MessagingService());
            }
            internal set { _default = value; }
        }

        private readonly object _subscribersLock = new object();
        private readonly Dictionary<Type, List<object>> _subscribers = new Dictionary<Type, List<object>>();


        public void Subscribe<TMessage>(Action<TMessage> action)
            where TMessage : Message
        {
            lock (_subscribersLock)
            {
                List<object> result;
                if (_subscribers.TryGetValue(typeof(TMessage), out result))
                {
                    // Duplicates are kept, so a handler subscribed twice is called twice per
                    // publish.
                    result.Add(action);
                }
                else
                {
                    _subscribers[typeof(TMessage)] = new List<object> { action };
                }
            }
        }

        public void Publish<TMessage>(TMessage message) where TMessage : Message
        {
            var actions = new List<Action<TMessage>>();

            lock (_subscribersLock)
            {
                List<object> result;
                // The key is the compile-time type argument, so a MainWindowMoved published as
                // Message reaches only Message subscribers.
                if (_subscribers.TryGetValue(typeof(TMessage), out result))
                {
                    actions.AddRange(result.Cast<Action<TMessage>>());
                }
            }
            // Calling outside the lock lets handlers subscribe without blocking. A throwing
            // handler stops the rest and propagates out of Publish.
            foreach (var action in actions)
            {
                action(message);
            }
        }
    }
}
