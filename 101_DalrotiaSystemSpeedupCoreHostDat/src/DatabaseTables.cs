/*
 * Declares the database table schemas for the system speedup host: cleaner item lists, per-cleaner
 * unchecked entries, boot restore snapshots, and recorded file system and registry changes. Each
 * table class supplies a table name, a column layout keyed by its column enum, a schema version,
 * optional indexes and a migration check, and most also have after-creation and after-migration
 * hooks that receive the database service. The column enums are shared by Layout, Index and the
 * migration updates, so renaming an enum member renames the column everywhere it is used by name.
 * The only hooks with a body are the after-migration hooks of the file-system-changes table and
 * the three cleaner item tables; the first clears stored data and the others rewrite the SafeRule
 * column.
 */
using System;
using System.Collections.Generic;

using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Infrastructure.Database;

namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
	#region Tables

	/// <summary>
	/// Column identifiers for the boot restore snapshots table; the enum values themselves are the
	/// keys of the layout dictionary.
	/// </summary>
	public enum BootRestoreSnapshotsTableColumn
	{
		Id = 0,
		CreationTime = 1,
		Restorable = 2,
		UserName = 3,
	}
	/// <summary>
	/// Holds boot restore snapshot records under a fixed name, with no indexes and empty creation
	/// and migration hooks.
	/// </summary>
	public class BootRestoreSnapshotsTable : IDatabaseTableEx
	{
		public const string Name = "BootRestoreSnapshots";

		/// <summary>
		/// Builds a new dictionary on every call; Dictionary.Add throws on a repeated key, so each
		/// column enum member can appear only once.
		/// </summary>
		public Dictionary<Object, DatabaseDataType> Layout()
		{
			var layout = new Dictionary<Object, DatabaseDataType>();
			layout.Add(BootRestoreSnapshotsTableColumn.Id, DatabaseDataType.PrimaryKey);
			layout.Add(BootRestoreSnapshotsTableColumn.CreationTime, DatabaseDataType.DateTime);
			layout.Add(BootRestoreSnapshotsTableColumn.Restorable, DatabaseDataType.Bool);
			layout.Add(BootRestoreSnapshotsTableColumn.UserName, DatabaseDataType.String);
			return layout;
		}

		public void AfterCreation(IDatabaseService database)
		{}

		public void AfterMigration(IDatabaseService database, int previousVersion)
		{}

		/// <summary>
		/// Returns true for every version passed in, whatever its value.
		/// </summary>
		public bool CanMigrate(int currentVersion)
		{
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

		/// <summary>
		/// Schema version 2 for this table; the file-system-changes migration hook compares the
		/// previous version against exact numbers, so changing version numbers affects when such
		/// hooks run.
		/// </summary>
		public int Version()
		{
			return 2;
		}
	}

	/// <summary>
	/// Unchecked-entry table for the junk cleaner; all column, version and migration behaviour
	/// comes from the base class, and only the table name differs.
	/// </summary>
	public class JunkCleanerUncheckedTable : CleanerItemUncheckedTableBase
	{
		public JunkCleanerUncheckedTable()
			: base()
		{
			// Name is assigned after the base constructor has run, so anything in the base
			// constructor that reads Name does not yet see this string.
			this.Name = "CleanerJunkUnchecked";
		}
	}

	public class RegistryCleanerUncheckedTable : CleanerItemUncheckedTableBase
	{
		public RegistryCleanerUncheckedTable()
			: base()
		{
			// Same pattern as the junk variant; only this name string tells the three unchecked
			// tables apart.
			this.Name = "CleanerRegistryUnchecked";
		}
	}

	public class PrivacyCleanerUncheckedTable : CleanerItemUncheckedTableBase
	{
		public PrivacyCleanerUncheckedTable()
			: base()
		{
			// Table name for the privacy cleaner's unchecked entries.
			this.Name = "CleanerPrivacyUnchecked";
		}
	}

	public enum FileSystemChangesTableColumn
	{
		Id = 0,
		Change = 1,
		FullFileName = 2,
		FullOldFileName = 3,
	}
	/// <summary>
	/// Records file system changes as a numeric change code plus the full file name and, for
	/// entries that have one, the former full file name.
	/// </summary>
	public class FileSystemChangesTable : IDatabaseTableEx
	{
		public const string Name = "FileSystemChanges";

		public string GetName()
		{
			return Name;
		}

		public Dictionary<Object, DatabaseDataType> Layout()
		{
			var layout = new Dictionary<Object, DatabaseDataType>();
			layout.Add(FileSystemChangesTableColumn.Id, DatabaseDataType.PrimaryKey);
			layout.Add(FileSystemChangesTableColumn.Change, DatabaseDataType.Integer);
			layout.Add(FileSystemChangesTableColumn.FullFileName, DatabaseDataType.String);
			layout.Add(FileSystemChangesTableColumn.FullOldFileName, DatabaseDataType.String);
			return layout;
		}

		/// <summary>
		/// Version 4; the after-migration hook below acts on a previous version of exactly 3.
		/// </summary>
		public int Version()
		{
			return 4;
		}

		/// <summary>
		/// Returns null rather than an empty list when the table has no indexes.
		/// </summary>
		public List<Tuple<string, List<string>>> Index()
		{
			return null;
		}


		/// <summary>
		/// Returns true for versions 3 and up; for example CanMigrate(2) is false and CanMigrate(3)
		/// is true.
		/// </summary>
		public bool CanMigrate(int currentVersion)
		{
			return currentVersion >= 3;
		}

		public void AfterCreation(IDatabaseService database)
		{}

		/// <summary>
		/// Coming from version 3, the stored changes are cleared and the JunkFullScanPerformed
		/// value under CleanerStatistics is written as 0, so the two are reset together; any other
		/// previous version leaves the data as it is.
		/// </summary>
		public void AfterMigration(IDatabaseService database, int previousVersion)
		{
			if (previousVersion == 3)
			{
				database.Clear(FileSystemChangesTable.Name);
				// Writes 0L as a long, matching the helper's name, instead of an int.
				DbAccessHelper.WriteLongValue(database, "CleanerStatistics", "JunkFullScanPerformed", 0L);
			}
		}
	}

	public enum JunkCleanerItemsTableColumn
	{
		Id = 0,
		Checked = 1,
		UncheckedEntry = 2,
		RuleCategory = 3,
		RuleSubcategory = 4,
		Attributes = 5,
		AccessedTime = 6,
		CreatedTime = 7,
		ModifiedTime = 8,
		FileName = 9,
		Path = 10,
		Flags = 11,
		FileSize = 12,
		RuleChecked = 13,
		Reason = 14,
		Warning = 15,
		SafeRule = 16,
		Backend = 17,
	}
	/// <summary>
	/// Stores the junk cleaner's found items, one row per file with its rule, timestamps, size,
	/// flags and state columns.
	/// </summary>
	public class JunkCleanerItemsTable : IDatabaseTableEx
	{
		public const string Name = "CleanerJunkItems";

		public string GetName()
		{
			return Name;
		}

		public Dictionary<Object, DatabaseDataType> Layout()
		{
			var layout = new Dictionary<Object, DatabaseDataType>();
			layout.Add(JunkCleanerItemsTableColumn.Id, DatabaseDataType.PrimaryKey);
			layout.Add(JunkCleanerItemsTableColumn.Checked, DatabaseDataType.Bool);
			layout.Add(JunkCleanerItemsTableColumn.UncheckedEntry, DatabaseDataType.String);
			layout.Add(JunkCleanerItemsTableColumn.RuleCategory, DatabaseDataType.String);
			layout.Add(JunkCleanerItemsTableColumn.RuleSubcategory, DatabaseDataType.String);
			layout.Add(JunkCleanerItemsTableColumn.Attributes, DatabaseDataType.Integer);
			layout.Add(JunkCleanerItemsTableColumn.AccessedTime, DatabaseDataType.DateTime);
			layout.Add(JunkCleanerItemsTableColumn.CreatedTime, DatabaseDataType.DateTime);
			layout.Add(JunkCleanerItemsTableColumn.ModifiedTime, DatabaseDataType.DateTime);
			layout.Add(JunkCleanerItemsTableColumn.FileName, DatabaseDataType.String);
			layout.Add(JunkCleanerItemsTableColumn.Path, DatabaseDataType.String);
			layout.Add(JunkCleanerItemsTableColumn.Flags, DatabaseDataType.Integer);
			// FileSize is the only Long column here; sizes are kept in 64 bits.
			layout.Add(JunkCleanerItemsTableColumn.FileSize, DatabaseDataType.Long);
			layout.Add(JunkCleanerItemsTableColumn.RuleChecked, DatabaseDataType.Bool);
			layout.Add(JunkCleanerItemsTableColumn.Reason, DatabaseDataType.Integer);
			layout.Add(JunkCleanerItemsTableColumn.Warning, DatabaseDataType.String);
			layout.Add(JunkCleanerItemsTableColumn.SafeRule, DatabaseDataType.Bool);
			layout.Add(JunkCleanerItemsTableColumn.Backend, DatabaseDataType.String);
			return layout;
		}

		public int Version()
		{
			return 9;
		}

		/// <summary>
		/// Builds four indexes, each a name paired with the list of column names it covers.
		/// </summary>
		public List<Tuple<string, List<string>>> Index()
		{

			List<Tuple<string, List<string>>> index = new List<Tuple<string, List<string>>>();
			// Index names start with GetType().Name, the runtime type, so this one is
			// "JunkCleanerItemsTableRulesIndex", and a subclass would get names based on its own
			// type name; the columns come from enum ToString, here "RuleCategory" and
			// "RuleSubcategory".
			index.Add(new Tuple<string, List<string>>(GetType().Name + "RulesIndex", new List<string>
			{
				JunkCleanerItemsTableColumn.RuleCategory.ToString(),
				JunkCleanerItemsTableColumn.RuleSubcategory.ToString()
			}));
			index.Add(new Tuple<string, List<string>>(GetType().Name + "UncheckedIndex", new List<string>
			{
				JunkCleanerItemsTableColumn.UncheckedEntry.ToString()
			}));
			// Single-column indexes on FileSize and Path follow; only the junk table indexes these
			// two columns.
			index.Add(new Tuple<string, List<string>>(GetType().Name + "FileSizeIndex", new List<string>
			{
				JunkCleanerItemsTableColumn.FileSize.ToString()
			}));
			index.Add(new Tuple<string, List<string>>(GetType().Name + "PathIndex", new List<string>
			{
				JunkCleanerItemsTableColumn.Path.ToString()
			}));

			return index;
		}


		/// <summary>
		/// Returns true only for versions 9 and up, equal to this table's own Version.
		/// </summary>
		public bool CanMigrate(int currentVersion)
		{
			return (currentVersion >= 9);
		}

		public void AfterCreation(IDatabaseService database)
		{}

		/// <summary>
		/// When the previous version is below 6 (for example 5), the SafeRule column is set to "0"
		/// through Update, with an empty second dictionary passed; from 6 upward nothing is
		/// changed.
		/// </summary>
		public void AfterMigration(IDatabaseService database, int previousVersion)
		{
			if (previousVersion < 6)
			{
				// The value is given as the string "0", the same text form used for every value
				// passed to Update here.
				database.Update(Name, new Dictionary<string, string>
				{
					{ JunkCleanerItemsTableColumn.SafeRule.ToString(), "0" }
				},
					new Dictionary<string, string>());
			}
		}
	}

	public enum PrivacyCleanerItemsTableColumn
	{
		Id = 0,
		Checked = 1,
		UncheckedEntry = 2,
		RuleCategory = 3,
		RuleSubcategory = 4,
		Content = 5,
		Attributes = 6,
		AccessedTime = 7,
		CreatedTime = 8,
		ModifiedTime = 9,
		FileName = 10,
		Flags = 11,
		FileSize = 12,
		Item = 13,
		Key = 14,
		Path = 15,
		Reason = 16,
		Root = 17,
		Value = 18,
		Database = 19,
		Format = 20,
		Query = 21,
		RuleChecked = 22,
		Warning = 23,
		SafeRule = 24,
		Backend = 25,
		Caption = 26,
	}
	/// <summary>
	/// Holds the privacy cleaner's found items; besides file columns it has registry-style Key,
	/// Root and Value columns and Database, Format and Query columns.
	/// </summary>
	public class PrivacyCleanerItemsTable : IDatabaseTableEx
	{
		public const string Name = "CleanerPrivacyItems";
		public string GetName()
		{
			return Name;
		}

		public Dictionary<Object, DatabaseDataType> Layout()
		{
			var layout = new Dictionary<Object, DatabaseDataType>();
			layout.Add(PrivacyCleanerItemsTableColumn.Id, DatabaseDataType.PrimaryKey);
			layout.Add(PrivacyCleanerItemsTableColumn.Checked, DatabaseDataType.Bool);
			layout.Add(PrivacyCleanerItemsTableColumn.UncheckedEntry, DatabaseDataType.String);
			layout.Add(PrivacyCleanerItemsTableColumn.RuleCategory, DatabaseDataType.String);
			layout.Add(PrivacyCleanerItemsTableColumn.RuleSubcategory, DatabaseDataType.String);
			layout.Add(PrivacyCleanerItemsTableColumn.Content, DatabaseDataType.Integer);
			layout.Add(PrivacyCleanerItemsTableColumn.Attributes, DatabaseDataType.Integer);
			layout.Add(PrivacyCleanerItemsTableColumn.AccessedTime, DatabaseDataType.DateTime);
			layout.Add(PrivacyCleanerItemsTableColumn.CreatedTime, DatabaseDataType.DateTime);
			layout.Add(PrivacyCleanerItemsTableColumn.ModifiedTime, DatabaseDataType.DateTime);
			layout.Add(PrivacyCleanerItemsTableColumn.FileName, DatabaseDataType.String);
			layout.Add(PrivacyCleanerItemsTableColumn.Flags, DatabaseDataType.Integer);
			layout.Add(PrivacyCleanerItemsTableColumn.FileSize, DatabaseDataType.Long);
			layout.Add(PrivacyCleanerItemsTableColumn.Item, DatabaseDataType.String);
			layout.Add(PrivacyCleanerItemsTableColumn.Key, DatabaseDataType.String);
			layout.Add(PrivacyCleanerItemsTableColumn.Path, DatabaseDataType.String);
			layout.Add(PrivacyCleanerItemsTableColumn.Reason, DatabaseDataType.Integer);
			layout.Add(PrivacyCleanerItemsTableColumn.Root, DatabaseDataType.Integer);
			layout.Add(PrivacyCleanerItemsTableColumn.Value, DatabaseDataType.String);
			layout.Add(PrivacyCleanerItemsTableColumn.Database, DatabaseDataType.String);
			layout.Add(PrivacyCleanerItemsTableColumn.Format, DatabaseDataType.Integer);
			layout.Add(PrivacyCleanerItemsTableColumn.Query, DatabaseDataType.String);
			layout.Add(PrivacyCleanerItemsTableColumn.RuleChecked, DatabaseDataType.Bool);
			layout.Add(PrivacyCleanerItemsTableColumn.Warning, DatabaseDataType.String);
			layout.Add(PrivacyCleanerItemsTableColumn.SafeRule, DatabaseDataType.Bool);
			layout.Add(PrivacyCleanerItemsTableColumn.Backend, DatabaseDataType.String);
			layout.Add(PrivacyCleanerItemsTableColumn.Caption, DatabaseDataType.String);
			return layout;
		}

		public int Version()
		{
			return 9;
		}

		/// <summary>
		/// Only the rules and unchecked indexes are built here, with no FileSize or Path index,
		/// unlike the junk table.
		/// </summary>
		public List<Tuple<string, List<string>>> Index()
		{
			List<Tuple<string, List<string>>> index = new List<Tuple<string, List<string>>>();
			index.Add(new Tuple<string, List<string>>(GetType().Name + "RulesIndex", new List<string>
			{
				PrivacyCleanerItemsTableColumn.RuleCategory.ToString(),
				PrivacyCleanerItemsTableColumn.RuleSubcategory.ToString()
			}));
			index.Add(new Tuple<string, List<string>>(GetType().Name + "UncheckedIndex", new List<string>
			{
				PrivacyCleanerItemsTableColumn.UncheckedEntry.ToString()
			}));

			return index;
		}


		/// <summary>
		/// Returns true for versions 9 and up only, like the junk table.
		/// </summary>
		public bool CanMigrate(int currentVersion)
		{
			return (currentVersion >= 9);
		}

		public void AfterCreation(IDatabaseService database)
		{}

		/// <summary>
		/// Same reset as the junk table: a previous version below 6 sets SafeRule to "0", later
		/// versions are left alone.
		/// </summary>
		public void AfterMigration(IDatabaseService database, int previousVersion)
		{
			if (previousVersion < 6)
			{
				database.Update(Name, new Dictionary<string, string>
				{
					{ PrivacyCleanerItemsTableColumn.SafeRule.ToString(), "0" }
				},
					new Dictionary<string, string>());
			}
		}
	}

	public enum RegistryChangesTableColumn
	{
		Id = 0,
		KeyName = 1,
		ValueName = 2,
		Change = 3,
	}
	/// <summary>
	/// Records registry changes by key name, value name and a numeric change code; it implements
	/// IDatabaseTable and defines no AfterCreation or AfterMigration method.
	/// </summary>
	public class RegistryChangesTable : IDatabaseTable
	{
		public const string Name = "RegistryChanges";
		public string GetName()
		{
			return Name;
		}

		public Dictionary<Object, DatabaseDataType> Layout()
		{
			var layout = new Dictionary<Object, DatabaseDataType>();
			layout.Add(RegistryChangesTableColumn.Id, DatabaseDataType.PrimaryKey);
			layout.Add(RegistryChangesTableColumn.KeyName, DatabaseDataType.String);
			layout.Add(RegistryChangesTableColumn.ValueName, DatabaseDataType.String);
			layout.Add(RegistryChangesTableColumn.Change, DatabaseDataType.Integer);
			return layout;
		}

		public int Version()
		{
			return 1;
		}

		public List<Tuple<string, List<string>>> Index()
		{
			return null;
		}

		/// <summary>
		/// Returns true for every version.
		/// </summary>
		public bool CanMigrate(int currentVersion)
		{
			return true;
		}
	}

	public enum RegistryCleanerItemsTableColumn
	{
		Id = 0,
		Checked = 1,
		UncheckedEntry = 2,
		RuleCategory = 3,
		RuleSubcategory = 4,
		Attributes = 5,
		Item = 6,
		Key = 7,
		Path = 8,
		Reason = 9,
		Root = 10,
		Value = 11,
		FileSize = 12,
		ModifiedTime = 13,
		RuleChecked = 14,
		Warning = 15,
		SafeRule = 16,
		Backend = 17,
		Caption = 18,
	}
	/// <summary>
	/// Holds the registry cleaner's found items with root, key, value and item columns plus the
	/// shared rule, state and warning columns.
	/// </summary>
	public class RegistryCleanerItemsTable : IDatabaseTableEx
	{
		public const string Name = "CleanerRegistryItems";
		public string GetName()
		{
			return Name;
		}

		public Dictionary<Object, DatabaseDataType> Layout()
		{
			var layout = new Dictionary<Object, DatabaseDataType>();
			layout.Add(RegistryCleanerItemsTableColumn.Id, DatabaseDataType.PrimaryKey);
			layout.Add(RegistryCleanerItemsTableColumn.Checked, DatabaseDataType.Bool);
			layout.Add(RegistryCleanerItemsTableColumn.UncheckedEntry, DatabaseDataType.String);
			layout.Add(RegistryCleanerItemsTableColumn.RuleCategory, DatabaseDataType.String);
			layout.Add(RegistryCleanerItemsTableColumn.RuleSubcategory, DatabaseDataType.String);
			layout.Add(RegistryCleanerItemsTableColumn.Attributes, DatabaseDataType.Integer);
			layout.Add(RegistryCleanerItemsTableColumn.Item, DatabaseDataType.String);
			layout.Add(RegistryCleanerItemsTableColumn.Key, DatabaseDataType.String);
			layout.Add(RegistryCleanerItemsTableColumn.Path, DatabaseDataType.String);
			layout.Add(RegistryCleanerItemsTableColumn.Reason, DatabaseDataType.Integer);
			layout.Add(RegistryCleanerItemsTableColumn.Root, DatabaseDataType.Integer);
			layout.Add(RegistryCleanerItemsTableColumn.Value, DatabaseDataType.String);
			// Columns are added by enum member, not in numeric order: ModifiedTime (13) goes in
			// before FileSize (12).
			layout.Add(RegistryCleanerItemsTableColumn.ModifiedTime, DatabaseDataType.DateTime);
			layout.Add(RegistryCleanerItemsTableColumn.FileSize, DatabaseDataType.Long);
			layout.Add(RegistryCleanerItemsTableColumn.RuleChecked, DatabaseDataType.Bool);
			layout.Add(RegistryCleanerItemsTableColumn.Warning, DatabaseDataType.String);
			layout.Add(RegistryCleanerItemsTableColumn.SafeRule, DatabaseDataType.Bool);
			layout.Add(RegistryCleanerItemsTableColumn.Backend, DatabaseDataType.String);
			layout.Add(RegistryCleanerItemsTableColumn.Caption, DatabaseDataType.String);
			return layout;
		}

		public int Version()
		{
			return 9;
		}

		public List<Tuple<string, List<string>>> Index()
		{

			List<Tuple<string, List<string>>> index = new List<Tuple<string, List<string>>>();
			index.Add(new Tuple<string, List<string>>(GetType().Name + "RulesIndex", new List<string>
			{
				RegistryCleanerItemsTableColumn.RuleCategory.ToString(),
				RegistryCleanerItemsTableColumn.RuleSubcategory.ToString()
			}));
			index.Add(new Tuple<string, List<string>>(GetType().Name + "UncheckedIndex", new List<string>
			{
				RegistryCleanerItemsTableColumn.UncheckedEntry.ToString()
			}));

			return index;
		}


		/// <summary>
		/// Accepts versions 3 and up, a wider range than the junk and privacy tables, which require
		/// 9.
		/// </summary>
		public bool CanMigrate(int currentVersion)
		{
			return currentVersion >= 3;
		}

		public void AfterCreation(IDatabaseService database)
		{}

		/// <summary>
		/// The threshold here is 7, not 6: for example, a previous version of 6 still gets SafeRule
		/// set to "0", while in the junk and privacy tables it would not.
		/// </summary>
		public void AfterMigration(IDatabaseService database, int previousVersion)
		{
			if (previousVersion < 7)
			{
				database.Update(Name, new Dictionary<string, string>
				{
					{ RegistryCleanerItemsTableColumn.SafeRule.ToString(), "0" }
				},
					new Dictionary<string, string>());
			}
		}
	}

	#endregion
}
