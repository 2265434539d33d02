using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Dalrotia.GameBooster.Infrastructure.Common
{
    /// <summary>
    /// Defines a delegate that handles change events on a strictly defined type S property listed on the query provider side <c>IIndexedPropertyChangedProvider</c>.
    /// <seealso cref="Dalrotia.GameBooster.Infrastructure.Common.PropertyChangedEventHandler{S}"/>
    /// </summary>
    /// <typeparam name="T">The specific entity parameter for the event caller on the delegate side.</typeparam>
    /// <param name="key">The strictly typed identifier.</param>
    /// <param name="sender">The actual owner of the property.</param>
    /// <param name="propertyName">The name of the property.</param>
    public delegate void PropertyChangedEventHandler<T>(T key, object sender, string propertyName);

    /// <summary>
    /// Providing a strictly typed <c>PropertyChangedEventHandler</c>, caused by a <c>IndexedPropertyChangedEventHandler</c>
    /// provided from a <c>IIndexedPropertyQuery</c> provider.
    /// </summary>
    /// <typeparam name="S">The type of watched properties only.</typeparam>
    public class SelectionPropertyChangedProvider<S> where S : struct
    {
        /// <summary>
        /// Maps each watched value object to the enum key it is stored under, so its
        /// PropertyChanged events can be reported with that key.
        /// </summary>
        private PropertyChangedEventHandler<S> Handler;
        private Dictionary<object, S> m_ListenerPropertiesMap = new Dictionary<object, S>();

        /// <summary>
        /// Initializes a new instance of the <c>SelectionPropertyChangedProvider</c>.
        /// </summary>
        /// <param name="indexedProvider">The query provider object for the <c>IndexedPropertyChangedEventHandler</c> parent.</param>
        /// <param name="handler">The strictly typed <c>PropertyChangedEventHandler</c> delegate to be called, if one
        /// or many of the explicitly listed properties are triggering changed events.</param>
        public SelectionPropertyChangedProvider(IIndexedPropertyChangeProvider indexedProvider, PropertyChangedEventHandler<S> handler)
        {
            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }
            if (indexedProvider == null)
            {
                throw new ArgumentNullException("indexedProvider");
            }
            Handler = handler;
            // Subscribes with no way of unsubscribing, so the change provider keeps this instance
            // alive.
            indexedProvider.OnIndexedPropertyChanged += indexedProvider_OnIndexedPropertyChanged;
        }

        private void indexedProvider_OnIndexedPropertyChanged(object property, object oldValue, object newValue)
        {
            // Reference comparison: an equal but separate instance still counts as a change. A
            // value that is already watched is skipped, which avoids subscribing twice.
            if (newValue != oldValue && (newValue == null || !m_ListenerPropertiesMap.ContainsKey(newValue)))
            {
                // Keys that do not parse as S are ignored, so only properties named by S are
                // tracked.
                property.Switch(new Action<S>(s =>
                {
                    if (newValue != null)
                    {
                        m_ListenerPropertiesMap[newValue] = s;
                    }
                    // The old value's mapping is removed after the new one is added, so the same
                    // object never stays mapped twice.
                    if (oldValue != null && m_ListenerPropertiesMap.ContainsKey(oldValue))
                    {
                        m_ListenerPropertiesMap.Remove(oldValue);
                    }

                    var oldPC = oldValue as INotifyPropertyChanged;
                    var newPC = newValue as INotifyPropertyChanged;

                    if (oldPC != null)
                    {
                        oldPC.PropertyChanged -= onPropertyChanged;
                    }
                    if (newPC != null)
                    {
                        newPC.PropertyChanged += onPropertyChanged;
                    }
                }));
            }
        }

        private void onPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Null PropertyName, which means all properties changed, is not passed on.
            if (e.PropertyName != null && m_ListenerPropertiesMap.ContainsKey(sender))
            {
                Handler(m_ListenerPropertiesMap[sender], sender, e.PropertyName);
            }
        }
    }
}
