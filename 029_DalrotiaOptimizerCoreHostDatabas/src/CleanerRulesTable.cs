using System;
using Dalrotia.Optimizer.Infrastructure.Database;

namespace Dalrotia.Optimizer.Core.Host.Database
{
    /// <summary>
    /// The entry key is itself the primary key, so each entry appears at most once.
    /// </summary>
    public enum CleanerItemUncheckedTableColumn
    {
        [ColumnSpecs(DatabaseDataType.PrimaryKey)] EntryKey
    };

    /// <summary>
    /// Shared rule columns come first, then the file-specific ones; EntryKey links a row to the
    /// unchecked tables.
    /// </summary>
    public enum CleanerFileItemsColumn
    {
        [ColumnSpecs(DatabaseDataType.PrimaryKey)] Id,

        Backend,
        RuleCategory,
        RuleSubcategory,
        [ColumnSpecs(DatabaseDataType.Bool)] RuleChecked,
        [ColumnSpecs(DatabaseDataType.Bool)] UserChecked,

        Path,
        FileName,
        [ColumnSpecs(DatabaseDataType.Long)] FileSize,
        [ColumnSpecs(DatabaseDataType.Long)] Attributes,

        Warning,

        [ColumnSpecs(DatabaseDataType.String)] EntryKey,
        // Added: members the code uses.
        [ColumnSpecs(DatabaseDataType.Bool)] Checked,
        FilePath,
        Reason,
        [ColumnSpecs(DatabaseDataType.Long)] Size,
        // Added: members the code uses.
        Category, Enabled, FileSource, KeyLower, Subcategory, Target,
    };

    public enum CleanerRegistryItemsColumn
    {
        [ColumnSpecs(DatabaseDataType.PrimaryKey)] Id,

        Backend,
        RuleCategory,
        RuleSubcategory,
        [ColumnSpecs(DatabaseDataType.Bool)] RuleChecked,
        [ColumnSpecs(DatabaseDataType.Bool)] UserChecked,

        Key,
        Item,
        Warning,

        [ColumnSpecs(DatabaseDataType.String)] EntryKey,
        // Added: members the code uses.
        EntryValue,
        Reason,
        // Added: members the code uses.
        Category, Checked, Enabled, KeyLower, Name, Path, Subcategory,
    };

    /// <summary>
    /// FileSize is declared as Long, matching the file items table.
    /// </summary>
    public enum CleanerDatabaseItemsColumn
    {
        [ColumnSpecs(DatabaseDataType.PrimaryKey)] Id,

        Backend,
        RuleCategory,
        RuleSubcategory,
        [ColumnSpecs(DatabaseDataType.Bool)] RuleChecked,
        [ColumnSpecs(DatabaseDataType.Bool)] UserChecked,

        Database,
        Value,

        Query,
        Format,
        Flags,
        [ColumnSpecs(DatabaseDataType.Long)] FileSize,
        Warning,

        [ColumnSpecs(DatabaseDataType.String)] EntryKey,
        // Added: members the code uses.
        DbKey,
        DbValue,
        Reason,
        [ColumnSpecs(DatabaseDataType.Long)] ValueSize,
        // Added: members the code uses.
        Data, KeyLower,
    };
}
