using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Infrastructure.Domain.Business
{
    /// <summary>
    /// Stores business entities of one type and looks them up by primary key value. It is internal,
    /// so it backs the public business service and is not exposed to callers outside this assembly.
    /// Every item must implement IBusinessEntity.
    /// </summary>
    internal interface IBusinessModel<T>
        where T : IBusinessEntity
    {
        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        IEnumerable<T> Data { get; }

        /// <summary>
        /// Adds the range.
        /// </summary>
        /// <param name="bos">The bos.</param>
        void AddRange(IEnumerable<T> bos);

        /// <summary>
        /// Adds the specified bo.
        /// </summary>
        /// <param name="bo">The bo.</param>
        void Add(T bo);

        /// <summary>
        /// Removes the specified bo.
        /// </summary>
        /// <param name="bo">The bo.</param>
        void Remove(T bo);

        /// <summary>
        /// Clears this instance.
        /// </summary>
        void Clear();

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <param name="primaryKeyValue">The primary key value.</param>
        T GetData(object primaryKeyValue);
    }
}
