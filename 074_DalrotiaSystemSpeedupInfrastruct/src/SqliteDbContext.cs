using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Dalrotia.SystemSpeedup.Infrastructure.Domain
{
	public interface ITableNamesProvider
	{
		string GetTableName<Table>() where Table : class, new();
	}
    /// <summary>
    /// Represents a session with the data base.
    /// </summary>
	public class SqliteDbContext : DbContext, IQueryProvider
    {
        private static ITableNamesProvider m_tableNamesProvider;
		private static Dictionary<Type, string> m_tableNames;

		private string m_fileName;

		protected IQueryProvider m_queryProvider;

		/// <summary>
		/// The file name is normalised before the connection string is built, so a bare name or a
		/// "key=value" form both end up as a usable path.
		/// </summary>
		public SqliteDbContext(string fileName) : base(new SQLiteConnection("Data Source = " + checkFileName(fileName)), true)
		{
		    m_queryProvider = new QueryProvider(this);

		    // The provider is static and built from the first context type that runs this
		    // constructor; later instances, including other derived types, reuse it.
		    if (m_tableNamesProvider == null)
		    {
		        m_tableNamesProvider = new TableNamesProvider(GetType());
		    }

            // Normalised a second time so FileName reports the same path the connection was opened
            // with.
            m_fileName = checkFileName(fileName);
		}

		protected override void OnModelCreating(DbModelBuilder modelBuilder)
		{
			// Without this, Entity Framework would map each entity to a pluralised table name,
			// which would not match the names Create checks against.
			modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();

			base.OnModelCreating(modelBuilder);
		}

        /// <summary>
        /// Drops the tables from the data base.
        /// </summary>
        public void DeleteTables()
        {
            // A separate connection is opened on the same connection string, so the drops do not
            // go through the context's own connection state.
            using (var connection = new SQLiteConnection(Database.Connection.ConnectionString))
            {
                connection.Open();

                var existingTables = new List<string>();

                using (var command = new SQLiteCommand(connection))
                {
                    command.CommandText = "SELECT name FROM sqlite_master WHERE type='table'";

                    // The list of existing tables is collected here but the drop loop below does
                    // not consult it.
                    var reader = command.ExecuteReader();

                    var propertiesNumber = reader.FieldCount;
                    while (reader.Read())
                    {
                        for (var i = 0; i < propertiesNumber; i++)
                        {
                            existingTables.Add(reader.GetValue(i) as string);
                        }
                    }
                }

                using (var command = new SQLiteCommand(connection))
                {
                    // Tables are found by reflection over public instance properties whose type is
                    // a generic DbSet, so each DbSet property on a derived context names one
                    // table.
                    var tables =
                        GetType()
                            .GetProperties(BindingFlags.Instance | BindingFlags.Public)
                            .Where(p => p.PropertyType.IsGenericType && typeof(DbSet<>).IsAssignableFrom(p.PropertyType.GetGenericTypeDefinition()));

                    foreach (var table in tables)
                    {
                        try
                        {
                            var tableType = table.PropertyType.GetGenericArguments().ElementAt(0);
                            command.DropTable(tableType);
                        }
                        catch (Exception e)
                        {
                            // A failure wrapping a SQLite error is swallowed so one table that
                            // cannot be dropped does not stop the rest; any other failure
                            // propagates.
                            if (!(e.InnerException is SQLiteException))
                            {
                                throw;
                            }
                        }
                    }
                }

                connection.Close();
            }
        }

        /// <summary>
        /// Creates the tables in th data base.
        /// </summary>
        public void Create()
        {
            using (var connection = new SQLiteConnection(Database.Connection.ConnectionString))
            {
				connection.Open();

                var existingTables = new List<string>();

                using (var command = new SQLiteCommand(connection))
                {
                    // Only the name column is selected, so each row adds exactly one table name.
                    command.CommandText = "SELECT name FROM sqlite_master WHERE type='table'";

                    var reader = command.ExecuteReader();

                    var propertiesNumber = reader.FieldCount;
                    while (reader.Read())
                    {
                        for (var i = 0; i < propertiesNumber; i++)
                        {
                            existingTables.Add(reader.GetValue(i) as string);
                        }
                    }
                }

                using (var command = new SQLiteCommand(connection))
                {
                    var tables =
                        GetType()
                            .GetProperties(BindingFlags.Instance | BindingFlags.Public)
                            .Where(p => p.PropertyType.IsGenericType && typeof(DbSet<>).IsAssignableFrom(p.PropertyType.GetGenericTypeDefinition()));

                    foreach (var table in tables)
                    {
                        var tableType = table.PropertyType.GetGenericArguments().ElementAt(0);
                        // The check compares against the entity type's simple name, so it holds
                        // only while table names equal class names; running Create twice leaves
                        // existing tables untouched.
                        if (!existingTables.Contains(tableType.Name))
                        {
                            command.CreateTable(tableType);
                        }
                    }
                }

                connection.Close();
            }
        }

        /// <summary>
        /// Attaches an entity to the context.
        /// </summary>
        /// <typeparam name="T">The type of the entity.</typeparam>
        /// <param name="entity">The entity to attach.</param>
        public void Attach<T>(T entity) where T : class, new()
		{
		    ((IObjectContextAdapter)this).ObjectContext.AttachTo(m_tableNamesProvider.GetTableName<T>(), entity);
		}

        /// <summary>
        /// Sets the state or the row with the specified entity to the specified state.
        /// </summary>
        /// <typeparam name="T">The type of the entity row to set the state for.</typeparam>
        /// <param name="entity">The entity the state to set for.</param>
        /// <param name="state">The state to set.</param>
        public void SetState<T>(T entity, System.Data.Entity.EntityState state) where T : class, new()
		{
		    ((IObjectContextAdapter)this).ObjectContext.ObjectStateManager.ChangeObjectState(entity, state);
		}

        /// <summary>
        /// Return the current maximum value for the an entit yproperty with the specified realtion name.
        /// </summary>
        /// <typeparam name="T">The type of the entity property.</typeparam>
        /// <typeparam name="Table">The entity type.</typeparam>
        /// <returns>The current maximum identifier.</returns>
        public T GetMaxId<T, Table>() where T : struct where Table : class, new()
        {
            return m_queryProvider.GetMaxId<T, Table>();
        }

        /// <summary>
        /// Return the current maximum value for the specified table and column name.
        /// </summary>
        /// <typeparam name="T">The type of the column.</typeparam>
        /// <typeparam name="Table">The entity type.</typeparam>
        /// <returns>The current maximum identifier.</returns>
        public T GetMaxId<T, Table>(object columnName) where T : struct where Table : class, new()
        {
            return m_queryProvider.GetMaxId<T, Table>(columnName);
        }

        public void SetNextId(object entity)
        {

        }

        /// <summary>
        /// Return the current maximum value for the specified table and column name.
        /// </summary>
        /// <typeparam name="T">The type of the column.</typeparam>
		/// <param name="table">The entity type.</param>
		/// <param name="columnName">The name of the property of the type associated with the table to get the max identifier.</param>
        /// <returns>The current maximum identifier.</returns>
        public T GetMaxId<T>(object table, object columnName) where T : struct
        {
            return m_queryProvider.GetMaxId<T>(table, columnName);
        }

        /// <summary>
        /// Drop the table associated with the current entity.
        /// </summary>
        /// <typeparam name="T">The type of the entity.</typeparam>
        /// <param name="cmd">The sqlite command to execute.</param>
        [Obsolete("not used anymore", true)]
        private void dropTable<T>(SQLiteCommand cmd) where T : class, new()
        {
            cmd.DropTable<T>();
        }

        /// <summary>
        /// Creates a table associated with the current entity.
        /// </summary>
        /// <typeparam name="T">The type of the entity.</typeparam>
        /// <param name="cmd">The sqlite command to execute.</param>
        [Obsolete("not used", true)]
        private void createTable<T>(SQLiteCommand cmd) where T : class, new()
        {
            cmd.CreateTable<T>(default(string));
        }


		/// <summary>
		/// Holds the path after normalisation, not the string passed to the constructor.
		/// </summary>
		public string FileName { get { return m_fileName; }}

		static string checkFileName(string fileName)
		{
			// For input such as "Data Source=app.db" the part after the first "=" is kept, up to any
			// following ";" and without surrounding spaces.
			if (fileName.Contains("="))
			{
				fileName = fileName.Substring(fileName.IndexOf('=') + 1).Split(';')[0].Trim();
			}

            // Only when the directory is missing is the path adjusted, and only a bare file name
            // is moved into the Databases folder under application data; a path whose directory
            // does not exist is returned unchanged and is not created.
            if (!Directory.Exists(Path.GetDirectoryName(fileName)))
			{
                var directoryPath = Path.GetDirectoryName(fileName);
                if (string.IsNullOrEmpty(directoryPath))
                {
                    directoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Databases");
                    if (!Directory.Exists(directoryPath))
                    {
                        Directory.CreateDirectory(directoryPath);
                    }

					fileName = Path.Combine(directoryPath, fileName);
                }
			}

			return fileName;
		}
	}
}
