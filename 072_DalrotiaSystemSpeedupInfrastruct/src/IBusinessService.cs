using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Infrastructure.Domain.Business
{
    /// <summary>
    /// Describes the Business Entity Service operations.
    /// </summary>
    public interface IBusinessService
    {
        /// <summary>
        /// Gets the existing business objects.
        /// </summary>
        /// <value>
        /// The existing business objects.
        /// </value>
        IEnumerable<Bo> GetData<Bo>() where Bo : IBusinessEntity;

        /// <summary>
        /// Creates a new business object.
        /// </summary>
        Bo CreateNew<Bo>() where Bo : IBusinessEntity;

        /// <summary>
        /// Creates the new.
        /// </summary>
        /// <param name="x">The x.</param>
        Bo CreateNew<Bo>(object x) where Bo : IBusinessEntity;
        
        /// <summary>
        /// Adds the specified bo.
        /// </summary>
        /// <param name="bo">The bo.</param>
        Bo Add<Bo>(Bo bo) where Bo : IBusinessEntity;

        /// <summary>
        /// Adds the range.
        /// </summary>
        /// <param name="bo">The bo.</param>
        IEnumerable<Bo> AddRange<Bo>(IEnumerable<Bo> bo) where Bo : IBusinessEntity;
        /// <summary>
        /// Creates a new instance of the business object and adds it automaticly inot business service.
        /// </summary>
        Bo CreateAndAdd<Bo>() where Bo : IBusinessEntity;

        /// <summary>
        /// Saves the changes to the persistent layer.
        /// </summary>
        void SaveChanges();

        /// <summary>
        /// Deletes the specified bo.
        /// </summary>
        void Delete<Bo>(Bo bo) where Bo : IBusinessEntity;

        /// <summary>
        /// Determines whether this instance has unsaved changes.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance has unsaved changes; otherwise, <c>false</c>.
        /// </returns>
        bool HasChanges();

        /// <summary>
        /// Reverts the changes from last save point.
        /// </summary>
        void RevertChanges();

        /// <summary>
        /// Clears every loaded business object of the given type from the service. Nothing is
        /// deleted from the persistent layer, so any object of that type still held by a caller is
        /// no longer part of what the service tracks.
        /// </summary>
        void ClearAll<Bo>() where Bo : IBusinessEntity;

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <param name="primaryKeyValue">The primary key value.</param>
        Bo GetData<Bo>(object primaryKeyValue) where Bo : IBusinessEntity;

        /// <summary>
        /// Reloads the business objects of the given type from the persistent layer. Compare
        /// RevertChanges, which resets pending changes back to the last save point instead of
        /// reloading data.
        /// </summary>
        void Refresh<Bo>() where Bo : IBusinessEntity;
    }
}
