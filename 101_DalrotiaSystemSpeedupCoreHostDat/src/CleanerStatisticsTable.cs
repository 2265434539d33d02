using System.Collections.Generic;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using System;
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Host.Library;

namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
    /// <summary>
    /// Represents the table used to keep shared counters and parameters between System Speedup end points.
    /// </summary>
    public class CleanerStatisticsTable : IDatabaseTableEx
    {
        /// <summary>
        /// Key and value table with one Long per counter name; the name is stored as a row value,
        /// not as a column.
        /// </summary>
        public const string Name = "CleanerStatistics";

        /// <summary>
        /// MigrateOldCleanerEntries writes this value into DbSchema itself, so it must equal
        /// Version().
        /// </summary>
        private static readonly int _version = 2;

        /// <summary>
        /// Gets the name of the DB table.
        /// </summary>
        /// <returns>The name of the table.</returns>
        public string GetName()
        {
            return Name;
        }

        /// <summary>
        /// Gets the layout (table columns and their data types).
        /// </summary>
        /// <returns>The layout of the table.</returns>
        public Dictionary<object, DatabaseDataType> Layout()
        {
            return new Dictionary<object, DatabaseDataType>()
            {
                { CleanerStatisticsTableColumn.Key, DatabaseDataType.String },
                { CleanerStatisticsTableColumn.Value, DatabaseDataType.Long }
            };
        }

        /// <summary>
        /// Gets the version of the DB table.
        /// </summary>
        /// <returns>The version of the DB table.</returns>
        public int Version()
        {
            return _version;
        }

        /// <summary>
        /// Gets the indexes for the DB table.
        /// </summary>
        /// <returns>The list of up indexing vectors (name, columns lit) that need to be created for the DB table.</returns>
        public List<Tuple<string, List<string>>> Index()
        {
            return null;
        }

        /// <summary>
        /// Checks if the DB table can migrate from previous version to this one.
        /// </summary>
        /// <param name="currentVersion">The current table version (before migration).</param>
        /// <returns>True if the migration is needed.</returns>
        public bool CanMigrate(int currentVersion)
        {
            return true;
        }

        /// <summary>
        /// Callback executed after the creation of the table.
        /// </summary>
        /// <param name="database">Object implementing the database interface.</param>
        public void AfterCreation(IDatabaseService database)
        {
            // do nothing here
        }

        /// <summary>
        /// Callback executed after the migration step.
        /// </summary>
        /// <param name="database">Object implementing the database interface.</param>
        /// <param name="previousVersion">Version before migration process.</param>
        public void AfterMigration(IDatabaseService database, int previousVersion)
        {
            // A failed migration is logged and not thrown, so later tables still migrate; the
            // table may then be partly converted.
            try
            {
                // Only version 1 data has the per-module keys; tables already at version 2 are
                // left as they are.
                if (previousVersion < 2)
                {
                    MigrateOldCleanerEntries(database);
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Cleaner,
                    $"Could not migrate database table {Name} from version {previousVersion} to version {Version()}. Message: {e.Message}");
            }
        }

        /// <summary>
        /// Merges the Junk, Privacy and Registry counters into shared ones, renames the old totals,
        /// then deletes the old keys. The order matters: old keys are read before they are deleted.
        /// </summary>
        private static void MigrateOldCleanerEntries(IDatabaseService database)
        {
            // These prefixes must match the stored key names, as in "JunkLastRepairTimestamp".
            string[] modules = { "Junk", "Privacy", "Registry" };
            var totalRepairedSize = 0L;
            var lastRepairTimestamp = 0L;
            var lastRepairCanceledFlag = 0L;
            var totalRepairedItems = 0L;
            var expertModeFlag = 0L;

            foreach (var module in modules)
            {
                // migrate previous "total repaired" amounts to "total repaired size"
                DbAccessHelper.ReadLongValue(database, Name, module + "LastRepairRepairedSize", out var moduleRepairedSize);

                // Zero and negative amounts are skipped, so a missing key does not lower the
                // total.
                if (moduleRepairedSize > 0)
                {
                    // Sizes are summed: with Junk 100, Privacy 50 and Registry 0 the shared size
                    // is 150.
                    totalRepairedSize += moduleRepairedSize;
                }

                // migrate previous "last repair timestamp" to use general timestamp. Select the most recent one.
                DbAccessHelper.ReadLongValue(database, Name, module + "LastRepairTimestamp", out var moduleLastRepairTimestamp);
                // The latest timestamp of the three modules wins.
                lastRepairTimestamp = moduleLastRepairTimestamp > lastRepairTimestamp ? moduleLastRepairTimestamp : lastRepairTimestamp;

                // migrate previous "last repair cancelled" to use general "last repair cancelled".
                DbAccessHelper.ReadLongValue(database, Name, module + "LastRepairCanceled", out var lastRepairCanceled);
                // The canceled flag is 1 if any module stored exactly 1; other values count as 0.
                lastRepairCanceledFlag = (lastRepairCanceledFlag == 1 || lastRepairCanceled == 1) ? 1 : 0;

                // migrate previous "total repaired issues" to use general "total repaired items" amounts.
                DbAccessHelper.ReadLongValue(database, Name, module + "LastRepairRepairedItems", out var moduleRepairedItems);

                // Zero and negative counts are skipped.
                if (moduleRepairedItems > 0)
                {
                    totalRepairedItems += moduleRepairedItems;
                }

                // migrate previous "expert mode" flags to use general "expert mode" flag.
                DbAccessHelper.ReadLongValue(database, Name, module + "ExpertModeFlag", out var moduleExpertModeFlag);
                // Expert mode is on if any module stored exactly 1.
                expertModeFlag = (expertModeFlag == 1 || moduleExpertModeFlag == 1) ? 1 : 0;
            }

            // insert new statistics based on migrated data
            database.BulkInsert(Name, new List<Dictionary<string, string>>()
            {
                new Dictionary<string, string>
                {
                    {"Key", "LastRepairRepairedSize"},
                    {"Value", totalRepairedSize.ToString()}
                },
                new Dictionary<string, string>
                {
                    {"Key", "LastRepairTimestamp"},
                    {"Value", lastRepairTimestamp.ToString()}
                },
                new Dictionary<string, string>
                {
                    {"Key", "LastRepairCanceled"},
                    {"Value", lastRepairCanceledFlag.ToString()}
                },
                new Dictionary<string, string>
                {
                    {"Key", "LastRepairRepairedItems"},
                    {"Value", totalRepairedItems.ToString()}
                },
                new Dictionary<string, string>
                {
                    {"Key", "ExpertModeFlag"},
                    {"Value", expertModeFlag.ToString()}
                }
            });

            // rename old total keys with table updates
            var updatedColumns = new Dictionary<string, string>
            {
                {"Key", "TotalRepairRepairedSize"}
            };
            // Renames the total removed data row in place, so its value is kept.
            var updateConditions = new Dictionary<string, string>
            {
                {"Key", "TotalJunkPrivacyDataRemoved"}
            };
            database.Update(Name, updatedColumns, updateConditions);

            updatedColumns = new Dictionary<string, string>
            {
                {"Key", "TotalRepairIssuesSolved"}
            };
            // Renames the registry issues total to the shared issues total.
            updateConditions = new Dictionary<string, string>
            {
                {"Key", "TotalRegistryIssuesSolved"}
            };
            database.Update(Name, updatedColumns, updateConditions);

            // Runs after the rename above, so the count is added to the renamed
            // TotalRepairIssuesSolved row.
            DbAccessHelper.ReadLongValue(database, Name, "TotalJunkPrivacyIssuesRemoved", out var junkPrivacyIssuesRemoved);

            // A count of zero or less changes nothing.
            if (junkPrivacyIssuesRemoved > 0)
            {
                DbAccessHelper.IncrementLongValue(database, Name, "TotalRepairIssuesSolved", junkPrivacyIssuesRemoved);
            }

            // delete old module entries
            foreach (var module in modules)
            {
                // Deletes the five old keys of each module after their values have been merged.
                database.BulkDelete(Name, new List<Dictionary<string, string>>()
                {
                    new Dictionary<string, string> {{"Key", module + "LastRepairRepairedSize"}},
                    new Dictionary<string, string> {{"Key", module + "LastRepairTimestamp"}},
                    new Dictionary<string, string> {{"Key", module + "LastRepairCanceled"}},
                    new Dictionary<string, string> {{"Key", module + "LastRepairRepairedItems"}},
                    new Dictionary<string, string> {{"Key", module + "ExpertModeFlag"}}
                });                
            }

            // The first two keys were renamed above, so these deletes find no row unless
            // duplicates existed; the third is removed after being added to the shared total.
            database.BulkDelete(Name, new List<Dictionary<string, string>>()
            {
                new Dictionary<string, string> {{"Key", "TotalJunkPrivacyDataRemoved"}},
                new Dictionary<string, string> {{"Key", "TotalRegistryIssuesSolved"}},
                new Dictionary<string, string> {{"Key", "TotalJunkPrivacyIssuesRemoved"}}
            });

            // Stores the new version in the schema table directly, by matching this table's name.
            database.Update("DbSchema", 
                new Dictionary<string, string>
                {
                    { DbSchemaTableColumn.Version.ToString(), _version.ToString() }
                },
                new Dictionary<string, string>
                {
                    { DbSchemaTableColumn.Name.ToString(), Name }
                });
        }
    }
}
