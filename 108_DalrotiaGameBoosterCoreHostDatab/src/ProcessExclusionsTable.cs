/*
 * Defines the ProcessExclusions layout at version 7, plus the data steps that TableCreator runs
 * through AfterMigration after any column changes. Each block is gated on the version the table
 * had before. A table coming from version 1 runs every block in the order written: the <2 block,
 * then de-duplication (<6), then the <4, <5 and <7 insertions. A newly created table gets no rows
 * from this class, since AfterCreation does nothing.
 */
using System.Collections.Generic;
using Dalrotia.GameBooster.Core.Contracts;

namespace Dalrotia.GameBooster.Core.Host.Database
{
    public class ProcessExclusionsTable : IDatabaseTableEx
    {
        public void AfterCreation(IDatabaseService database)
        {
        }

        /// <summary>
        /// previousVersion is the version stored in the schema table before migration; TableCreator
        /// calls this only when that value differs from Version().
        /// </summary>
        public void AfterMigration(IDatabaseService database, int previousVersion)
        {
            // version up to 2 (GBO-3060)
            // names of applications must be equal to process names, not friendly names
            if (previousVersion < 2)
            {
                // steam might exist
                database.BulkDelete(Name(),
                    new List<Dictionary<string, string>>
                    {
                        new Dictionary<string, string> {{"Name", "Steam"}},
                        new Dictionary<string, string> {{"Name", "Battle.net"}},
                        new Dictionary<string, string> {{"Name", "Origin"}}
                    });

                // skype, mumble, discord, ventrilo might not exist
                database.BulkInsert(Name(),
                    new List<Dictionary<string, string>>
                    {
                        new Dictionary<string, string> {{"Name", "Discord"}, {"IsHidden", "0"}},
                        new Dictionary<string, string> {{"Name", "Ventrilo"}, {"IsHidden", "0"}},
                        new Dictionary<string, string> {{"Name", "mumble"}, {"IsHidden", "0"}},
                        new Dictionary<string, string> {{"Name", "ts3client_win64"}, {"IsHidden", "0"}},
                        new Dictionary<string, string> {{"Name", "ts3client_win32"}, {"IsHidden", "0"}},
                        new Dictionary<string, string> {{"Name", "Skype"}, {"IsHidden", "0"}}
                    });
            }
            // version up to 6: remove duplicate process entries
            if (previousVersion < 6)
            {
                // No conditions are given, so the whole table is read.
                var result = database.Select(Name(), new Dictionary<string, string>());
                // Duplicates are decided by ProcessInfoComparer, not by object identity. When two
                // rows compare equal, HashSet.Add keeps the first one read and ignores the later
                // one.
                var infoSet = new HashSet<ProcessInfo>(new ProcessInfoComparer());
                // OLD table schema: "Id", "ProcessName", "IsHidden"
                foreach (var record in result)
                {
                    // Only Id, ProcessName and IsHidden are parsed. long.Parse throws if a stored
                    // Id is not numeric.
                    infoSet.Add(new ProcessInfo()
                    {
                        Id = long.Parse(record["Id"]),
                        Name = record["ProcessName"],
                        IsHidden = TableHelper.ToBool(record["IsHidden"])
                    });
                }
                // update table
                database.Clear(Name());
                // OLD table schema: "Id", "ProcessName", "IsHidden"
                var records = new List<Dictionary<string, string>>();
                // Each kept entry is written back without Id, so the integer primary key assigns
                // fresh ids. CommandLine also takes its column default of '' in the rewritten
                // rows.
                foreach (var key in infoSet)
                {
                    records.Add(new Dictionary<string, string>
                    {
                        {"ProcessName", key.Name},
                        {"IsHidden", TableHelper.FromBool(key.IsHidden)}
                    });
                }
                // Clear followed by BulkInsert leaves one row per distinct entry; for example,
                // three rows for one process that compare equal become one.
                database.BulkInsert(Name(), records);
            }
            // version up to 4 (GBO-3107)
            if (previousVersion < 4)
            {
                // OLD table schema: "Id", "ProcessName", "IsHidden"
                database.Insert(Name(),
                    new Dictionary<string, string> {{"ProcessName", "fontdrvhost"}, {"IsHidden", "1"}});
            }
            // version up to 5 (EOL-71)
            if (previousVersion < 5)
            {
                // OLD table schema: "Id", "ProcessName", "IsHidden"
                database.BulkInsert(Name(),
                    new List<Dictionary<string, string>>
                    {
                        new Dictionary<string, string> {{"ProcessName", "obs64"}, {"IsHidden", "1"}},
                        new Dictionary<string, string> {{"ProcessName", "obs32"}, {"IsHidden", "1"}},
                        new Dictionary<string, string> {{"ProcessName", "Gameshow"}, {"IsHidden", "1"}},
                        new Dictionary<string, string> {{"ProcessName", "XGS32"}, {"IsHidden", "1"}},
                        new Dictionary<string, string> {{"ProcessName", "XGS64"}, {"IsHidden", "1"}},
                        new Dictionary<string, string> {{"ProcessName", "XSplit.Core"}, {"IsHidden", "1"}},
                        new Dictionary<string, string> {{"ProcessName", "XSplit.xbcbp"}, {"IsHidden", "1"}},
                        new Dictionary<string, string> {{"ProcessName", "XSplitCleanUp"}, {"IsHidden", "1"}},
                        new Dictionary<string, string> {{"ProcessName", "XSplitUtils"}, {"IsHidden", "1"}},
                        new Dictionary<string, string> {{"ProcessName", "XSplitRegSrc64"}, {"IsHidden", "1"}},
                        new Dictionary<string, string> {{"ProcessName", "XSplit.Gamecaster"}, {"IsHidden", "1"}},
                        new Dictionary<string, string> {{"ProcessName", "XSplit.xgcbp"}, {"IsHidden", "1"}},
                        new Dictionary<string, string> {{"ProcessName", "XSplit.Gamecaster.GS32"}, {"IsHidden", "1"}},
                        new Dictionary<string, string> {{"ProcessName", "XSplit.Gamecaster.GS64"}, {"IsHidden", "1"}},
                        new Dictionary<string, string> {{"ProcessName", "vMix"}, {"IsHidden", "1"}},
                        new Dictionary<string, string> {{"ProcessName", "vMix64"}, {"IsHidden", "1"}},
                        new Dictionary<string, string> {{"ProcessName", "vMixNDIHelper"}, {"IsHidden", "1"}}
                    });
            }
            // version up to 7
            if (previousVersion < 7)
            {
                // IsHidden is written as "1", the only text TableHelper.ToBool reads as true.
                database.Insert(Name(),
                    new Dictionary<string, string> {{"ProcessName", "ApplicationFrameHost"}, {"IsHidden", "1"}});
            }
        }

        /// <summary>
        /// Always true, so MigrateTable rebuilds this table only when the stored columns don't fit
        /// Layout(), never because of the version.
        /// </summary>
        public bool CanMigrate(int currentVersion)
        {
            return true;
        }

        /// <summary>
        /// Null tells TableCreator to create no indexes and to skip the index rebuild after
        /// migration.
        /// </summary>
        public List<System.Tuple<string, List<string>>> Index()
        {
            return null;
        }

        /// <summary>
        /// CommandLine is a string column, so when migration adds it, existing rows get the default
        /// ''.
        /// </summary>
        public Dictionary<object, DatabaseDataType> Layout()
        {
            return new Dictionary<object, DatabaseDataType>
            {
                {ProcessExclusionsTableColumn.Id, DatabaseDataType.PrimaryKey},
                {ProcessExclusionsTableColumn.ProcessName, DatabaseDataType.String},
                {ProcessExclusionsTableColumn.CommandLine, DatabaseDataType.String},
                {ProcessExclusionsTableColumn.IsHidden, DatabaseDataType.Bool}
            };
        }

        public string Name()
        {
            return "ProcessExclusions";
        }

        public int Version()
        {
            // Raising this number makes TableCreator migrate existing tables and pass the old
            // value to AfterMigration. A new step should test previousVersion against the new
            // number.
            return 7;
        }
    }
}
