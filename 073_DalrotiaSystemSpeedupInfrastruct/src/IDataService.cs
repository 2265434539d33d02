/*
 * Declares the contract for a data store over entity types that have public parameterless
 * constructors. It covers reading, state tracking, reverting, bulk inserting, clearing, reloading
 * and saving, plus an event raised when an entity is attached.
 */
using System.Collections.Generic;
using System.Data;
using Dalrotia.SystemSpeedup.Infrastructure.Common;

namespace Dalrotia.SystemSpeedup.Infrastructure.Domain.Data
{
    public interface IDataService
    {
        IEnumerable<T> GetData<T>() where T : class, new();

        event EntityAttachedEventHandler AfterEntityAttached;

        void SaveChanges();

        void SetState<T>(T item, EntityState state) where T : class, new();

        EntityState GetState<T>(T item) where T : class, new();

        void RevertChanges(object item);

        /// <summary>
        /// T appears only as a type argument and not in the parameters, so callers must always name
        /// it explicitly.
        /// </summary>
        void InsertBulk<T>(IEnumerable<object> pocos) where T : class, new();

        void ClearAll<T>() where T : class, new();

        void Reload<T>() where T : class, new();
    }
}
