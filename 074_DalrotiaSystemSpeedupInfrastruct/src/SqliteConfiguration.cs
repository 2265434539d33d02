/*
 * Registers the SQLite ADO.NET and EF6 provider factories and the SQLite provider services with
 * Entity Framework's code-based configuration. All registration happens in the constructor, so it
 * takes effect once EF instantiates this configuration.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Infrastructure.DependencyResolution;

using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.Reflection;

namespace Dalrotia.SystemSpeedup.Infrastructure.Domain
{
    /// <summary>
    /// SQLite EF base configuration. This inherited class allow us us to set our required connection providers.
    /// </summary>
    public class SqliteConfiguration : DbConfiguration
    {
        /// <summary>
        /// Setup the IDbConfiguration service
        /// </summary>
        public SqliteConfiguration()
        {
            DbConfiguration.Loaded += DbConfiguration_Loaded;
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            // The provider services singleton is read by reflection from the non-public static
            // Instance field. If the type cannot be resolved, GetType returns null and the next
            // line throws.
            var internalSqliteType = Type.GetType("System.Data.SQLite.EF6.SQLiteProviderServices, System.Data.SQLite.EF6");
            var instanceProperty = internalSqliteType.GetField("Instance", BindingFlags.NonPublic | BindingFlags.Static);
            SetProviderServices("System.Data.SQLite", (DbProviderServices)instanceProperty.GetValue(null));
        }

        private void DbConfiguration_Loaded(object sender, DbConfigurationLoadedEventArgs e)
        {
        }
    }
}
