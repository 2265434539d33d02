/*
 * Brings one table definition in line with the database: Setup creates a missing table or migrates
 * an existing one. Versions live in a schema table with one row per table name; CreateTable adds
 * that row, RecreateTable deletes it and UpdateDbSchema rewrites it. MigrateTable compares the
 * stored version with Version(). On a difference it adds missing columns, drops and recreates the
 * table, or only bumps the version, then rebuilds indexes and passes the old version to
 * IDatabaseTableEx.AfterMigration.
 */
using System.Data;
using System.Linq;

namespace Dalrotia.GameBooster.Core.Host.Database
{
    public class TableCreator
    {
        private readonly IDatabaseService _database;

        public TableCreator(IDatabaseService database)
        {
            _database = database;
        }

        /// <summary>
        /// The schema row is written only when Version() &gt;= 0. A table with a negative version
        /// is never tracked, so Setup later finds it existing with no row and MigrateTable returns
        /// early.
        /// </summary>
        private void CreateTable(IDatabaseTable table)
        {
            var tableName = table.Name();

            // create new table
            _database.Create(tableName, TableHelper.GetColumns(table));
            // create indexes
            var indexes = table.Index();
            if (indexes != null)
            {
                foreach (var tuple in indexes)
                {
                    _database.Index(tableName, tuple.Item1, tuple.Item2);
                }
            }

            // update creation timestamp and version
            var version = table.Version();
            if (version >= 0)
            {
                _database.Insert("DbSchema", new System.Collections.Generic.Dictionary<string, string>
                {
                    {DbSchemaTableColumn.Name.ToString(), tableName},
                    {DbSchemaTableColumn.Version.ToString(), version.ToString()}
                });
            }
        }

        /// <summary>
        /// Dropping the table discards its rows. The old schema row is deleted before CreateTable
        /// inserts a new one, which keeps one row per table name.
        /// </summary>
        private void RecreateTable(IDatabaseTable table)
        {
            var tableName = table.Name();

            // drop existing table
            _database.Drop(tableName);
            // remove old version
            _database.Delete("DBSchema",
                new System.Collections.Generic.Dictionary<string, string>
                {
                    {DbSchemaTableColumn.Name.ToString(), tableName}
                });

            // create new table
            CreateTable(table);
        }

        /// <summary>
        /// Each index is dropped and created again so that a changed column list takes effect.
        /// Tables that return null or no indexes are left alone.
        /// </summary>
        private void RecreateTableIndexes(IDatabaseTable table)
        {
            var indexes = table.Index();
            if (indexes == null || !indexes.Any())
                return;

            var tableName = table.Name();
            foreach (var tuple in indexes)
            {
                _database.DropIndex(tuple.Item1);
                _database.Index(tableName, tuple.Item1, tuple.Item2);
            }
        }

        private System.Collections.Generic.Dictionary<object, DatabaseDataType> GetMissingTableColumns(
            IDatabaseTable table)
        {
            var result = _database.Pragma($"table_info({table.Name()})");
            if (result == null || !result.Any())
                return null;

            var missingColumns = new System.Collections.Generic.Dictionary<object, DatabaseDataType>();
            var layout = table.Layout();

            // check whether new columns were added 
            // note: no columns were removed or modified
            foreach (var column in layout)
            {
                // reconstruct table array
                var columnExists = false;
                foreach (var item in result)
                {
                    // A column matches when the names are equal and the mapped SQL text contains
                    // the reported type; for example, stored type INTEGER matches "INTEGER NOT
                    // NULL DEFAULT 0". A column with the same name but another type counts as
                    // missing.
                    if (item["name"].Equals(column.Key.ToString()) &&
                        TableHelper.ToDataType(column.Value).Contains(item["type"]))
                    {
                        columnExists = true;
                        break;
                    }
                }
                if (!columnExists)
                    missingColumns.Add(column.Key, column.Value);
            }

            // check whether content changes occurred
            // interrupt migration, if entries were removed
            foreach (var item in result)
            {
                var columnExists = false;
                foreach (var column in layout)
                {
                    if (!item["name"].Equals(column.Key.ToString())) continue;
                    columnExists = true;
                    break;
                }

                // removing entities is no option
                if (!columnExists)
                    return null;
            }

            return missingColumns;
        }

        /// <summary>
        /// Each missing column is added with its own Alter call, and then the stored version is
        /// raised. Any exception, from Alter or from UpdateDbSchema, makes the catch drop and
        /// recreate the table instead.
        /// </summary>
        private void AddColumnsToTable(IDatabaseTable table,
            System.Collections.Generic.Dictionary<object, DatabaseDataType> columns)
        {
            try
            {
                var tableName = table.Name();

                // iterate over missing entries only
                foreach (var column in TableHelper.GetColumns(columns))
                {
                    _database.Alter(tableName,
                        new System.Collections.Generic.Dictionary<string, string> {{column.Key, column.Value}});
                }

                // update version in modified table
                UpdateDbSchema(table, tableName);
            }
            catch
            {
                // recreate on error
                RecreateTable(table);
            }
        }

        private void UpdateDbSchema(IDatabaseTable table, string tableName)
        {
            _database.Update("DBSchema", new System.Collections.Generic.Dictionary<string, string>
                    {
                        {DbSchemaTableColumn.Version.ToString(), table.Version().ToString()}
                    },
                new System.Collections.Generic.Dictionary<string, string>
                {
                    {DbSchemaTableColumn.Name.ToString(), tableName}
                });
        }

        /// <summary>
        /// Does nothing when the table has no schema row. Any difference from Version(), higher or
        /// lower, starts a migration.
        /// </summary>
        private void MigrateTable(IDatabaseTable table)
        {
            var tableName = table.Name();
            var where = new System.Collections.Generic.Dictionary<string, string>
            {
                {DbSchemaTableColumn.Name.ToString(), tableName}
            };
            var table2 = _database.Select("DBSchema", where);
            if (!table2.Any())
                return;

            var dbSchemaVersion = TableHelper.ToInt(table2[0][DbSchemaTableColumn.Version.ToString()]);

            if (dbSchemaVersion != table.Version())
            {
                // Holds the same stored version read above; this is the value CanMigrate and
                // AfterMigration receive.
                var prePreviousDbSchemaVersion = TableHelper.ToInt(table2[0][DbSchemaTableColumn.Version.ToString()]);

                var missingEntries = GetMissingTableColumns(table);
                // For example, with stored 6 and Version() 7: if the layout gained a column and
                // CanMigrate(6) is true, the column is added. If the comparison gave null or
                // CanMigrate refuses, the table is rebuilt. If nothing is missing, only the
                // version is updated.
                if (missingEntries != null && missingEntries.Any() &&
                    table.CanMigrate(prePreviousDbSchemaVersion))
                {
                    AddColumnsToTable(table, missingEntries);
                }
                else if (missingEntries == null || !table.CanMigrate(prePreviousDbSchemaVersion))
                {
                    RecreateTable(table);
                }
                else
                {
                    UpdateDbSchema(table, tableName);
                }

                // note: as long we recreate _every_ _time_ applying backwards-compatible
                // changes, our indexes will be valid and up-to-date
                RecreateTableIndexes(table);

                // process custom migration, if any
                if (table is IDatabaseTableEx)
                    ((IDatabaseTableEx) table).AfterMigration(_database, prePreviousDbSchemaVersion);
            }
        }

        /// <summary>
        /// AfterCreation runs only on first creation. An existing table goes through MigrateTable,
        /// which calls AfterMigration only when the versions differ.
        /// </summary>
        public void Setup(IDatabaseTable table)
        {
            if (_database.Exists(table.Name()))
            {
                MigrateTable(table);
                return;
            }

            // we could have missing tables
            CreateTable(table);

            // check for migration classes
            if (table is IDatabaseTableEx)
                ((IDatabaseTableEx) table).AfterCreation(_database);
        }
    }
}
