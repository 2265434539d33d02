/*
 * Runs delegates under a monitor that each instance owns privately. The lock is released if the
 * delegate throws, and nested Locked calls on the same thread do not deadlock.
 */
using System;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
    public class Lock
    {
        private readonly object _lock = new object();

        public Lock()
        {
        }

        public void Locked(Action action)
        {
            lock (_lock)
            {
                action.Invoke();
            }
        }

        public T Locked<T>(Func<T> func)
        {
            lock (_lock)
            {
                return func.Invoke();
            }
        }
    }
}
