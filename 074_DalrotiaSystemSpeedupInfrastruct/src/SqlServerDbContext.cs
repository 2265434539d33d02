using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Linq;
using System.Linq.Expressions;
using System.IO;
using System;

namespace Dalrotia.SystemSpeedup.Infrastructure.Domain
{
    /// <summary>
    /// Represents a session with the data base.
    /// </summary>
    public class SqlServerDbContext : DbContext, IQueryProvider
    {
        private static ITableNamesProvider m_tableNamesProvider;

        protected IQueryProvider m_queryProvider;

        /// <summary>
        /// The argument is passed straight to DbContext, so it may be a full connection string or a
        /// connection-string name.
        /// </summary>
        public SqlServerDbContext(string connectionString) : base(connectionString)
        {
            m_queryProvider = new QueryProvider(this);

            // Static and shared across instances: the first constructed context type decides the
            // table names used by Attach for all later ones.
            if (m_tableNamesProvider == null)
            {
                m_tableNamesProvider = new TableNamesProvider(GetType());
            }
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Keeps table names unpluralised, matching the SQLite context's mapping.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();

            base.OnModelCreating(modelBuilder);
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
        /// Return the current maximum value for the an entity property with the specified realtion name.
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

        /// <summary>
        /// Return the current maximum value for the specified table and column name.
        /// </summary>
        /// <typeparam name="T">The type of the column.</typeparam>
        /// <param name="table">The name of the table to get a maximum identifier for.</param>
        /// <param name="columnName">The column name to get a maximum identifier for.</param>
        /// <returns>The current maximum identifier.</returns>
        public T GetMaxId<T>(object table, object columnName) where T : struct
        {
            return m_queryProvider.GetMaxId<T>(table, columnName);
        }

        #region static functions

        /// <summary>
        /// Creates local database connection string.
        /// </summary>
        /// <param name="filename">The file name.</param>
        public static string CreateLocalDbConnectionString(string filename)
        {
            // The catalog name is the file name without its extension, for example
            // "C:\Data\app.mdf" gives "app".
            var initialCatalog = Path.GetFileName(filename);
            var ext = Path.GetExtension(filename);
            if (!string.IsNullOrEmpty(ext))
            {
                initialCatalog = initialCatalog.Substring(0, initialCatalog.Length - ext.Length);
            }

            // The cast to object picks the two-argument overload instead of calling this method
            // again.
            return CreateLocalDbConnectionString((object)filename, initialCatalog);
        }

        /// <summary>
        /// Creates local database connection string with default parameters.
        /// </summary>
        /// <param name="filename">The file name.</param>
        /// <param name="initialCatalog">The initial catalog.</param>
        public static string CreateLocalDbConnectionString(object filename, object initialCatalog)
        {
            // Uses the LocalDB v11.0 instance with integrated security and multiple active result
            // sets switched on.
            return CreateLocalDbConnectionString(filename, initialCatalog, @"(localdb)\v11.0", true, true);
        }

        /// <summary>
        /// Creates the local database connection string.
        /// </summary>
        /// <param name="filename">The file name.</param>
        /// <param name="initialCatalog">The initial catalog.</param>
        /// <param name="dataSource">The data source.</param>
        /// <param name="integratedSecurity">if set to <c>true</c> to use integrated security.</param>
        /// <param name="multipleActiveResults">if set to <c>true</c> to use multiple active result sets.</param>
        public static string CreateLocalDbConnectionString(object filename, object initialCatalog, object dataSource, bool integratedSecurity, bool multipleActiveResults)
        {
            var fileName = filename.ToString();
            // Only a bare file name is moved under application data in a Databases folder, created
            // if needed; a path with a missing directory is left as given.
            if (!Directory.Exists(Path.GetDirectoryName(fileName.ToString())))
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

            // Booleans are written as "True" or "False", and values are not quoted, so a path
            // containing ";" would split the connection string.
            return string.Join(";", new[]
            {
                "Data Source = " + dataSource,
                "Initial Catalog = " + initialCatalog,
                "AttachDbFilename = " + fileName,
                "Integrated Security = " + integratedSecurity,
                "MultipleActiveResultSets = " + multipleActiveResults
            });
        }
        #endregion
    }
}
