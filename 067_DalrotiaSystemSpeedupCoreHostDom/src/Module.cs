using Dalrotia.SystemSpeedup.Infrastructure.Domain.Data;
using Microsoft.Practices.Unity;
using Dalrotia.SystemSpeedup.Core.Host.Domain.Data;
using System;
using System.Data.Entity;
using System.IO;
using Dalrotia.SystemSpeedup.Infrastructure.Common;

namespace Dalrotia.SystemSpeedup.Core.Host.Domain.Data {
    /// <summary>
    /// This Module registers the database context for the Domain.Brain module.
    /// </summary>
    public class Module : UnityModule {
		/// <summary>
		/// Defaults to a file under the machine-wide application data folder, shared by all users.
		/// </summary>
		private string m_databaseName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Dalrotia\\SystemSpeedup\\brain.sqlite";

		public virtual string DatabaseName {
			get { return m_databaseName; }
			set { m_databaseName = value; }
		}

		public override void Initialize() {

			// Only the folder is created here; the database file itself is made by Create in
			// UpdateDbTables.
			if (!File.Exists(DatabaseName))
				Directory.CreateDirectory(Path.GetDirectoryName(DatabaseName));

			// register the context database
			Container.RegisterInstance<WindowsServiceStorage>(new WindowsServiceStorage(DatabaseName), new ContainerControlledLifetimeManager());

			// update the structure of the database
			UpdateDbTables();

			// use this single instance
			Container.RegisterType<IDataService, DataService>(new ContainerControlledLifetimeManager());
		}

		/// <summary>
		/// Updated the table structure
		/// </summary>
		protected virtual void UpdateDbTables() {
            // Runs before IDataService is registered, so the tables exist before any DataService
            // can query them.
            Container.Resolve<WindowsServiceStorage>().Create();
		}
    }
}
