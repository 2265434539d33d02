/*
 * Defines the CleanerStatistics key-value table, which holds one string Key and one long Value per
 * row, and migrates its older contents on upgrade. Version, Layout and CanMigrate describe the
 * table. AfterMigration receives the version held before and, for anything below 2, folds the
 * per-area entries for Junk, Privacy and Registry into single combined keys. Reads and increments
 * go through DbAccessHelper, which finds rows by the Key column. The migration ends by writing the
 * new version into the DbSchema table.
 */
using System;
using System.Collections.Generic;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Infrastructure.Database;

namespace Dalrotia.Optimizer.Core.Host.Database
{
    public class CleanerStatisticsTable : IDatabaseTableEx
    {
        public const string Name = "CleanerStatistics";
        /// <summary>
        /// Returned by Version and also written into this table's DbSchema row at the end of
        /// MigrateOldCleanerEntries, so both places report the same number.
        /// </summary>
        private static readonly int _version = 2;

        public string GetName()
        {
            return Name;
        }

        /// <summary>
        /// TableHelper maps these to NVARCHAR and DECIMAL columns named by the enum members.
        /// DbAccessHelper and the migration address them by the literal names Key and Value, so
        /// those enum members must keep those names.
        /// </summary>
        public Dictionary<object, DatabaseDataType> Layout()
        {
            return new Dictionary<object, DatabaseDataType>
                       {
                           {CleanerStatisticsTableColumn.Key, DatabaseDataType.String},
                           {CleanerStatisticsTableColumn.Value, DatabaseDataType.Long},
                       };
        }

        public int Version()
        {
            return _version;
        }

        public List<Tuple<string, List<string>>> Index()
        {
            return null;
        }

        public bool CanMigrate(int currentVersion)
        {
            // can migrate from any version
            return true;
        }

        public void AfterCreation(IDatabaseService database)
        {
            // nothing to do here
        }

        /// <summary>
        /// Work is done only when the previous version is below 2; an upgrade from 2 or later does
        /// nothing. Any exception is caught and logged with the from and to versions, so it does
        /// not propagate to the caller, and steps already done before the failure are not undone
        /// here.
        /// </summary>
        public void AfterMigration(IDatabaseService database, int previousVersion)
        {
            try
            {
                if (previousVersion < 2)
                {
                    MigrateOldCleanerEntries(database);
                }
            }
            catch ( Exception e)
            {
                Log.Error(LogModule.Database, string.Format("Could not migrate database table {0} from version {1} to version {2}. Message: {3}", Name, previousVersion, Version(), e.Message));
            }
        }

        /// <summary>
        /// Combines five per-area values for each of Junk, Privacy and Registry and inserts the
        /// results under keys without an area prefix. It then renames two total keys and adds the
        /// old junk and privacy issue count to the renamed issue total. Finally it deletes every
        /// old key and sets the schema version.
        /// </summary>
        private static void MigrateOldCleanerEntries(IDatabaseService database)
        {
            string[] areas = { "Junk", "Privacy", "Registry" };
            // Accumulators start at 0. ReadLongValue yields -1 for a missing key, and each combine
            // rule below is built so that -1 never raises or lowers a result.
            long totalRepairedSize = 0, lastRepairTimestamp = 0, lastRepairCanceled = 0, totalRepairedItems = 0, expertModeFlag = 0;

            foreach (var area in areas)
            {
                long value;
                // totalRepairedSize
                DbAccessHelper.ReadLongValue(database, Name, area + "LastRepairRepairedSize", out value);
                // Sizes are summed only when positive, so missing keys (-1) and zeros add nothing.
                // Example: Junk 100, Privacy missing and Registry 50 give 150.
                if (value > 0)
                {
                    totalRepairedSize += value;
                }
                // lastRepairTimestamp
                DbAccessHelper.ReadLongValue(database, Name, area + "LastRepairTimestamp", out value);
                // Keeps the latest timestamp of the three areas. Because it starts from 0, a
                // missing key's -1 is never chosen.
                lastRepairTimestamp = value > lastRepairTimestamp ? value : lastRepairTimestamp;
                // lastRepairCanceled
                DbAccessHelper.ReadLongValue(database, Name, area + "LastRepairCanceled", out value);
                // Once any area reads exactly 1, the result stays 1; any other value counts as 0.
                // Example: Junk 0, Privacy 1 and Registry missing give 1.
                lastRepairCanceled = (lastRepairCanceled == 1 || value == 1) ? 1 : 0;
                // totalRepairedItems
                DbAccessHelper.ReadLongValue(database, Name, area + "LastRepairRepairedItems", out value);
                if (value > 0)
                {
                    totalRepairedItems += value;
                }
                // expertModeFlag
                DbAccessHelper.ReadLongValue(database, Name, area + "ExpertModeFlag", out value);
                // Same rule as the cancel flag: 1 if any area stored exactly 1.
                expertModeFlag = (expertModeFlag == 1 || value == 1) ? 1 : 0;
            }

            // One row per combined value under the unprefixed key. A row is written even when no
            // area had data, for example a timestamp of 0 when all three were missing.
            var records = new List<Dictionary<string, string>>()
                {
                    new Dictionary<string, string>
                        {
                            {"Key", "LastRepairRepairedSize"},
                            {"Value", totalRepairedSize.ToString()},
                        },
                        new Dictionary<string, string>
                        {
                            {"Key", "LastRepairTimestamp"},
                            {"Value", lastRepairTimestamp.ToString()},
                        },
                         new Dictionary<string, string>
                        {
                            {"Key", "LastRepairCanceled"},
                            {"Value", lastRepairCanceled.ToString()},
                        },
                         new Dictionary<string, string>
                        {
                            {"Key", "LastRepairRepairedItems"},
                            {"Value", totalRepairedItems.ToString()},
                        },
                                new Dictionary<string, string>
                        {
                            {"Key", "ExpertModeFlag"},
                            {"Value", expertModeFlag.ToString()},
                        }
                };


            // The rows are inserted directly rather than through WriteLongValue, so no lookup is
            // made per key first.
            database.BulkInsert(Name, records);

            var newValues = new Dictionary<string, string>
                {
                    {"Key", "TotalRepairRepairedSize" }
                };
            var oldValue = new Dictionary<string, string>
                {
                    { "Key", "TotalJunkPrivacyDataRemoved" }
                };
            // Renames the row: Update sets Key to TotalRepairRepairedSize wherever Key is
            // TotalJunkPrivacyDataRemoved, and its Value stays as it was.
            database.Update(Name, newValues, oldValue);

            newValues = new Dictionary<string, string>
                {
                    {"Key", "TotalRepairIssuesSolved" }
                };
            oldValue = new Dictionary<string, string>
                {
                    { "Key", "TotalRegistryIssuesSolved" }
                };
            // Same rename for the issue total. It must run before the increment below. Otherwise
            // IncrementLongValue would find no TotalRepairIssuesSolved row and insert one, and
            // this rename would then add a second row with that key.
            database.Update(Name, newValues, oldValue);

            // move TotalJunkPrivacyIssuesRemoved to TotalRepairIssuesSolved
            long totalJunkPrivacyIssues;
            // Read before the final delete removes this key. A missing key gives -1, which the
            // guard skips.
            DbAccessHelper.ReadLongValue(database, Name, "TotalJunkPrivacyIssuesRemoved", out totalJunkPrivacyIssues);
            if (totalJunkPrivacyIssues > 0)
            {
                // Example: a renamed total of 10 plus 4 old junk and privacy issues stores 14. If
                // the renamed row is missing, the base is 0 and 4 is stored.
                DbAccessHelper.IncrementLongValue(database, Name, "TotalRepairIssuesSolved", totalJunkPrivacyIssues); 
            }


            foreach (var area in areas)
            {
                // Removes the fifteen prefixed keys, five per area, whose values were combined
                // above.
                database.BulkDelete(Name, new List<Dictionary<string, string>>
                        {
                            new Dictionary<string, string>
                                {
                                    {"Key", area + "LastRepairRepairedSize"},
                                },
                            new Dictionary<string, string>
                                {
                                    {"Key", area + "LastRepairTimestamp"},
                                },
                            new Dictionary<string, string>
                                {
                                    {"Key", area + "LastRepairCanceled"},
                                },
                            new Dictionary<string, string>
                                {
                                    {"Key", area + "LastRepairRepairedItems"},
                                },
                            new Dictionary<string, string>
                                {
                                    {"Key", area + "ExpertModeFlag"},
                                }
                        });

            }

            // remove migrated entries
            database.BulkDelete(Name, new List<Dictionary<string, string>>
                        {
                            new Dictionary<string, string>
                                {
                                    {"Key", "TotalJunkPrivacyDataRemoved"},
                                },
                            new Dictionary<string, string>
                                {
                                    {"Key", "TotalRegistryIssuesSolved"},
                                },
                            new Dictionary<string, string>
                                {
                                    {"Key", "TotalJunkPrivacyIssuesRemoved"},
                                }
                        });

            // Writes version 2 into the DbSchema row whose Name is CleanerStatistics. Update sets
            // the Version column where the Name column matches.
            var versionValues = new Dictionary<string, string>
                {
                    {DbSchemaTableColumn.Version.ToString(), _version.ToString()}
                };
            var versionOldValue = new Dictionary<string, string>
                {
                    { DbSchemaTableColumn.Name.ToString(), Name},
                };
            database.Update(DbSchemaTable.Name, versionValues, versionOldValue);
        }
    }
}
