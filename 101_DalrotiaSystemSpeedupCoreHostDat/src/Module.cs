/*
 * Unity module that opens the application's SQLite database at startup and brings every table
 * definition to its current schema. Initialize makes sure the database folder exists, registers
 * the SQLite backend and a container-owned database service, and initializes that service with the
 * file path. It then passes each table definition through TableCreator.Setup, which creates absent
 * tables or migrates existing ones. Finally MigrateAndRemoveOldTables drops superseded tables and
 * copies BootRestoreSnapshots rows into RestoreSnapshots. Setting DatabaseName before Initialize
 * changes the path, but overriding the property does not, because Initialize reads the backing
 * field.
 */
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Dalrotia.SystemSpeedup.Infrastructure.Database.SQLite;
using Microsoft.Practices.Unity;
using System;
using System.Data;
using System.IO;
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Common.Library;

namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
    public class Module : UnityModule
    {
        /// <summary>
        /// Defaults to brain.sqlite under CommonApplicationData, a machine-wide folder shared by
        /// all users.
        /// </summary>
        private string _databaseName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalrotia\\SystemSpeedup\\brain.sqlite");

        public virtual string DatabaseName { get => _databaseName; set => _databaseName = value; }

        public override void Initialize()
        {
            // The folder is created only when the file is absent, so the directory exists before
            // the service opens the path.
            if (!File.Exists(_databaseName))
            {
                // Try creating the folder first
                FileUtils.CreateDirectory(Path.GetDirectoryName(_databaseName));
            }

            // ContainerControlledLifetimeManager makes the backend one instance per container, and
            // this registration replaces any earlier one, unlike the service registration below.
            Container.RegisterType<IDatabaseBackend, DatabaseBackendSQLite>(new ContainerControlledLifetimeManager());

            // Keeps a database service that was registered earlier instead of overriding it.
            if (!Container.IsRegistered<IDatabaseService>())
            {
                Container.RegisterType<IDatabaseService, DatabaseService>(new ContainerControlledLifetimeManager());
            }

            // Must run before any CreateTable call, because each TableCreator resolves the service
            // from the container and works against the file opened here.
            Container.Resolve<IDatabaseService>().Initialize(_databaseName);

            // Must come first: every later CreateTable inserts a version row into DbSchema.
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
            CreateTable(new StartupGuardItemsTable());
            CreateTable(new DefragmenterStatisticsTable());
            CreateTable(new CustomerValueTable());

            CreateTable(new BootStoreItemsTable());
            CreateTable(new RestoreSnapshotsTable());
            CreateTable(new BootRestoreItemsTable());
            CreateTable(new RegistryRestoreItemsTable());         

            CreateTable(new CleanerFileExclusions());
            CreateTable(new CleanerRegistryExclusions());

            CreateTable(new UserBenefitsTable());
            // Runs after all tables are set up, so RestoreSnapshots already exists when old
            // snapshot rows are copied into it.
            MigrateAndRemoveOldTables();
        }

        /// <summary>
        /// A new TableCreator is built per table; it holds no state besides the service.
        /// </summary>
        private void CreateTable(IDatabaseTable table)
        {
            var creator = new TableCreator(Container.Resolve<IDatabaseService>());
            creator.Setup(table);
        }

        /// <summary>
        /// Drop old tables only if they are no longer used
        /// Data migration might be required from time to time for removed tables
        /// </summary>
        private void MigrateAndRemoveOldTables()
        {
            var databaseService = Container.Resolve<IDatabaseService>();

            // The drops are nested: CleanerPrivacyItems is dropped only if CleanerJunkItems was
            // still present. If the junk table is already gone, a leftover privacy table stays.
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

            if (databaseService.Exists("FileSystemChanges"))
            {
                databaseService.Drop("FileSystemChanges");

                if (databaseService.Exists("RegistryChanges"))
                {
                    databaseService.Drop("RegistryChanges");
                }
            }

            // Copies the four columns the old and new snapshot rows share; RestoreType and Origin
            // are not supplied.
            if (databaseService.Exists("BootRestoreSnapshots"))
            {
                var snapshots = databaseService.Select("BootRestoreSnapshots", new System.Collections.Generic.Dictionary<string, string>());

                // With no rows the old table is not dropped, so this check runs again on every
                // start.
                if (snapshots.Any())
                {
                    Func<System.Collections.Generic.Dictionary<string, string>, RestoreSnapshotsTableColumn, string> getValue =
                        (System.Collections.Generic.Dictionary<string, string> item, RestoreSnapshotsTableColumn column) =>
                    {
                        // A column missing from an old row becomes an empty string instead of
                        // throwing KeyNotFoundException.
                        return item.ContainsKey(column.ToString()) ? item[column.ToString()] : "";
                    };

                    var values = snapshots.Select(item => new System.Collections.Generic.Dictionary<string, string>
                    {
                        {RestoreSnapshotsTableColumn.Id.ToString(), getValue(item, RestoreSnapshotsTableColumn.Id)},
                        {RestoreSnapshotsTableColumn.CreationTime.ToString(), getValue(item, RestoreSnapshotsTableColumn.CreationTime)},
                        {RestoreSnapshotsTableColumn.Restorable.ToString(), getValue(item, RestoreSnapshotsTableColumn.Restorable)},
                        {RestoreSnapshotsTableColumn.UserName.ToString(), getValue(item, RestoreSnapshotsTableColumn.UserName)},
                    }).ToList();

                    // The old table is dropped only after BulkInsert reports success, so its rows
                    // survive a failed copy.
                    if (databaseService.BulkInsert("RestoreSnapshots", values))
                    {
                        databaseService.Drop("BootRestoreSnapshots");
                    }
                }
            }
        }
    }
}
