/*
 * Declares the schema of the optimizer's stored tables. For each table it gives a name, a column
 * layout that maps column enum values to a DatabaseDataType, a schema version, a rule for whether
 * a stored version can be migrated, and a list of indexes as a name plus the column names it
 * covers. Most classes hold no state besides a constant name, so their methods can be called in
 * any order. Classes on IDatabaseTableEx add AfterCreation and AfterMigration hooks that receive
 * an IDatabaseService, and two of them issue one Update that writes a fixed value into a column
 * when the previous version is old enough. Three unchecked-item tables share one base class and
 * differ only in the name their constructor assigns.
 */
using System;
using System.Collections.Generic;
using Dalrotia.Optimizer.Infrastructure.Database;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library.Cleaners;
using Dalrotia.Optimizer.Core.Common.Library;

namespace Dalrotia.Optimizer.Core.Host.Database
{
    /// <summary>
    /// Describes the CleanerDatabaseItems table: fourteen columns, schema version 2 and two
    /// indexes.
    /// </summary>
    public class CleanerDatabaseItemsTable : IDatabaseTable
    {
        /// <summary>
        /// Public const, so other code can name the table without creating an instance; GetName
        /// returns this same value.
        /// </summary>
        public const string Name = "CleanerDatabaseItems";

        public string GetName()
        {
            return Name;
        }

        public Dictionary<object, DatabaseDataType> Layout()
        {
            // A new dictionary is built on every call, so changing a returned layout does not
            // affect later calls. Keys are enum values boxed as object, and only Id is marked
            // PrimaryKey.
            return new Dictionary<object, DatabaseDataType>
                       {
                           {CleanerDatabaseItemsColumn.Id, DatabaseDataType.PrimaryKey},
                           {CleanerDatabaseItemsColumn.Backend, DatabaseDataType.String},
                           {CleanerDatabaseItemsColumn.RuleCategory, DatabaseDataType.String},
                           {CleanerDatabaseItemsColumn.RuleSubcategory, DatabaseDataType.String},
                           {CleanerDatabaseItemsColumn.RuleChecked, DatabaseDataType.Bool},
                           {CleanerDatabaseItemsColumn.UserChecked, DatabaseDataType.Bool},
                           {CleanerDatabaseItemsColumn.Database, DatabaseDataType.String},
                           {CleanerDatabaseItemsColumn.Value, DatabaseDataType.String},
                           {CleanerDatabaseItemsColumn.Query, DatabaseDataType.String},
                           {CleanerDatabaseItemsColumn.Format, DatabaseDataType.Integer},
                           {CleanerDatabaseItemsColumn.Flags, DatabaseDataType.Integer},
                           {CleanerDatabaseItemsColumn.FileSize, DatabaseDataType.Long},
                           {CleanerDatabaseItemsColumn.Warning, DatabaseDataType.String},
                           {CleanerDatabaseItemsColumn.EntryKey, DatabaseDataType.String}
                       };
        }

        public int Version()
        {
            return 2;
        }

        public bool CanMigrate(int currentVersion)
        {
            // Accepts only stored versions at or above the current version 2. For example, a
            // stored version of 1 gives false and 2 gives true.
            return currentVersion >= 2;
        }

        public List<Tuple<string, List<string>>> Index()
        {
            // Index names are the runtime type name plus a suffix, so the first one is
            // "CleanerDatabaseItemsTableRulesIndex". Column names come from the enum values'
            // ToString, which yields the member name, such as "RuleCategory". The rules index
            // covers category and subcategory together in that order.
            return new List<Tuple<string, List<string>>>
                {
                    new Tuple<string, List<string>>((GetType().Name + "RulesIndex"), new List<string>
                        {
                            CleanerRegistryItemsColumn.RuleCategory.ToString(),
                            CleanerRegistryItemsColumn.RuleSubcategory.ToString()
                        }),

                    new Tuple<string, List<string>>((GetType().Name + "EntryKeyIndex"), new List<string>
                        {
                            CleanerRegistryItemsColumn.EntryKey.ToString()
                        })
                };
        }
    }

    /// <summary>
    /// Describes the CleanerFileItems table: twelve columns, schema version 2 and four indexes.
    /// </summary>
    public class CleanerFileItemsTable : IDatabaseTable
    {
        public const string Name = "CleanerFileItems";

        public string GetName()
        {
            return Name;
        }

        public Dictionary<object, DatabaseDataType> Layout()
        {
            // FileSize is declared Long, so sizes beyond the Int32 range fit, while Attributes
            // uses Integer.
            return new Dictionary<object, DatabaseDataType>
                       {
                           {CleanerFileItemsColumn.Id, DatabaseDataType.PrimaryKey},
                           {CleanerFileItemsColumn.Backend, DatabaseDataType.String},
                           {CleanerFileItemsColumn.RuleCategory, DatabaseDataType.String},
                           {CleanerFileItemsColumn.RuleSubcategory, DatabaseDataType.String},
                           {CleanerFileItemsColumn.RuleChecked, DatabaseDataType.Bool},
                           {CleanerFileItemsColumn.UserChecked, DatabaseDataType.Bool},
                           {CleanerFileItemsColumn.Path, DatabaseDataType.String},
                           {CleanerFileItemsColumn.FileName, DatabaseDataType.String},
                           {CleanerFileItemsColumn.FileSize, DatabaseDataType.Long},
                           {CleanerFileItemsColumn.Attributes, DatabaseDataType.Integer},
                           {CleanerFileItemsColumn.Warning, DatabaseDataType.String},
                           {CleanerFileItemsColumn.EntryKey, DatabaseDataType.String}
                       };
        }

        public int Version()
        {
            return 2;
        }

        public bool CanMigrate(int currentVersion)
        {
            // A stored version of 1 gives false, and 2 or above gives true.
            return currentVersion >= 2;
        }

        public List<Tuple<string, List<string>>> Index()
        {
            // Besides the rules and entry-key indexes, this table adds single-column indexes on
            // FileSize and Path, four in all. They are named from the type, for example
            // "CleanerFileItemsTablePathIndex".
            return new List<Tuple<string, List<string>>>
                {
                    new Tuple<string, List<string>>((GetType().Name + "RulesIndex"), new List<string>
                        {
                            CleanerFileItemsColumn.RuleCategory.ToString(),
                            CleanerFileItemsColumn.RuleSubcategory.ToString()
                        }),

                    new Tuple<string, List<string>>((GetType().Name + "EntryKeyIndex"), new List<string>
                        {
                            CleanerFileItemsColumn.EntryKey.ToString()
                        }),

                    new Tuple<string, List<string>>((GetType().Name + "FileSizeIndex"), new List<string>
                        {
                            CleanerFileItemsColumn.FileSize.ToString()
                        }),

                    new Tuple<string, List<string>>((GetType().Name + "PathIndex"), new List<string>
                        {
                            CleanerFileItemsColumn.Path.ToString()
                        })
                };
        }
    }

    /// <summary>
    /// Describes the CleanerRegistryItems table: ten columns, where Key and Item are strings, and
    /// schema version 11.
    /// </summary>
    public class CleanerRegistryItemsTable : IDatabaseTable
    {
        public const string Name = "CleanerRegistryItems";

        public string GetName()
        {
            return Name;
        }

        public Dictionary<object, DatabaseDataType> Layout()
        {
            return new Dictionary<object, DatabaseDataType>
                       {
                           {CleanerRegistryItemsColumn.Id, DatabaseDataType.PrimaryKey},
                           {CleanerRegistryItemsColumn.Backend, DatabaseDataType.String},
                           {CleanerRegistryItemsColumn.RuleCategory, DatabaseDataType.String},
                           {CleanerRegistryItemsColumn.RuleSubcategory, DatabaseDataType.String},
                           {CleanerRegistryItemsColumn.RuleChecked, DatabaseDataType.Bool},
                           {CleanerRegistryItemsColumn.UserChecked, DatabaseDataType.Bool},
                           {CleanerRegistryItemsColumn.Key, DatabaseDataType.String},
                           {CleanerRegistryItemsColumn.Item, DatabaseDataType.String},
                           {CleanerRegistryItemsColumn.Warning, DatabaseDataType.String},
                           {CleanerRegistryItemsColumn.EntryKey, DatabaseDataType.String}
                       };
        }

        /// <summary>
        /// At 11 this version is far ahead of the other cleaner item tables at 2, so its CanMigrate
        /// threshold differs from theirs.
        /// </summary>
        public int Version()
        {
            return 11;
        }

        public bool CanMigrate(int currentVersion)
        {
            // Only a stored version of 11 or above passes; any value from 1 to 10 gives false.
            return currentVersion >= 11;
        }

        public List<Tuple<string,List<string>>> Index()
        {
            // Builds the same two indexes as the other cleaner item tables, named with the prefix
            // "CleanerRegistryItemsTable".
            return new List<Tuple<string, List<string>>>
                {
                    new Tuple<string, List<string>>((GetType().Name + "RulesIndex"),
                    new List<string>
                        {
                            CleanerRegistryItemsColumn.RuleCategory.ToString(),
                            CleanerRegistryItemsColumn.RuleSubcategory.ToString()
                        }),

                    new Tuple<string, List<string>>((GetType().Name + "EntryKeyIndex"),
                    new List<string>
                        {
                            CleanerRegistryItemsColumn.EntryKey.ToString()
                        })
                };
        }
    }

    /// <summary>
    /// Describes the UserBenefits table at version 1: an Id, an Integer Type, a Long Value and a
    /// DateTime Date.
    /// </summary>
    public class UserBenefitsTable : IDatabaseTable
    {
        public const string Name = "UserBenefits";

        public Dictionary<object, DatabaseDataType> Layout()
        {
            return new Dictionary<object, DatabaseDataType>
                       {
                           {UserBenefitsColumn.Id, DatabaseDataType.PrimaryKey}, 
                           {UserBenefitsColumn.Type, DatabaseDataType.Integer},
                           {UserBenefitsColumn.Value, DatabaseDataType.Long},
                           {UserBenefitsColumn.Date, DatabaseDataType.DateTime}
                       };
        }

        public string GetName()
        {
            return Name;
        }

        public int Version()
        {
            return 1;
        }

        /// <summary>
        /// Returns true for any stored version, including zero or negative values.
        /// </summary>
        public bool CanMigrate(int currentVersion)
        {
            // all up to here
            return true;
        }

        public List<Tuple<string, List<string>>> Index()
        {
            // Returns null rather than an empty list, so anything that reads Index has to allow
            // for null.
            return null;
        }
    }

    /// <summary>
    /// Describes the BootOptimizerHistory table at version 2. It uses the extended interface so it
    /// can adjust stored rows after a migration.
    /// </summary>
    public class BootOptimizerHistoryTable : IDatabaseTableEx
    {
        public const string Name = "BootOptimizerHistory";

        public string GetName()
        {
            return Name;
        }

        public Dictionary<object, DatabaseDataType> Layout()
        {
            // Optimized is a Bool column, and AfterMigration below fills it for rows that come
            // from version 1.
            return new Dictionary<object, DatabaseDataType>
                       {
                           {BootOptimizerHistoryTableColumn.Id, DatabaseDataType.PrimaryKey}, 
                           {BootOptimizerHistoryTableColumn.Date, DatabaseDataType.DateTime},
                           {BootOptimizerHistoryTableColumn.BootTime, DatabaseDataType.Long},
                           {BootOptimizerHistoryTableColumn.Optimized, DatabaseDataType.Bool},
                       };
        }

        public int Version()
        {
            return 2;
        }

        public List<Tuple<string, List<string>>> Index()
        {
            return null;
        }

        public bool CanMigrate(int currentVersion)
        {
            // all up to here
            return true;
        }

        /// <summary>
        /// Nothing is done when the table is first created.
        /// </summary>
        public void AfterCreation(IDatabaseService database) { }

        /// <summary>
        /// Does work only when previousVersion is 1. Because CanMigrate accepts every version, a
        /// table stored at version 1 reaches this method. It then sets Optimized to the text "0"
        /// through Update, with an empty second dictionary. A previous version of 2 leaves the rows
        /// unchanged.
        /// </summary>
        public void AfterMigration(IDatabaseService database, int previousVersion)
        {
            if(previousVersion == 1)
            {
                database.Update(Name, new Dictionary<string, string>
		                        	{
		                        		{BootOptimizerHistoryTableColumn.Optimized.ToString(), 0.ToString()}
		                        	}, new Dictionary<string, string>());
            }
        }
    }

    /// <summary>
    /// Describes the BootStoreItems table: version 6, twenty-two columns and no indexes.
    /// </summary>
    public class BootStoreItemsTable : IDatabaseTableEx
    {
        public const string Name = "BootStoreItems";

        public string GetName()
        {
            return Name;
        }

        public int Version()
        {
            return 6;
        }

        public bool CanMigrate(int currentVersion)
        {
            // Rejects only stored versions of 1 or below, so versions 2 through 6 pass.
            return currentVersion > 1;
        }

        public Dictionary<object, DatabaseDataType> Layout()
        {
            // OriginalState and OptimizedState sit side by side as Integer columns. The System*
            // columns hold strings apart from SystemAttributes, which is an Integer.
            return new Dictionary<object, DatabaseDataType>
                       {
                           {BootStoreItemsTableColumn.Id, DatabaseDataType.PrimaryKey}, 
                           {BootStoreItemsTableColumn.Store, DatabaseDataType.Integer},
                           {BootStoreItemsTableColumn.Kind, DatabaseDataType.Integer},
                           {BootStoreItemsTableColumn.Title, DatabaseDataType.String},
                           {BootStoreItemsTableColumn.Publisher, DatabaseDataType.String},
                           {BootStoreItemsTableColumn.IsNew, DatabaseDataType.Bool},
                           {BootStoreItemsTableColumn.IsSystem, DatabaseDataType.Bool},
                           {BootStoreItemsTableColumn.IsValid, DatabaseDataType.Bool},
                           {BootStoreItemsTableColumn.OriginalState, DatabaseDataType.Integer},
                           {BootStoreItemsTableColumn.OptimizedState, DatabaseDataType.Integer},
                           {BootStoreItemsTableColumn.UserName, DatabaseDataType.String},
                           {BootStoreItemsTableColumn.TargetFile, DatabaseDataType.String},
                           {BootStoreItemsTableColumn.TargetIcon, DatabaseDataType.String},
                           {BootStoreItemsTableColumn.TargetArgs, DatabaseDataType.String},
                           {BootStoreItemsTableColumn.SystemEntry, DatabaseDataType.String},
                           {BootStoreItemsTableColumn.SystemPath, DatabaseDataType.String},
                           {BootStoreItemsTableColumn.SystemRestore, DatabaseDataType.String},
                           {BootStoreItemsTableColumn.SystemAttributes, DatabaseDataType.Integer},
                           {BootStoreItemsTableColumn.Key, DatabaseDataType.String},
                           {BootStoreItemsTableColumn.IsChanged, DatabaseDataType.Bool},
                           {BootStoreItemsTableColumn.IsChecked, DatabaseDataType.Bool},
                           {BootStoreItemsTableColumn.InitiallyValid, DatabaseDataType.Bool},
                       };
        }

        public List<Tuple<string, List<string>>> Index()
        {
            return null;
        }

        public void AfterCreation(IDatabaseService database) { }

        public void AfterMigration(IDatabaseService database, int previousVersion)
        {
            if(previousVersion <= 3) // we added a new column with Version 4, so whenever we have a version smaller than 4 we need to execute the update
            {
                // For a previous version of 2 or 3, IsChanged is written as "0" through Update
                // with an empty second dictionary. For versions 4, 5 and 6 this step is skipped.
                database.Update(Name, new Dictionary<string, string>
		                        	{
		                        		{BootStoreItemsTableColumn.IsChanged.ToString(), 0.ToString()}
		                        	}, new Dictionary<string, string>());
            }
        }
    }

    /// <summary>
    /// Describes the BootRestoreItems table at version 3. Each row carries a SnapshotId along with
    /// a NewState and a PreviousState as Integer columns.
    /// </summary>
    public class BootRestoreItemsTable : IDatabaseTableEx
    {
        public const string Name = "BootRestoreItems";

        public Dictionary<object, DatabaseDataType> Layout()
        {
            return new Dictionary<object, DatabaseDataType>
                       {
                           {BootRestoreItemsTableColumn.Id, DatabaseDataType.PrimaryKey}, 
                           {BootRestoreItemsTableColumn.SnapshotId, DatabaseDataType.Integer},
                           {BootRestoreItemsTableColumn.Kind, DatabaseDataType.Integer},
                           {BootRestoreItemsTableColumn.TargetFile, DatabaseDataType.String},
                           {BootRestoreItemsTableColumn.TargetIcon, DatabaseDataType.String},
                           {BootRestoreItemsTableColumn.TargetArgs, DatabaseDataType.String},
                           {BootRestoreItemsTableColumn.UserName, DatabaseDataType.String},
                           {BootRestoreItemsTableColumn.NewState, DatabaseDataType.Integer},
                           {BootRestoreItemsTableColumn.PreviousState, DatabaseDataType.Integer},
                           {BootRestoreItemsTableColumn.SystemEntry, DatabaseDataType.String},
                           {BootRestoreItemsTableColumn.SystemPath, DatabaseDataType.String},
                           {BootRestoreItemsTableColumn.SystemRestore, DatabaseDataType.String},
                           {BootRestoreItemsTableColumn.SystemAttributes, DatabaseDataType.Integer},
                           {BootRestoreItemsTableColumn.Title, DatabaseDataType.String},
                           {BootStoreItemsTableColumn.InitiallyValid, DatabaseDataType.Bool},
                       };
        }

        public List<Tuple<string, List<string>>> Index()
        {
            // A single index on SnapshotId, named "BootRestoreItemsTableSnapshotIndex".
            return new List<Tuple<string, List<string>>>
                {
                    new Tuple<string, List<string>>((GetType().Name + "SnapshotIndex"),
                    new List<string>
                        {
                            BootRestoreItemsTableColumn.SnapshotId.ToString()
                        })
                };
        }

        public void AfterCreation(IDatabaseService database) { }

        /// <summary>
        /// No rows are adjusted after migrating from any earlier version.
        /// </summary>
        public void AfterMigration(IDatabaseService database, int previousVersion)
        {
        }

        public bool CanMigrate(int currentVersion)
        {
            // all up to here
            return true;
        }

        public string GetName()
        {
            return Name;
        }

        public int Version()
        {
            return 3;
        }
    }

    /// <summary>
    /// Describes the BootRestoreSnapshots table at version 2: a creation time, a Restorable flag
    /// and a user name per row, with no indexes.
    /// </summary>
    public class BootRestoreSnapshotsTable : IDatabaseTableEx
    {
        public const string Name = "BootRestoreSnapshots";

        public Dictionary<object, DatabaseDataType> Layout()
        {
            return new Dictionary<object, DatabaseDataType>
                       {
                           {BootRestoreSnapshotsTableColumn.Id, DatabaseDataType.PrimaryKey}, 
                           {BootRestoreSnapshotsTableColumn.CreationTime, DatabaseDataType.DateTime},
                           {BootRestoreSnapshotsTableColumn.Restorable, DatabaseDataType.Bool},
                            {BootRestoreSnapshotsTableColumn.UserName, DatabaseDataType.String},
                       };
        }

        public void AfterCreation(IDatabaseService database) { }

        public void AfterMigration(IDatabaseService database, int previousVersion)
        {
        }

        /// <summary>
        /// Accepts every stored version.
        /// </summary>
        public bool CanMigrate(int currentVersion)
        {
            // all up to here
            return true;
        }

        public string GetName()
        {
            return Name;
        }

        public List<Tuple<string, List<string>>> Index()
        {
            return null;
        }

        public int Version()
        {
            return 2;
        }
    }

    /// <summary>
    /// Describes the CleanerFileExclusions table at version 2: a Location string and the DateTime
    /// it was excluded, with no indexes.
    /// </summary>
    public class CleanerFileExclusions : IDatabaseTable
    {
        public const string Name = "CleanerFileExclusions";

        public Dictionary<object, DatabaseDataType> Layout()
        {
            return new Dictionary<object, DatabaseDataType>
                       {
                           {CleanerFileExclusionsColumn.Id, DatabaseDataType.PrimaryKey}, 
                           {CleanerFileExclusionsColumn.Location, DatabaseDataType.String},
                           {CleanerFileExclusionsColumn.ExcludedAt, DatabaseDataType.DateTime}
                       };
        }

        public string GetName()
        {
            return Name;
        }

        public int Version()
        {
            return 2;
        }

        public bool CanMigrate(int currentVersion)
        {
            // A stored version of 1 is refused; 2 or higher passes.
            return currentVersion >= 2;
        }

        public List<Tuple<string, List<string>>> Index()
        {
            return null;
        }
    }

    /// <summary>
    /// Describes the CleanerItemsCache table at version 5. It holds category and subcategory
    /// together with item counts, sizes and checked flags.
    /// </summary>
    public class CleanerItemsCacheTable : IDatabaseTableEx
    {
        public const string Name = "CleanerItemsCache";

        public string GetName()
        {
            return Name;
        }

        public int Version()
        {
            return 5;
        }

        public Dictionary<object, DatabaseDataType> Layout()
        {
            // Unlike most tables here, this layout has no PrimaryKey column. Counts and sizes are
            // Long, so totals beyond the Int32 range fit.
            return new Dictionary<object, DatabaseDataType>
                       {
                           {CleanerItemsCacheTableColumn.RuleCategory, DatabaseDataType.String},
                           {CleanerItemsCacheTableColumn.RuleSubcategory, DatabaseDataType.String},
                           {CleanerItemsCacheTableColumn.Checked, DatabaseDataType.Bool},
                           {CleanerItemsCacheTableColumn.TotalItems, DatabaseDataType.Long},
                           {CleanerItemsCacheTableColumn.TotalSize, DatabaseDataType.Long},
                           {CleanerItemsCacheTableColumn.CheckedItems, DatabaseDataType.Long},
                           {CleanerItemsCacheTableColumn.CheckedSize, DatabaseDataType.Long},
                           {CleanerItemsCacheTableColumn.DefaultChecked, DatabaseDataType.Bool},
                           {CleanerItemsCacheTableColumn.Warning, DatabaseDataType.String},
                           {CleanerItemsCacheTableColumn.Backend, DatabaseDataType.String},
                       };
        }

        public List<Tuple<string, List<string>>> Index()
        {
            return null;
        }

        /// <summary>
        /// Stored versions 4 and above pass. For example, 3 returns false and 4 returns true.
        /// </summary>
        public bool CanMigrate(int currentVersion)
        {
            // we can't migrate smaller than 4
            if (currentVersion < 4)
            {
                return false;
            }

            return true;
        }

        public void AfterCreation(IDatabaseService database)
        {
        }

        public void AfterMigration(IDatabaseService database, int previousVersion)
        {
        }
    }

    /// <summary>
    /// Shared schema for the unchecked-item tables: one EntryKey string column, version 1 and one
    /// index on that column. Subclasses only set Name.
    /// </summary>
    public class CleanerItemUncheckedTableBase : IDatabaseTable
    {
        /// <summary>
        /// Stays empty until a subclass constructor assigns it, so an instance of the base class
        /// itself reports an empty name.
        /// </summary>
        protected string Name = "";
        public string GetName()
        {
            return Name;
        }

        /// <summary>
        /// There is no PrimaryKey column; each row holds only an EntryKey value.
        /// </summary>
        public Dictionary<object, DatabaseDataType> Layout()
        {
            return new Dictionary<object, DatabaseDataType>
                       {
                           {CleanerItemUncheckedTableColumn.EntryKey, DatabaseDataType.String},
                       };
        }

        public int Version()
        {
            return 1;
        }

        public List<Tuple<string, List<string>>> Index()
        {
            // The index name uses GetType().Name, so each subclass gets its own, for example
            // "CleanerFileItemsUncheckedTableIndex". This keeps the three tables from sharing one
            // index name.
            return new List<Tuple<string, List<string>>>
                {
                    new Tuple<string, List<string>>((GetType().Name + "Index"), new List<string>
                        {
                            CleanerItemUncheckedTableColumn.EntryKey.ToString()
                        })
                };
        }

        /// <summary>
        /// Accepts any stored version.
        /// </summary>
        public bool CanMigrate(int currentVersion)
        {
            return true;
        }
    }

    public class CleanerFileItemsUncheckedTable : CleanerItemUncheckedTableBase
    {
        /// <summary>
        /// Sets the name that the inherited GetName returns.
        /// </summary>
        public CleanerFileItemsUncheckedTable()
        {
            Name = "CleanerFileItemsUnchecked";
        }
    }

    public class CleanerRegistryItemsUncheckedTable : CleanerItemUncheckedTableBase
    {
        public CleanerRegistryItemsUncheckedTable()
        {
            Name = "CleanerRegistryItemsUnchecked";
        }
    }

    public class CleanerDatabaseItemsUncheckedTable : CleanerItemUncheckedTableBase
    {
        public CleanerDatabaseItemsUncheckedTable()
        {
            Name = "CleanerDatabaseItemsUnchecked";
        }
    }

    /// <summary>
    /// Describes the CleanerRegistryExclusions table. It has the same column types, version and
    /// migration rule as CleanerFileExclusions, under its own name and column enum.
    /// </summary>
    public class CleanerRegistryExclusions : IDatabaseTable
    {
        public const string Name = "CleanerRegistryExclusions";

        public Dictionary<object, DatabaseDataType> Layout()
        {
            return new Dictionary<object, DatabaseDataType>
                       {
                           {CleanerRegistryExclusionsColumn.Id, DatabaseDataType.PrimaryKey},
                           {CleanerRegistryExclusionsColumn.Location, DatabaseDataType.String},
                           {CleanerRegistryExclusionsColumn.ExcludedAt, DatabaseDataType.DateTime}
                       };
        }

        public string GetName()
        {
            return Name;
        }

        public int Version()
        {
            return 2;
        }

        public bool CanMigrate(int currentVersion)
        {
            // A stored version of 1 is refused; 2 or above is accepted.
            return currentVersion >= 2;
        }

        public List<Tuple<string, List<string>>> Index()
        {
            return null;
        }
    }
}
