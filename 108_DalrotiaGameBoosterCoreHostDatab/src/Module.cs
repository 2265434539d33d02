/*
 * Sets up the database layer in a Unity container. It makes sure the folder for the SQLite file
 * exists, registers the backend and the service as container singletons, and opens the file. It
 * then creates or migrates each table through TableCreator. DbSchema is set up first because
 * TableCreator records every other table's version in it.
 */
using System;
using System.IO;
using Dalrotia.GameBooster.Core.Host.Database.SQLite;
using Dalrotia.GameBooster.Infrastructure.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.GameBooster.Core.Host.Database
{
    public class Module : UnityModule
    {
        private string _databaseName =
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
            @"\Dalrotia\GameBooster\brain.sqlite";


        /// <summary>
        /// Initialize reads the backing field, so a different path must be set before Initialize
        /// runs.
        /// </summary>
        public virtual string DatabaseName
        {
            get { return _databaseName; }
            set { _databaseName = value; }
        }

        public override void Initialize()
        {
            var directoryName = Path.GetDirectoryName(_databaseName);
            if (!File.Exists(_databaseName))
            {
                Directory.CreateDirectory(directoryName);
            }

            // setup database service
            Container.RegisterType<IDatabaseBackend, DatabaseBackendSQLite>(new ContainerControlledLifetimeManager());
            if (!Container.IsRegistered<IDatabaseService>())
            {
                // for testing purposes this entry might already exist
                Container.RegisterType<IDatabaseService, DatabaseService>(new ContainerControlledLifetimeManager());
            }
            // Both registrations use ContainerControlledLifetimeManager, so the instance
            // initialized here is the same one CreateTable resolves later.
            Container.Resolve<IDatabaseService>().Initialize(_databaseName);

            // define database tables (note: do this _AFTER_ Initialize())
            CreateTable(new DbSchemaTable());
            CreateTable(new GamesTable());
            CreateTable(new ProcessExclusionsTable());
            CreateTable(new StatisticsTable());
        }

        private void CreateTable(IDatabaseTable table)
        {
            var tableCreator = new TableCreator(Container.Resolve<IDatabaseService>());
            tableCreator.Setup(table);
        }
    }
}
