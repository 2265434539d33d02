/*
 * A dictionary of service models keyed by identifier that relays each stored model's property
 * change through its own PropertyChanged event. Add subscribes to a model after inserting it, and
 * Remove unsubscribes before deleting, so one listener on the list hears changes from every entry
 * it holds.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;

    [DataContract]
    [SuppressMessage("Microsoft.Usage", "CA2237:MarkISerializableTypesWithSerializable",
        Justification =
            "SerializableAttribute is not needed here (it's derived by dictionary). MSDN says that this warning can be suppressed as long as the class is no exception class - and this class is no exception class.")]
    public class ServiceDisplayStatusList : Dictionary<string, ServiceModel>
    {
        #region Events

        /// <summary>
        /// Hides any base event; raised only from ServiceModel_PropertyChanged, with the list as
        /// sender and the model's own event args forwarded.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        #endregion Events

        #region Public Methods and Operators

        /// <summary>
        /// The base insert runs first, so a duplicate key throws before the handler is attached.
        /// </summary>
        public new void Add(string serviceIdentifier, ServiceModel serviceModel)
        {
            base.Add(serviceIdentifier, serviceModel);
            serviceModel.PropertyChanged += this.ServiceModel_PropertyChanged;
        }

        /// <summary>
        /// For a missing key nothing is detached and base.Remove just returns false.
        /// </summary>
        public new void Remove(string serviceIdentifier)
        {
            if (this.ContainsKey(serviceIdentifier))
            {
                var serviceModel = this[serviceIdentifier];
                serviceModel.PropertyChanged -= this.ServiceModel_PropertyChanged;
            }

            base.Remove(serviceIdentifier);
        }

        #endregion Public Methods and Operators

        #region Methods

        private void ServiceModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // With no listeners the model's change is dropped.
            if (this.PropertyChanged != null)
            {
                // This is to notify the list binding that an item has changed in the collection
                this.PropertyChanged(this, e);
            }
        }

        #endregion Methods

        #region Classes

        /// <summary>
        /// Its three integer members serialize under the lowercase names onorder, offorder and
        /// active.
        /// </summary>
        [DataContract]
        public class ServiceDisplayStatus
        {
            #region Public Properties

            [DataMember(Name = "onorder")]
            public int OnOrder { get; set; }

            [DataMember(Name = "offorder")]
            public int OffOrder { get; set; }

            [DataMember(Name = "active")]
            public int Active { get; set; }

            #endregion Public Properties
        }

        #endregion Classes
    }
}
