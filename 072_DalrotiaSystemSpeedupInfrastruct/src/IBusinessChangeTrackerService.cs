using System.Data;

namespace Dalrotia.SystemSpeedup.Infrastructure.Domain.Business
{
    /// <summary>
    /// This service is tracking the changes the user does on business objects and gao objects.
    /// </summary>
    public interface IBusinessChangeTrackerService
    {
        /// <summary>
        /// Track the action on a business object.
        /// </summary>
        /// <param name="bo">The business object to track.</param>
        /// <param name="newState">The state of the business object inside.</param>
        void Track(IBusinessEntity bo, EntityState newState);

        /// <summary>
        /// Track the change on a propperty of a busines entity.
        /// </summary>
        /// <param name="bo">The business entity that has changed.</param>
        /// <param name="propertyName">The name of the changed property.</param>
        /// <param name="oldValue">The oldValue of the property.</param>
        /// <param name="newValue">The newValue of the property.</param>
        void TrackDataValue(IBusinessEntity bo, string propertyName, object oldValue, object newValue);
        
        /// <summary>
        /// Signal that all the pending changes have been successfully saved into the database.
        /// From this point all the changes are into the database.
        /// </summary>
        void AllSaved();

        /// <summary>
        /// Returns if there are pending changes ready to be saved.
        /// </summary>
        bool HasChanges();

        /// <summary>
        /// Resets all the pending changes.
        /// </summary>
        void RevertChanges();
    }
}
