/*
 * Sets up the data layer in the Unity container: one shared SqliteTempStorage on the configured
 * file, then its tables, then DataService as the single IDataService. Storage must be registered
 * first, because UpdateDbTables resolves it and DataService receives it by property injection.
 */
namespace Dalrotia.SystemSpeedup.Core.Client.Domain.Data
{
    using Dalrotia.SystemSpeedup.Infrastructure.Common;
    using Dalrotia.SystemSpeedup.Infrastructure.Domain.Data;
    using Microsoft.Practices.Unity;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;

    public class Module : UnityModule
    {
        private string m_databaseName = "Dalrotia.SystemSpeedup.db013.sqlite";

        /// <summary>
        /// Virtual so a derived module can use another database file.
        /// </summary>
        protected virtual string DatabaseName
        {
            get
            {
                return m_databaseName;
            }

            set
            {
                m_databaseName = value;
            }
        }

        public override void Initialize()
        {
            Container.RegisterInstance<SqliteTempStorage>(new SqliteTempStorage(DatabaseName), new ContainerControlledLifetimeManager());

            UpdateDbTables();

            Container.RegisterType<IDataService, DataService>(new ContainerControlledLifetimeManager());
        }

        protected virtual void UpdateDbTables()
        {
            Container.Resolve<SqliteTempStorage>().Create();
        }
    }
}
