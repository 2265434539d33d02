/*
 * Column layouts for the cleaner's unchecked-entry list and its three kinds of found items: files,
 * registry entries and database entries. The three item layouts share a leading Id key, Backend,
 * RuleCategory, RuleSubcategory and two Bool flags, RuleChecked and UserChecked, and each ends
 * with a String EntryKey.
 */
using System;
using Dalrotia.Optimizer.Infrastructure.Database;

namespace Dalrotia.Optimizer.Core.Host.Database
{
    public enum CleanerItemUncheckedTableColumn
    {
        /// <summary>
        /// EntryKey is the only column and the primary key, so each key can appear once.
        /// </summary>
        [ColumnSpecs(DatabaseDataType.PrimaryKey)] EntryKey
    };

    public enum CleanerFileItemsColumn
    {
        [ColumnSpecs(DatabaseDataType.PrimaryKey)] Id,

        Backend,
        RuleCategory,
        RuleSubcategory,
        /// <summary>
        /// Two separate flags keep the rule's own check state apart from the user's choice.
        /// </summary>
        [ColumnSpecs(DatabaseDataType.Bool)] RuleChecked,
        [ColumnSpecs(DatabaseDataType.Bool)] UserChecked,

        Path,
        FileName,
        [ColumnSpecs(DatabaseDataType.Long)] FileSize,
        [ColumnSpecs(DatabaseDataType.Long)] Attributes,

        Warning,

        [ColumnSpecs(DatabaseDataType.String)] EntryKey,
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
    };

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
        /// <summary>
        /// Database items also record a Long FileSize, next to Query, Format and Flags, which carry
        /// no ColumnSpecs.
        /// </summary>
        [ColumnSpecs(DatabaseDataType.Long)] FileSize,
        Warning,

        [ColumnSpecs(DatabaseDataType.String)] EntryKey,
    };
}
