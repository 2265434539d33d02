using System.Linq.Expressions;

namespace Dalrotia.SystemSpeedup.Infrastructure.Domain
{
    /// <summary>
    /// Shared by both contexts, each of which forwards these calls to its own QueryProvider
    /// instance.
    /// </summary>
    public interface IQueryProvider
    {
        /// <summary>
        /// Return the current maximum value for the an entit yproperty with the specified realtion name.
        /// </summary>
        /// <typeparam name="T">The type of the entity property.</typeparam>
        /// <typeparam name="Table">The entity type.</typeparam>
        /// <returns>The current maximum identifier.</returns>
        T GetMaxId<T, Table>() where T : struct where Table : class, new();

        /// <summary>
        /// Return the current maximum value for the specified table and column name.
        /// </summary>
        /// <typeparam name="T">The type of the column.</typeparam>
        /// <typeparam name="Table">The entity type.</typeparam>
        /// <returns>The current maximum identifier.</returns>
        T GetMaxId<T, Table>(object columnName) where T : struct where Table : class, new();

        /// <summary>
        /// Return the current maximum value for the specified table and column name.
        /// </summary>
        /// <typeparam name="T">The type of the column.</typeparam>
        /// <param name="table">The name of the table to get a maximum identifier for.</param>
        /// <param name="columnName">The column name to get a maximum identifier for.</param>
        /// <returns>The current maximum identifier.</returns>
        T GetMaxId<T>(object table, object columnName) where T : struct;
    }
}
