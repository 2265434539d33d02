/*
 * Wraps an IIndexedDataProvider's table. The constructor keeps the provider's current table as
 * ConsumerPropertiesTable and installs itself as the provider's table, so later access through the
 * provider passes through this object. Reads fetch from the stored table, and an attached get
 * handler's result replaces the value. Writes let a before-change handler replace the value, store
 * it in the stored table, then report the old and re-read values to changed handlers. The
 * constructor must read IndexedTable before overwriting it, or the original table would be lost.
 */
namespace Dalrotia.GameBooster.Infrastructure.Common
{
    public sealed class IndexedPropertyChangeProvider : IIndexedPropertyChangeProvider
    {
        public IndexedPropertyChangeProvider(IIndexedDataProvider provider)
        {
            _this.ConsumerPropertiesTable = provider.IndexedTable;
            provider.IndexedTable = this;
        }

        #region IIndexed Members

        public object this[object key]
        {
            get { return getValue(key); }
            set { setValue(key, value); }
        }

        public IndexedSetterResult SetValue(object key, object value)
        {
            return setValue(key, value);
        }

        public object GetValue(object key)
        {
            return getValue(key);
        }

        public T GetValue<T>(object key)
        {
            return this.getValue<T>(key);
        }

        event GetIndexedPropertyEventHandler m_onGetIndexedProperty;
        event BeforeIndexedPropertyChangedHandler m_onBeforeIndexedPropertyChanged;
        event IndexedPropertyChangedEventHandler m_onIndexedPropertyChanged;

        event BeforeIndexedPropertyChangedHandler IIndexedPropertyChangeProvider.OnBeforeIndexedPropertyChanged
        {
            add { m_onBeforeIndexedPropertyChanged += value; }
            remove { m_onBeforeIndexedPropertyChanged -= value; }
        }

        event GetIndexedPropertyEventHandler IIndexedPropertyChangeProvider.OnGetIndexedProperty
        {
            add { m_onGetIndexedProperty += value; }
            remove { m_onGetIndexedProperty -= value; }
        }

        event IndexedPropertyChangedEventHandler IIndexedPropertyChangeProvider.OnIndexedPropertyChanged
        {
            add { m_onIndexedPropertyChanged += value; }
            remove { m_onIndexedPropertyChanged -= value; }
        }

        private object getValue(object key)
        {
            var val = _this.ConsumerPropertiesTable.GetValue(key);
            if (m_onGetIndexedProperty != null)
            {
                // With several handlers attached, the multicast call returns only the last
                // handler's result.
                return m_onGetIndexedProperty(key, val);
            }
            return val;
        }
        private T getValue<T>(object key)
        {
            var val = _this.ConsumerPropertiesTable.GetValue<T>(key);
            if (m_onGetIndexedProperty != null)
            {
                // The handler's result is cast back to T, so a handler returning another type
                // causes InvalidCastException.
                return (T)m_onGetIndexedProperty(key, val);
            }
            return val;
        }

        private IndexedSetterResult setValue(object key, object value)
        {
            IndexedSetterResult result = null;
            // The old value comes straight from the stored table, so the get handler never alters
            // what the change handlers see.
            var oldValue = _this.ConsumerPropertiesTable.GetValue(key);
            if (m_onBeforeIndexedPropertyChanged != null)
            {
                // The before-change handler's return value is what gets stored; returning oldValue
                // makes the write equal to the current value, so the table skips it.
                result = _this.ConsumerPropertiesTable.SetValue(key,
                    m_onBeforeIndexedPropertyChanged(key, oldValue, value));
            }
            else
            {
                result = _this.ConsumerPropertiesTable.SetValue(key, value);
            }
            if (m_onIndexedPropertyChanged != null)
            {
                // Changed handlers fire even when the table skipped an equal write, and they
                // receive the value re-read from the table rather than the one passed in.
                m_onIndexedPropertyChanged(key, oldValue, _this.ConsumerPropertiesTable.GetValue(key));
            }
            // NewValue in the result is the value actually written, which is the before-change
            // handler's output when one is attached.
            return result;
        }

        IIndexedExplicit IIndexedPropertyChangeProvider.ConsumerPropertiesTable
        {
            get;
            set;
        }

        private IIndexedPropertyChangeProvider _this
        {
            get { return this; }
        }
        #endregion
    }
}
