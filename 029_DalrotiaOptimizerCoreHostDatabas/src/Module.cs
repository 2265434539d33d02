/*
 * Sets up the host's SQLite database when the module initializes. It makes sure the folder for the
 * database file exists, registers one SQLite backend and, unless one is already registered, one
 * database service, then initializes that service with the file path. It next drops tables from an
 * older layout and finally hands each current table definition to a TableCreator in a fixed order.
 */
using System;
using System.IO;
using Dalrotia.Optimizer.Core.Common.Library;
using Microsoft.Practices.Unity;
using Dalrotia.Optimizer.Infrastructure.Common;
using Dalrotia.Optimizer.Infrastructure.Database;
using Dalrotia.Optimizer.Infrastructure.Database.SQLite;

namespace Dalrotia.Optimizer.Core.Host.Database
{
    public class Module : UnityModule
    {
        #region public properties

        /// <summary>
        /// Set this before Initialize runs; overriding the virtual property does not change the
        /// path Initialize uses, because Initialize reads _databaseName directly.
        /// </summary>
        public virtual string DatabaseName { get { return _databaseName; } set { _databaseName = value; }}

        #endregion

        #region public methods

        public override void Initialize()
        {
            // Only a missing file triggers directory creation, for the folder that
            // Path.GetDirectoryName takes from the path.
            if (!File.Exists(_databaseName))
            {
                FileUtils.CreateDirectory(Path.GetDirectoryName(_databaseName));
            }
            Container.RegisterType<IDatabaseBackend, DatabaseBackendSQLite>(new ContainerControlledLifetimeManager());

            // An IDatabaseService registered earlier in the container is kept instead of being
            // replaced.
            if (!Container.IsRegistered<IDatabaseService>())
            {
                Container.RegisterType<IDatabaseService, DatabaseService>(new ContainerControlledLifetimeManager());
            }
            // The service must be initialized before RemoveOldTables and CreateTable, which both
            // resolve and use it.
            Container.Resolve<IDatabaseService>().Initialize(_databaseName);

            RemoveOldTables();

            CreateTable(new DbSchemaTable());
            CreateTable(new CleanerUncheckedTable());
            CreateTable(new CleanerFileItemsTable());
            CreateTable(new CleanerRegistryItemsTable());
            CreateTable(new CleanerDatabaseItemsTable());
            CreateTable(new CleanerFileItemsUncheckedTable());
            CreateTable(new CleanerRegistryItemsUncheckedTable());
            CreateTable(new CleanerDatabaseItemsUncheckedTable());
            CreateTable(new BootOptimizerHistoryTable());
            CreateTable(new CleanerStatisticsTable());
            CreateTable(new CleanerItemsCacheTable());
            CreateTable(new FileSystemChangesTable());
            CreateTable(new RegistryChangesTable());
            CreateTable(new StartupGuardItemsTable());
            CreateTable(new DefragmenterStatisticsTable());
            CreateTable(new CustomerValueTable());
            CreateTable(new BootStoreItemsTable());
            CreateTable(new BootRestoreSnapshotsTable());
            CreateTable(new BootRestoreItemsTable());
            CreateTable(new CleanerFileExclusions());
            CreateTable(new CleanerRegistryExclusions());
            CreateTable(new UserBenefitsTable());
        }

        #endregion

        #region private methods

        /// <summary>
        /// Builds a fresh TableCreator per table over the resolved service; with the
        /// container-controlled registration above, that is the same service instance each time.
        /// </summary>
        private void CreateTable(IDatabaseTable table)
        {
            var creator = new TableCreator(Container.Resolve<IDatabaseService>());
            creator.Setup(table);
        }

        private void RemoveOldTables()
        {
            var databaseService = Container.Resolve<IDatabaseService>();
            // CleanerPrivacyItems is dropped only when CleanerJunkItems existed, and the two other
            // unchecked tables only when CleanerJunkUnchecked existed.
            if (databaseService.Exists("CleanerJunkItems"))
            {
                databaseService.Drop("CleanerJunkItems");
                if (databaseService.Exists("CleanerPrivacyItems"))
                {
                    databaseService.Drop("CleanerPrivacyItems");
                }
            }
            if (databaseService.Exists("CleanerJunkUnchecked"))
            {
                databaseService.Drop("CleanerJunkUnchecked");
                if (databaseService.Exists("CleanerRegistryUnchecked"))
                {
                    databaseService.Drop("CleanerRegistryUnchecked");
                }
                if (databaseService.Exists("CleanerPrivacyUnchecked"))
                {
                    databaseService.Drop("CleanerPrivacyUnchecked");
                }
            }
        }

        #endregion

        #region private data

        /// <summary>
        /// Defaults to a SQLite file under the machine-wide common application data folder, joined
        /// with a literal backslash.
        /// </summary>
        private string _databaseName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Dalrotia\Optimizer\brain.sqlite";

        #endregion
    }
}
