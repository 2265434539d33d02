using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Optimizer.Infrastructure.Database;

namespace Dalrotia.Optimizer.Core.Host.Database
{
    public class TableCreator
    {
        private readonly IDatabaseService _database;

        public TableCreator(IDatabaseService database)
        {
            _database = database;
        }

        private void CreateTable(IDatabaseTable table)
        {
            var tableName = table.GetName();

            _database.Create(tableName, TableHelper.GetColumns(table));

            var indexes = table.Index();
            if (indexes != null)
            {
                foreach (var index in indexes)
                {
                    _database.Index(tableName, index.Item1, index.Item2);
                }
            }

            var version = table.Version();
            // A negative version writes no DbSchema row, so MigrateTable later finds no record for
            // this table and leaves it untouched.
            if (version >= 0)
            {
                _database.Insert("DbSchema", new Dictionary<string, string>()
                {
                    { DbSchemaTableColumn.Name.ToString(), tableName },
                    { DbSchemaTableColumn.Version.ToString(), version.ToString() }
                });
            }
        }

        private void RecreateTable(IDatabaseTable table)
        {
            var tableName = table.GetName();

            _database.Drop(tableName);
            // The schema row is removed before CreateTable inserts a fresh one, so the table ends
            // up with a single row holding the new version.
            _database.Delete("DbSchema", new Dictionary<string, string>()
            {
                { DbSchemaTableColumn.Name.ToString(), tableName }
            });

            CreateTable(table);
        }

        private void RecreateTableIndexes(IDatabaseTable table)
        {
            var indexes = table.Index();
            if (indexes == null || !indexes.Any())
            {
                return; // No indexes for this table
            }

            var tableName = table.GetName();
            foreach (var index in indexes)
            {
                // Each index is dropped by name and then created again, so a changed column list
                // for an existing index name takes effect.
                _database.DropIndex(index.Item1);
                _database.Index(tableName, index.Item1, index.Item2);
            }
        }

        private Dictionary<object, DatabaseDataType> GetMissingTableColumns(IDatabaseTable table)
        {
            var result = _database.Pragma(String.Format("table_info({0})", table.GetName()));
            if (result == null || !result.Any())
            {
                return null; // Some error happened while receiving data
            }

            var missingColumns = new Dictionary<object, DatabaseDataType>();
            var layout = table.Layout();

            foreach (var column in layout)
            {
                bool columnFound = false;
                foreach (var dbColumn in result)
                {
                    // A column counts as present only when both its name and its type match, so a
                    // layout column whose type changed is reported as missing.
                    if (dbColumn["name"].Equals(column.Key.ToString()) &&
                        TableHelper.ToDataType(column.Value).Contains(dbColumn["type"]))
                    {
                        columnFound = true;
                        break;
                    }
                }

                if (!columnFound)
                {
                    missingColumns.Add(column.Key, column.Value);
                }
            }

            // Newly found columns are not supported!
            foreach (var dbColumn in result)
            {
                // Any column in the database that the layout lacks makes the whole result null,
                // and MigrateTable then rebuilds the table.
                bool columnNotFound = false;
                foreach (var column in layout)
                {
                    // columnNotFound is set to true when a layout column with this name exists.
                    if (dbColumn["name"].Equals(column.Key.ToString()))
                    {
                        columnNotFound = true;
                        break;
                    }
                }

                if (!columnNotFound)
                {
                    return null;
                }
            }

            return missingColumns;
        }

        private void AddColumnsToTable(IDatabaseTable table, Dictionary<object, DatabaseDataType> columns)
        {
            try
            {
                var tableName = table.GetName();

                // Alter is called once per column. If any call throws, the catch rebuilds the
                // whole table, which drops the columns already added along with the rows.
                foreach (var column in TableHelper.GetColumns(columns))
                {
                    _database.Alter(tableName,
                        new Dictionary<string, string>()
                        { 
                            { column.Key, column.Value }
                        }
                    );
                }

                // The stored version is updated only after every column has been added.
                UpdateDbSchema(table, tableName);
            }
            catch
            {
                RecreateTable(table);
            }
        }

        private void UpdateDbSchema(IDatabaseTable table, string tableName)
        {
            _database.Update("DbSchema",
                new Dictionary<string, string>()
                {
                    { DbSchemaTableColumn.Version.ToString(), table.Version().ToString() }
                },
                new Dictionary<string, string>()
                { 
                    { DbSchemaTableColumn.Name.ToString(), tableName } 
                }
            );
        }

        private void MigrateTable(IDatabaseTable table)
        {
            var tableName = table.GetName();

            var selectWhere = new Dictionary<string, string>()
            {
                { DbSchemaTableColumn.Name.ToString(), tableName }
            };

            var records = _database.Select("DbSchema", selectWhere);
            // Nothing happens, not even the index rebuild, when there is no DbSchema row or when
            // the stored version equals table.Version().
            if (records.Any() && TableHelper.ToInt(records[0][DbSchemaTableColumn.Version.ToString()]) != table.Version())
            {
                var oldVersion = TableHelper.ToInt(records[0][DbSchemaTableColumn.Version.ToString()]);

                var missingColumns = GetMissingTableColumns(table);
                // Example: stored version 2, table version 3, CanMigrate(2) true and one missing
                // column, so Alter adds the column and DbSchema is set to 3. If no columns are
                // missing, the last branch only updates the version. A null result or a false
                // CanMigrate rebuilds the table.
                if (missingColumns != null && missingColumns.Any() && table.CanMigrate(oldVersion))
                {
                    AddColumnsToTable(table, missingColumns);
                }
                else if (missingColumns == null || !table.CanMigrate(oldVersion))
                {
                    RecreateTable(table);
                }
                else // Only metadata has changed
                {
                    UpdateDbSchema(table, tableName);
                }

                // This runs after every branch, so after a rebuild the indexes CreateTable just
                // made are dropped and created a second time.
                RecreateTableIndexes(table);

                // The hook gets the version read from DbSchema before any of the steps above
                // changed it.
                if (table is IDatabaseTableEx)
                {
                    ((IDatabaseTableEx)table).AfterMigration(_database, oldVersion);
                }
            }
        }

        public void Setup(IDatabaseTable table)
        {
            // The existence check alone chooses between creating and migrating.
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
