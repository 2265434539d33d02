using System.ComponentModel;
using Dalrotia.SystemSpeedup.Infrastructure.Common;

namespace Dalrotia.SystemSpeedup.Infrastructure.Domain.Business
{
    /// <summary>
    /// Business object that contains functionalities
    /// </summary>
    public interface IBusinessEntity : INotifyPropertyChanged, IIndexed
    {
        /// <summary>
        /// Update the business object data from Poco object
        /// </summary>
        void UpdateFromPoco();

        /// <summary>
        /// Indicates if the business object changes should be tracked.
        /// </summary>
        bool? TrackChanges { get; }

        /// <summary>
        /// Returns the Poco object attached to the business object
        /// </summary>
        object GetPoco();
    }
}
