/*
 * Intercepts the reads and writes of another indexed table. The constructor inserts the provider
 * in front of a data provider's table, and every access is forwarded to that previous table.
 * Subscribers can rewrite values that are read, rewrite the value to be stored, and observe each
 * write. Chaining works because each new provider wraps whichever table was at the head before it.
 */
namespace Dalrotia.SystemSpeedup.Infrastructure.Common
{
    public sealed class IndexedPropertyChangeProvider : IIndexedPropertyChangeProvider
    {
        #region public

        public IndexedPropertyChangeProvider(IIndexedDataProvider provider)
        {
            // The previous table must be captured before the provider's table is replaced by this
            // instance; otherwise this instance would forward to itself.
            _this.ConsumerPropertiesTable = provider.IndexedTable;
            provider.IndexedTable = _this;
        }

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
            return getValue<T>(key);
        }

        #endregion

        #region interface events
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
        #endregion

        #region local helpers
        private IIndexedPropertyChangeProvider _this { get { return this; } }
        #endregion

        #region private part

        #region private declarations

        private event GetIndexedPropertyEventHandler m_onGetIndexedProperty;
        private event BeforeIndexedPropertyChangedHandler m_onBeforeIndexedPropertyChanged;
        private event IndexedPropertyChangedEventHandler m_onIndexedPropertyChanged;

        #endregion

        #region indexation core

        private object getValue(object key)
        {
            object l_value = _this.ConsumerPropertiesTable.GetValue(key);
            if (m_onGetIndexedProperty != null)
            {
                // With several subscribers, the multicast call returns only the last handler's
                // result.
                return m_onGetIndexedProperty(key, l_value);
            }
            return l_value;
        }

        private T getValue<T>(object key)
        {
            // The typed read of the previous table applies that table's null and cast rules first.
            // The handler's result is then cast back to T, which throws if the handler returns
            // another type.
            T l_value = _this.ConsumerPropertiesTable.GetValue<T>(key);
            if (m_onGetIndexedProperty != null)
            {
                return (T)m_onGetIndexedProperty(key, l_value);
            }
            return l_value;
        }

        private IndexedSetterResult setValue(object key, object value)
        {
            IndexedSetterResult l_result = null;
            object l_oldValue = _this.ConsumerPropertiesTable.GetValue(key);
            if (m_onBeforeIndexedPropertyChanged != null)
            {
                // The stored value is the before-handler's return, so a handler can cancel a
                // change by returning oldValue.
                l_result = _this.ConsumerPropertiesTable.SetValue(key, m_onBeforeIndexedPropertyChanged(key, l_oldValue, value));
            }
            else
            {
                l_result = _this.ConsumerPropertiesTable.SetValue(key, value);
            }
            if (m_onIndexedPropertyChanged != null)
            {
                // This runs even when the stored value did not change. It passes the value read
                // back from the previous table rather than the requested one.
                m_onIndexedPropertyChanged(key, l_oldValue, _this.ConsumerPropertiesTable.GetValue(key));
            }
            return l_result;
        }
        #endregion

        #region IIndexedPropertyChangeProvider Members
        IIndexedExplicit IIndexedPropertyChangeProvider.ConsumerPropertiesTable { get; set; }
        #endregion
        #endregion
    }
}
