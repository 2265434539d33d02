using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Unity;
using Xunit;

namespace Dalrotia.SystemSpeedup.Tests
{
    public class SpeedupDatabaseTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ssdb-" + Guid.NewGuid().ToString("N"));

        public SpeedupDatabaseTests() { Directory.CreateDirectory(_dir); }

        public void Dispose() { try { Directory.Delete(_dir, true); } catch (IOException) { } }

        private IDatabaseService Open(UnityContainer container)
        {
            var module = container.Resolve<Module>();
            module.DatabaseName = Path.Combine(_dir, "brain.sqlite");
            module.Initialize();
            return container.Resolve<IDatabaseService>();
        }

        // brain.sqlite of an older version whose UserBenefits table had a column the layout no longer has and lacked
        // one it has now: the host's start brings the table to the current layout.
        [Fact]
        public void OlderTableWithADroppedAndANewColumnGetsTheCurrentLayout()
        {
            using (var container = new UnityContainer())
            {
                var db = Open(container);
                db.Drop(UserBenefitsTable.Name);
                db.Create(UserBenefitsTable.Name, new Dictionary<string, string> { { "Id", "INTEGER PRIMARY KEY" }, { "Type", "INTEGER" }, { "Amount", "INTEGER" }, { "Date", "DATETIME" } });
                db.Update(DbSchemaTable.Name, new Dictionary<string, string> { { "Version", "0" } }, new Dictionary<string, string> { { "Name", UserBenefitsTable.Name } });
                db.Dispose();
            }

            using (var container = new UnityContainer())
            {
                var db = Open(container);
                var columns = db.Pragma($"table_info({UserBenefitsTable.Name})").Select(c => c["name"]).ToList();
                Assert.Equal(new[] { "Id", "Type", "Value", "Date" }, columns);
                db.Dispose();
            }
        }

        // An insert whose map holds a raw SQL value ("?" tag) binds the other values to their own columns.
        [Fact]
        public void InsertWithARawSqlValueStoresEachValueInItsColumn()
        {
            using (var container = new UnityContainer())
            {
                var db = Open(container);
                Assert.True(db.Insert(UserBenefitsTable.Name, new Dictionary<string, string> { { "Type", "3" }, { "Date", "?date('now')" }, { "Value", "700" } }));
                var row = db.Select(UserBenefitsTable.Name, new Dictionary<string, string> { { "Type", "3" } }).Single();
                Assert.Equal("700", row["Value"]);
                Assert.Equal(DateTime.UtcNow.ToString("yyyy-MM-dd"), row["Date"]);
                db.Dispose();
            }
        }

        // A bulk insert with a row that breaks a constraint (an Id already taken) keeps none of its rows and is reported
        // as failed, and so is a column add that fails (the column is there).
        [Fact]
        public void FailedWritesAreReportedAsFailed()
        {
            using (var container = new UnityContainer())
            {
                var db = Open(container);
                var rows = new[] { "1", "2" }.Select(type => new Dictionary<string, string> { { "Id", "900" }, { "Type", type } }).ToList();
                Assert.False(db.BulkInsert(UserBenefitsTable.Name, rows));
                Assert.Empty(db.Select(UserBenefitsTable.Name, new Dictionary<string, string> { { "Id", "900" } }));
                Assert.False(db.Alter(UserBenefitsTable.Name, new Dictionary<string, string> { { "Type", "INTEGER" } }));
                db.Dispose();
            }
        }
    }
}
