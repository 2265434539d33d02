/*
 * Entity Framework context over a SQLite file named by the caller; it adds no members and lists
 * IObjectContextAdapter for DataService's ObjectContext casts.
 */
namespace Dalrotia.SystemSpeedup.Core.Client.Domain.Data
{
    using Dalrotia.SystemSpeedup.Infrastructure.Domain;
    using System.Data.Entity.Infrastructure;
    using System.Data.Entity.Core.Objects;
    using System.Data.Common;
    using System.Data.Entity;
    using System.Data.SQLite;

    internal class SqliteTempStorage : SqliteDbContext, IObjectContextAdapter
    {
        public SqliteTempStorage(string fileName) : base(fileName)
        {
        }
    }
}
