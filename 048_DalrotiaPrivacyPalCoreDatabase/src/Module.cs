/*
 * Sets up the database at startup. Initialize makes sure the folder for the SQLite file exists and
 * registers a single SQLite backend. It also registers a single database service unless one is
 * already registered. It then opens the service on the file path and sets up each table in turn
 * through a fresh TableCreator.
 */
using System;
using System.IO;
using Dalrotia.PrivacyPal.Infrastructure.Common;
using Dalrotia.Optimizer.Infrastructure.Database; // PrivacyPal's own copy of this library is missing: the Optimizer one (034) serves
using Dalrotia.Optimizer.Infrastructure.Database.SQLite;
using Dalrotia.Optimizer.Common.Tools;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.Core.Database
{
	public class Module : UnityModule
	{
		private string _databaseName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Dalrotia\PrivacyPal\ghost.sqlite";
		/// <summary>
		/// Initialize reads the backing field, so overriding this property does not change the path
		/// used; assigning it before Initialize does.
		/// </summary>
		public virtual string DatabaseName
		{
			get { return _databaseName; }
			set { _databaseName = value; }
		}

		public override void Initialize()
		{
			if (!File.Exists(_databaseName))
			{
				CreateDirectory(Path.GetDirectoryName(_databaseName));
			}
			
			Container.RegisterType<IDatabaseBackend, DatabaseBackendSQLite>(new ContainerControlledLifetimeManager());

			// A database service registered earlier in the container is kept instead of being
			// replaced.
			if (!Container.IsRegistered<IDatabaseService>())
				Container.RegisterType<IDatabaseService, DatabaseService>(new ContainerControlledLifetimeManager());

			// The service is opened on the file before any table is set up.
			Container.Resolve<IDatabaseService>().Initialize(_databaseName);

			CreateTable(new DbSchemaTable());
			CreateTable(new TracesBrowserCacheTable());
			CreateTable(new PrivacyProfilesTable());
			CreateTable(new TracesBrowserCookiesTable());
			CreateTable(new TracesBrowserHistoryTable());
			CreateTable(new TracesBrowserSessionInputTable());
			CreateTable(new StatisticsTable());
			CreateTable(new TracesChatLogsTable());
	        CreateTable(new TracesApplicationUsageTable());
			CreateTable(new TracesFileExclusions());
		}

		private void CreateTable(IDatabaseTable table)
		{
		    TableCreator tableCreator = new TableCreator(this.Container.Resolve<IDatabaseService>());
			tableCreator.Setup(table);
		}

		private void CreateDirectory(string path)
		{
			try
			{
				Directory.CreateDirectory(path);
			}
			catch (Exception ex)
			{
                // A failure is only logged; Initialize goes on and opens the database regardless.
                Log.Warning(LogModule.PrivacyCore, string.Format("Unable to create directory \"{0}\": {1}", path, ex.Message));
			}
		}
	}
}
