// Creates or migrates one table and keeps its version in DbSchema (missing from the first commit;
// written after the same class of the GameBooster database, 108, for this part's IDatabaseTable).
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Optimizer.Infrastructure.Database;

namespace Dalrotia.PrivacyPal.Core.Database
{
    public class TableCreator
    {
        /// <summary>
        /// Every table operation and every DbSchema version row goes through this service.
        /// </summary>
        private readonly IDatabaseService _database;

        public TableCreator(IDatabaseService database)
        {
            _database = database;
        }

        /// <summary>
        /// AfterCreation runs only when the table is new; a rebuild inside Migrate calls
        /// AfterMigration instead.
        /// </summary>
        public void Setup(IDatabaseTable table)
        {
            if (_database.Exists(table.GetName()))
            {
                Migrate(table);
                return;
            }
            Create(table);
            (table as IDatabaseTableEx)?.AfterCreation(_database);
        }

        private void Create(IDatabaseTable table)
        {
            var name = table.GetName();
            _database.Create(name, TableHelper.GetColumns(table));
            // A null index list means no indexes; each tuple's two items are passed to Index as
            // they are.
            foreach (var index in table.Index() ?? new List<System.Tuple<string, List<string>>>())
                _database.Index(name, index.Item1, index.Item2);
            // Only versions of 0 or more get a DbSchema row; a table with a negative version has
            // none, so Migrate later finds no row and leaves it alone.
            if (table.Version() >= 0)
                _database.Insert(DbSchemaTable.Name, new Dictionary<string, string>
                {
                    { DbSchemaTableColumn.Name.ToString(), name },
                    { DbSchemaTableColumn.Version.ToString(), table.Version().ToString() }
                });
        }

        private void Migrate(IDatabaseTable table)
        {
            var name = table.GetName();
            var where = new Dictionary<string, string> { { DbSchemaTableColumn.Name.ToString(), name } };
            var rows = _database.Select(DbSchemaTable.Name, where);
            // A table without a DbSchema row is never migrated or rebuilt.
            if (!rows.Any())
                return;
            var previous = TableHelper.ToInt(rows[0][DbSchemaTableColumn.Version.ToString()]);
            if (previous == table.Version())
                return;
            // If CanMigrate refuses the stored version, or the stored table has a column the
            // layout lacks, the code falls through to the rebuild below.
            if (table.CanMigrate(previous))
            {
                // columns the stored table lacks are added; an unknown stored column forces a rebuild
                var stored = _database.Pragma("table_info(" + name + ")").Select(r => r["name"]).ToList();
                var layout = table.Layout();
                // Names compare as exact strings: stored id and name with a layout of id, name and
                // age adds only age; stored id and old forces a rebuild.
                if (stored.All(s => layout.Keys.Any(k => k.ToString() == s)))
                {
                    foreach (var column in TableHelper.GetColumns(layout).Where(c => !stored.Contains(c.Key)))
                        _database.Alter(name, new Dictionary<string, string> { { column.Key, column.Value } });
                    _database.Update(DbSchemaTable.Name, new Dictionary<string, string> { { DbSchemaTableColumn.Version.ToString(), table.Version().ToString() } }, where);
                    (table as IDatabaseTableEx)?.AfterMigration(_database, previous);
                    return;
                }
            }
            _database.Drop(name);
            // The schema row is removed before Create inserts a fresh one, so the table keeps a
            // single version row; the dropped table's data is lost, and AfterMigration still
            // receives the old version.
            _database.Delete(DbSchemaTable.Name, where);
            Create(table);
            (table as IDatabaseTableEx)?.AfterMigration(_database, previous);
        }
    }
}
