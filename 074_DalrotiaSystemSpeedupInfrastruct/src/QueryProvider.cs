/*
 * Reads the largest value of a column from an entity's table by running raw SQL through the
 * wrapped EF DbContext. The parameterless overload uses the column ID, and the object-typed
 * overload uses reflection to turn a runtime table object into the generic call.
 */
using System;
using System.Data.Entity;
using System.Linq;

namespace Dalrotia.SystemSpeedup.Infrastructure.Domain
{
    internal class QueryProvider : IQueryProvider
    {
        DbContext m_context;
        private IQueryProvider _this { get { return this; } }

        /// <summary>
        /// Supports some database queries which are not supported (non-standard) by DbContext
        /// </summary>
        /// <param name="dbContext">EF DbContext instance</param>
        public QueryProvider(DbContext dbContext)
        {
            m_context = dbContext;
        }

        T IQueryProvider.GetMaxId<T, Table>()
        {
            return _this.GetMaxId<T, Table>("ID");
        }

        T IQueryProvider.GetMaxId<T, Table>(object columnName)
        {
            var query = m_context.Database.SqlQuery<Nullable<T>>("select Max(" + columnName + ") from " + typeof(Table).Name);

            // MAX over an empty table returns one NULL row, which is why Nullable<T> is used. For
            // example, an int column holding 3 and 7 gives 7, while an empty table gives
            // default(T), which is 0.
            return query != null && query.Any() && query.ElementAt(0).HasValue ? query.ElementAt(0).Value : default(T);
        }

        T IQueryProvider.GetMaxId<T>(object table, object columnName)
        {
            try
            {
                var method = typeof(IQueryProvider).GetMethod("GetMaxId", new Type[] { typeof(object) });
                // The runtime type of the table argument becomes the generic Table type. Any
                // failure, including in the query, returns default(T).
                var generic = method.MakeGenericMethod(typeof(T), table.GetType());
                return (T)generic.Invoke(this, new[] { columnName });
            }
            catch (Exception)
            {
                return default(T);
            }
        }
    }
}
