// The message bus the view models send and register through (Messenger.Default; missing from the first commit).
// Recipients are held through Messages.cs's WeakAction<T>, so a registration does not keep its recipient alive.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrotia.GameBooster.UI.Common
{
    public class Messenger
    {
        public static Messenger Default { get; } = new Messenger();

        private readonly Dictionary<Type, List<WeakAction>> _recipients = new Dictionary<Type, List<WeakAction>>();

        public void Register<TMessage>(object recipient, Action<TMessage> action)
        {
            lock (_recipients)
            {
                if (!_recipients.TryGetValue(typeof(TMessage), out var list))
                    _recipients[typeof(TMessage)] = list = new List<WeakAction>();
                list.Add(new WeakAction<TMessage>(recipient, action));
            }
        }

        /// <summary>Delivers the message to every live recipient registered for its type.</summary>
        public void Send<TMessage>(TMessage message)
        {
            List<WeakAction> targets;
            lock (_recipients)
            {
                if (!_recipients.TryGetValue(typeof(TMessage), out var list)) return;
                list.RemoveAll(a => !a.IsAlive);
                targets = list.ToList();
            }
            foreach (var action in targets.OfType<IExecuteWithObject>())
                action.ExecuteWithObject(message);
        }
    }
}
