using System;
using System.Collections.Generic;
using System.Linq;

using Dalrotia.SystemSpeedup.Infrastructure.Database;

namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
    /// <summary>
    /// Creates a table or brings an existing one up to its declared layout, recording versions in
    /// the DbSchema table.
    /// </summary>
    public class TableCreator
    {
        readonly IDatabaseService _database;

        public TableCreator(IDatabaseService database)
        {
            _database = database;
        }

        void CreateTable(IDatabaseTable table)
        {
            var name = table.GetName();

            _database.Create(name, TableHelper.GetColumns(table));

            var indexes = table.Index();

            if (indexes != null)
            {
                foreach (var index in indexes)
                {
                    _database.Index(name, index.Item1, index.Item2);
                }
            }

            var version = table.Version();

            // Not all tables have a database schema entry (the DbSchema table)
            if (version >= 0)
            {
                // This insert needs the DbSchema table to exist, so it must be set up before every
                // other table.
                var values = new Dictionary<string, string> { { DbSchemaTableColumn.Name.ToString(), name }, 
                                                              { DbSchemaTableColumn.Version.ToString(), version.ToString() } };
                _database.Insert(DbSchemaTable.Name, values);
            }
        }

        void RecreateTable(IDatabaseTable table)
        {
            var name = table.GetName();

            // Drop the table and remove registry from dbschema

            _database.Drop(name);
            // The old schema entry is removed first, so CreateTable's insert does not leave two
            // rows for one name.
            _database.Delete(DbSchemaTable.Name, new Dictionary<string, string>
            {
                {DbSchemaTableColumn.Name.ToString(), name} // {column,value} for WHERE clause
            });

            CreateTable(table);
        }

        /// <summary>
        /// Indexes are dropped and made again by name, so changes to the index columns take effect
        /// on migration.
        /// </summary>
        void RecreateTableIndexes(IDatabaseTable table)
        {
            var indexes = table.Index();

            if (indexes == null || !indexes.Any())
            {
                return;
            }

            var tableName = table.GetName();

            foreach (var index in indexes)
            {
                // A table with no indexes returns early, so its old indexes are left as they are.
                _database.DropIndex(index.Item1);
                _database.Index(tableName, index.Item1, index.Item2);
            }
        }

        /// <summary>
        /// Look in the specified table for the layout columns
        /// If the table holds a column that is not in the layout, the function returns null
        /// If the table is missing, the function returns null
        /// If any columns are missing from the layout, the function returns the missing columns list
        /// If the table and its layout are fine, the function returns an empty dictionary
        /// </summary>
        Dictionary<object, DatabaseDataType> GetMissingTableColumns(IDatabaseTable table)
        {
            // To get the table's schema the PRAGMA table_info command is executed
            // The results contain the column index, its name and its type
            // cid   name       type                 notnull  dflt_value  pk  
            // 0     id         INTEGER              1                    1   
            // 1     location   NVARCHAR             1                    0   
            var result = _database.Pragma($"table_info({table.GetName()})");

            // The required columns are missing so there is nothing to be altered
            if (result == null || !result.Any())
                return null;

            // Holds only the layout columns that are absent or whose stored type is not in the
            // mapped SQL text.
            var missingColumns = new Dictionary<object, DatabaseDataType>();

            var layout = table.Layout();

            // Check the required columns against the ones from the database
            // Check only for missing columns. Ignore the extra columns
            foreach (var layoutItem in layout)
            {
                var columnExists = false;

                // A column is matched by name and by its stored type being part of the mapped SQL
                // definition.
                foreach (var tableItem in result)
                {
                    // Compare the required column name with the found one
                    // Since SQLite has a weak typing policy we compare just 
                    // if the database value string is contained in the requested value string
                    // e.g. column "Reason" requests "NVARCHAR NOT NULL DEFAULT ''" while the db values is "NVARCHAR"
                    if (tableItem["name"].Equals(layoutItem.Key.ToString()) &&
                        TableHelper.ToDataType(layoutItem.Value).Contains(tableItem["type"]))
                    {
                        columnExists = true;
                        break;
                    }
                }

                if (!columnExists)
                {
                    missingColumns.Add(layoutItem.Key, layoutItem.Value);
                }
            }

            // Now check for columns removed from layout
            foreach (var tableItem in result)
            {
                // One stored column that the layout lacks makes the whole result null, which means
                // the table is rebuilt.
                var columnMissing = true;

                foreach (var layoutItem in layout)
                {
                    if (tableItem["name"].Equals(layoutItem.Key.ToString()))
                    {
                        columnMissing = false;
                        break;
                    }
                }

                if (columnMissing)
                {
                    return null; // found at least one column missing in the layout so the table needs to be recreated
                }
            }

            return missingColumns;
        }

        /// <summary>
        /// Columns are added one ALTER at a time; a failure on any of them drops and rebuilds the
        /// whole table, losing its rows.
        /// </summary>
        void AddColumnsToTable(IDatabaseTable table, Dictionary<object, DatabaseDataType> columns)
        {
            try
            {
                var tableName = table.GetName();

                var sqliteColumns = TableHelper.GetColumns(columns);

                foreach (var keyValue in sqliteColumns)
                {
                    _database.Alter(tableName, new Dictionary<string, string> { { keyValue.Key, keyValue.Value } });
                }

                // The version is raised only after every column has been added.
                UpdateDbSchema(table, tableName);
            }
            catch
            {
                // ALTER TABLE fails when the converted column is not null without default value
                // It means that the data is converted properly but the column is not really new to the table

                RecreateTable(table);
            }
        }

        void UpdateDbSchema(IDatabaseTable table, string tableName)
        {
            _database.Update(DbSchemaTable.Name,
                             new Dictionary<string, string> { { DbSchemaTableColumn.Version.ToString(), table.Version().ToString() } },
                             new Dictionary<string, string> { { DbSchemaTableColumn.Name.ToString(), tableName } });
        }

        /// <summary>
        /// Acts only when a DbSchema entry exists and its version differs from Version(). A table
        /// without an entry is left untouched.
        /// </summary>
        void MigrateTable(IDatabaseTable table)
        {
            var tableName = table.GetName();

            var findCriteria = new Dictionary<string, string> { { DbSchemaTableColumn.Name.ToString(), tableName } };

            var rows = _database.Select(DbSchemaTable.Name, findCriteria);

            if (rows.Any())
            {
                // The required table entry exists in the DbSchema table

                if (TableHelper.ToInt(rows[0][DbSchemaTableColumn.Version.ToString()]) != table.Version())
                {
                    // Required versions differ so try to auto migrate the missing columns

                    var previousVersion = TableHelper.ToInt(rows[0][DbSchemaTableColumn.Version.ToString()]);
                    // Null here means the table is missing or has extra columns, so it falls
                    // through to the branch below, which rebuilds the table.
                    var missingColumns = GetMissingTableColumns(table);
                    if (missingColumns != null && missingColumns.Any() && table.CanMigrate(previousVersion))
                    {
                        // There are missing columns so now we try to add them
                        AddColumnsToTable(table, missingColumns);
                    }
                    else if (missingColumns == null || !table.CanMigrate(previousVersion))
                    {
                        // Rebuilding drops every stored row of this table.
                        RecreateTable(table);
                        // The table can't migrate from its current version (by schema) to the new one due to massive updates
                        // We need to simply recreate the table
                    }
                    else
                    {
                        // Nothing to add, only the schema version is updated
                        UpdateDbSchema(table, tableName);
                    }

                    // Runs after every migration path, including a rebuild, so indexes match the
                    // current declaration.
                    RecreateTableIndexes(table);

                    if (table is IDatabaseTableEx)
                    {
                        ((IDatabaseTableEx)table).AfterMigration(_database, previousVersion);
                    }
                }
            }
        }


        /// <summary>
        /// Creates a missing table and calls AfterCreation; an existing table goes through
        /// migration instead.
        /// </summary>
        public void Setup(IDatabaseTable table)
        {
            if (!_database.Exists(table.GetName()))
            {
                CreateTable(table);

                if (table is IDatabaseTableEx)
                {
                    ((IDatabaseTableEx)table).AfterCreation(_database);
                }
            }
            else
            {
                MigrateTable(table);
            }
        }
    }
}
