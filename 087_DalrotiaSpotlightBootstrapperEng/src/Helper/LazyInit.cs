/*
 * Thread-safe lazy value: on first access of Value the factory runs under a lock, and later reads
 * skip the lock.
 */
using System;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
    public sealed class LazyInit<T>
    {
        private readonly Func<T> _factory;
        /// <summary>
        /// Volatile so a thread reading outside the lock sees a fully built wrapper. The wrapper,
        /// not the value, marks that the value is ready, so a null or default result is cached
        /// instead of calling the factory again.
        /// </summary>
        private volatile ValueWrapper _value;
        private readonly object _locker = new object();

        public LazyInit(Func<T> factory)
        {
            _factory = factory;
        }

        public T Value
        {
            get
            {
                var wrapper = _value;
                if (wrapper != null)
                {
                    return wrapper.Value;
                }

                lock (_locker)
                {
                    wrapper = _value;
                    if (wrapper != null)
                    {
                        return wrapper.Value;
                    }

                    // If the factory throws, _value stays null and the next access calls the
                    // factory again.
                    var value = _factory();
                    _value = new ValueWrapper(value);
                    return _value.Value;
                }
            }
        }

        private sealed class ValueWrapper
        {
            public ValueWrapper(T value)
            {
                Value = value;
            }

            public T Value { get; }
        }
    }
}
