using System.Data.Entity;

namespace Dalrotia.SystemSpeedup.Infrastructure.Domain
{
    /// <summary>
    /// Prevent automatical DbInitialization (EF has only one Initialization mechanism persitent over all DbContexts!)
    /// </summary>
    internal class DoNothingDbInitializer : IDatabaseInitializer<SqliteDbContext>
    {
        /// <summary>
        /// Left empty on purpose, so EF never creates, checks or migrates the SQLite schema. The
        /// tables are made by CreateTable.
        /// </summary>
        public void InitializeDatabase(SqliteDbContext context)
        {
        }
    }
}
