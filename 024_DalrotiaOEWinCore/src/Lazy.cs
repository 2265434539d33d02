/*
 * Creates a value on the first read of Value by running the given factory. Double-checked locking
 * means concurrent first reads run the factory only once, and later reads return the stored value
 * without locking.
 */
using System;

namespace Dalrotia.OE.WinCore
{
    public sealed class Lazy<T>
    {
        private readonly object padlock = new object();
        private readonly Func<T> createValue;
        private bool isValueCreated;
        private T value;

        public Lazy(Func<T> createValue)
        {
            if (createValue == null)
                throw new ArgumentNullException("createValue");
            this.createValue = createValue;
        }

        public T Value
        {
            get
            {
                if (!isValueCreated)
                {
                    lock (padlock)
                    {
                        // Checked again under the lock because another thread may have created the
                        // value while this one waited; if createValue throws, the flag stays false
                        // and the next read tries again.
                        if (!isValueCreated)
                        {
                            this.value = createValue();
                            this.isValueCreated = true;
                        }
                    }
                }
                return value;
            }
        }

        public bool IsValueCreated
        {
            get
            {
                lock (padlock)
                {
                    return this.isValueCreated;
                }
            }
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
