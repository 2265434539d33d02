/*
 * Dictionary from service identifier strings to ServiceModel, marked as a data contract. Its Add
 * and Remove hide the base methods of the same signature and only forward to them.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
    [SuppressMessage("Microsoft.Usage", "CA2237:MarkISerializableTypesWithSerializable", Justification = "SerializableAttribute is not needed here (it's derived by dictionary). MSDN says that this warning can be suppressed as long as the class is no exception class - and this class is no exception class.")]
    [DataContract]
    public class ServiceModelDictionary : Dictionary<string, ServiceModel>
    {
        /// <summary>
        /// As with Dictionary.Add, a duplicate identifier throws ArgumentException and a null one
        /// throws ArgumentNullException.
        /// </summary>
        public void Add(string serviceIdentifier, ServiceModel serviceModel)
        {
            base.Add(serviceIdentifier, serviceModel);
        }

        /// <summary>
        /// A missing identifier is ignored, and the base method's bool result is dropped.
        /// </summary>
        public void Remove(string serviceIdentifier)
        {
            base.Remove(serviceIdentifier);
        }
    }
}
