/*
 * Wraps a record object of type T in an indexed table of values and keeps the two in step. A
 * static constructor reflects T's public properties once per T and captures their defaults from a
 * fresh T. Constructing from a record copies its properties into the table and marks it Unchanged.
 * The parameterless constructor instead creates a new T, marks it Detached and fills the table
 * with the defaults. Indexer writes update the table, send state changes or record edits to an
 * injected change tracker, write mapped values back to the record and raise PropertyChanged.
 */
#region Using Directives

using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;

#endregion

namespace Dalrotia.SystemSpeedup.Infrastructure.Domain.Business
{
    public abstract class BusinessEntity<T> : IBusinessEntity<T>, INotifyPropertyChanged
        where T : class, new()
    {
        public BusinessEntity(T poco)
        {
            // TrackChanges is static per BusinessEntity<T>, so the first instance of any subclass
            // over the same T sets it from that subclass's attribute; without the attribute it
            // becomes true.
            if (!TrackChanges.HasValue)
            {
                var changeTrackingAttribute = GetType().GetCustomAttributes(typeof(ChangeTrackingAttribute), false).Cast<ChangeTrackingAttribute>().FirstOrDefault();
                if (changeTrackingAttribute != null)
                    TrackChanges = changeTrackingAttribute.TrackChanges;
                else
                    TrackChanges = true;
            }

            if (poco != null)
            {
                Poco = poco;
                // The instance tracker property cannot be set yet during construction, so these
                // writes skip the tracker.
                this[Business.Poco] = Poco;
                this[Business.State] = EntityState.Unchanged;

                // Writing the table directly bypasses the indexer, so copying raises no
                // notifications and records no edits.
                foreach (PropertyInfo prop in m_pocoProperties.Values)
                    m_indexedPropertiesProvider[prop.Name] = prop.GetValue(poco, null);
            }
        }

        public BusinessEntity()
            : this(default(T))
        {
            initializeNew();
        }

        #region IIndexed-Implementation

        public virtual Object this[Object key]
        {
            get
            {
                return m_indexedPropertiesProvider.GetValue(key);
            }
            set
            {
                // An equal value returns here, so repeating a value neither notifies nor tracks.
                var result = m_indexedPropertiesProvider.SetValue(key, value);
                if (result.AreEqual)
                    return;

                // Matches both the Business.State key and the plain string State; the state goes
                // to the tracker and is never written to the record.
                if (value is EntityState && BusinessChangeTrackerService != null && key.ToString() == "State")
                {
                    BusinessChangeTrackerService.Track(this, (EntityState)value);
                    updateControl(key);
                    return;
                }

                // Values not mapped to a record property only raise change notifications.
                // BusinessChangeTrackerService is only told when one is registered.
                if (setPocoValue(key.ToString(), value))
                {
                    updateControl(key);
                    if (BusinessChangeTrackerService != null)
                        BusinessChangeTrackerService.TrackDataValue(this, key.ToString(), result.OldValue, result.NewValue);
                }
                else
                    updateControl(key);
            }
        }

        #endregion

        /// <summary>
        /// A null property name tells listeners that all properties changed, and the specific key
        /// follows.
        /// </summary>
        private void updateControl(Object key)
        {
            Update();
            Update(key.ToString());
        }

        [OptionalDependency]
        public IBusinessChangeTrackerService BusinessChangeTrackerService { protected get; set; }

        [Dependency]
        public IUnityContainer Container
        {
            get { return m_container; }
            set
            {
                m_container = value;
                // The hook runs after the field is set, so overrides can use Container.
                onContainerSet();
            }
        }

        protected virtual void onContainerSet()
        {
        }

        public virtual void Update()
        {
            Update(null);
        }

        public virtual void Update(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public virtual void UpdateFromPoco()
        {
            foreach (KeyValuePair<string, PropertyInfo> kvp in m_pocoProperties)
                m_indexedPropertiesProvider[kvp.Key] = kvp.Value.GetValue(Poco);

            Update();
        }

        public IIndexedExplicit IndexedTable
        {
            get { return m_indexedPropertiesProvider; }
            set { m_indexedPropertiesProvider = value; }
        }

        bool? IBusinessEntity.TrackChanges { get { return TrackChanges; } }

        object IBusinessEntity.GetPoco() { return Poco; }

        private void initializeNew()
        {
            Poco = new T();
            this[Business.Poco] = Poco;
            this[Business.State] = EntityState.Detached;

            foreach (KeyValuePair<Object, Object> kvp in m_pocoDefaultProperties)
                m_indexedPropertiesProvider[kvp.Key.ToString()] = kvp.Value;
        }

        /// <summary>
        /// Returns true for any name that maps to a property of T. A non-null value whose type
        /// can't be assigned leaves the record untouched, while the table keeps the value.
        /// </summary>
        private Boolean setPocoValue(String key, Object value)
        {
            if (m_pocoProperties.ContainsKey(key))
            {
                PropertyInfo myPropInfo = m_pocoProperties[key];
                if (value != null)
                {
                    if (myPropInfo.PropertyType.IsAssignableFrom(value.GetType()))
                        myPropInfo.SetValue(Poco, value, null);

                    return true;
                }
                else
                {
                    myPropInfo.SetValue(Poco, null, null);

                    return true;
                }
            }

            return false;
        }

        protected T Poco { get; set; }



        public event PropertyChangedEventHandler PropertyChanged;

        IIndexedExplicit m_indexedPropertiesProvider = new IndexedPropertiesTable();

        public static bool? TrackChanges { get; private set; }

        private IUnityContainer m_container;

        #region Member

        private static readonly Dictionary<object, object> m_pocoDefaultProperties = new Dictionary<object, object>();
        private static readonly Dictionary<string, PropertyInfo> m_pocoProperties = new Dictionary<string, PropertyInfo>();

        #endregion

        #region Static-Methods

        /// <summary>
        /// Runs once per closed BusinessEntity&lt;T&gt;; the fresh T supplies the default value of
        /// every public property, keyed by name.
        /// </summary>
        static BusinessEntity()
        {
            var instance = new T();
            foreach (PropertyInfo prop in typeof(T).GetProperties())
            {
                m_pocoDefaultProperties[prop.Name] = prop.GetValue(instance, null);
                m_pocoProperties[prop.Name] = prop;
            }
        }

        #endregion
    }

    /// <summary>
    /// Obsolete with the error flag set, so any reference to it fails to compile.
    /// </summary>
    [Obsolete("Not used", true)]
    internal class BusinessEntityInitializer
    {
        public BusinessEntityInitializer()
            : this(null)
        {
        }

        public BusinessEntityInitializer(Object poco)
            : this(poco, EntityState.Detached)
        {
        }

        public BusinessEntityInitializer(Object poco, System.Data.EntityState state)
        {
            Poco = poco;
            State = state;
        }

        public Object Poco { get; private set; }
        public EntityState State { get; private set; }
    }

    public class ChangeTrackingAttribute : Attribute
    {
        public ChangeTrackingAttribute(Boolean trackChanges)
        {
            TrackChanges = trackChanges;
        }

        /// <summary>
        /// Without an argument, the attribute turns tracking off.
        /// </summary>
        public ChangeTrackingAttribute()
            : this(false)
        {
        }

        public Boolean TrackChanges { get; set; }
    }
}
