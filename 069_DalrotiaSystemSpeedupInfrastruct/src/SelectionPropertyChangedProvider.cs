/*
 * Forwards PropertyChanged notifications from objects stored in an indexed table to a single
 * handler. Each notification is tagged with the member of S that names the table key holding the
 * object. The class listens to the table's change event, maps each stored object to its enum
 * member, and moves the PropertyChanged subscription from the replaced value to the new one.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System;
using System.Diagnostics;
using System.Diagnostics.Contracts;

namespace Dalrotia.SystemSpeedup.Infrastructure.Common
{
    public delegate void PropertyChangedEventHandler<T>(T key, object sender, string propertyName);

    public class SelectionPropertyChangedProvider<S> where S : struct
    {
        private PropertyChangedEventHandler<S> Handler;
        private Dictionary<object, S> m_ListenerPropertiesMap = new Dictionary<object, S>();

        public SelectionPropertyChangedProvider(IIndexedPropertyChangeProvider indexedProvider, PropertyChangedEventHandler<S> handler)
        {
            #region contract
            if (handler == null) { throw new ArgumentNullException("handler"); }
            if (indexedProvider == null) { throw new ArgumentNullException("indexedProvider"); }
            #endregion

            Handler = handler;
            indexedProvider.OnIndexedPropertyChanged += indexedProvider_OnIndexedPropertyChanged;
        }

        void indexedProvider_OnIndexedPropertyChanged(object property, object oldValue, object newValue)
        {
            // This is a reference comparison, so two boxes of the same value still count as
            // different.
            if (newValue != oldValue)
            {
                // When the new value is already mapped, the whole update is skipped, and the old
                // value keeps its mapping and subscription.
                if (newValue == null || !m_ListenerPropertiesMap.ContainsKey(newValue))
                {
                    // Keys whose text is not a member of S are ignored. Example: if S has a member
                    // Selected, setting key "Selected" to object A maps A to Selected and
                    // subscribes to A.
                    property.Switch<S>(s =>
                    {
                        if (newValue != null)
                        {
                            m_ListenerPropertiesMap[newValue] = s;
                        }
                        if (oldValue != null && m_ListenerPropertiesMap.ContainsKey(oldValue))
                        {
                            m_ListenerPropertiesMap.Remove(oldValue);
                        }

                        INotifyPropertyChanged l_old = oldValue as INotifyPropertyChanged;
                        INotifyPropertyChanged l_new = newValue as INotifyPropertyChanged;
                        if (l_old != null)
                        {
                            l_old.PropertyChanged -= onPropertyChanged;
                        }
                        if (l_new != null)
                        {
                            l_new.PropertyChanged += onPropertyChanged;
                        }
                    });
                }
            }
        }

        void onPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Notifications with a null name, which signal that all properties changed, are
            // dropped.
            if (e.PropertyName != null && m_ListenerPropertiesMap.ContainsKey(sender))
            {
                Handler(m_ListenerPropertiesMap[sender], sender, e.PropertyName);
            }
        }

    }
}
