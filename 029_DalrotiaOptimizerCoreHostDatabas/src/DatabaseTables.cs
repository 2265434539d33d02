/*
 * Column enums for the other tables the host database module creates: unchecked cleaner entries,
 * customer values, defragmenter and change-tracking records, startup items, boot store items,
 * restore snapshots and their items, cleaner exclusions and user benefits. Members marked with
 * ColumnSpecs declare a DatabaseDataType, and unmarked members declare none. CustomerValue is the
 * only enum here without any ColumnSpecs attribute.
 */
using System;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Host.Interfaces;
using Dalrotia.Optimizer.Infrastructure.Database;


namespace Dalrotia.Optimizer.Core.Host.Database
{
    /// <summary>
    /// No member is marked PrimaryKey, unlike most layouts in this file; EntryKey and Checked are
    /// the only typed columns.
    /// </summary>
    public enum CleanerUncheckedTableColumn
    {
        ContentType,
        [ColumnSpecs(DatabaseDataType.String)] EntryKey,
        Source,
        [ColumnSpecs(DatabaseDataType.Bool)] Checked
    };

    public enum CustomerValueTableColumn
    {
        [ColumnSpecs(DatabaseDataType.PrimaryKey)] Key,
        Value,
    };

    public enum DefragmenterStatisticsTableColumn
    {
        [ColumnSpecs(DatabaseDataType.PrimaryKey)] Id,
        [ColumnSpecs(DatabaseDataType.String)] Drive,
        [ColumnSpecs(DatabaseDataType.DateTime)] LastDefragmentation
    };

    /// <summary>
    /// Name is the key, so there is one Version entry per name.
    /// </summary>
    public enum DbSchemaTableColumn
    {
        [ColumnSpecs(DatabaseDataType.PrimaryKey)] Name,
        Version
    };

    public enum FileSystemChangesTableColumn
    {
        [ColumnSpecs(DatabaseDataType.PrimaryKey)] Id,
        /// <summary>
        /// Change is Integer here but String in RegistryChangesTableColumn, so the two tables store
        /// their change kinds differently.
        /// </summary>
        [ColumnSpecs(DatabaseDataType.Integer)] Change,
        [ColumnSpecs(DatabaseDataType.String)] FullFileName,
        [ColumnSpecs(DatabaseDataType.String)] FullOldFileName,
    };

    public enum RegistryChangesTableColumn
    {
        [ColumnSpecs(DatabaseDataType.PrimaryKey)] Id,
        [ColumnSpecs(DatabaseDataType.String)] KeyName,
        [ColumnSpecs(DatabaseDataType.String)] ValueName,
        [ColumnSpecs(DatabaseDataType.String)] Change,
    };

    public enum StartupGuardItemsTableColumn
    {
        [ColumnSpecs(DatabaseDataType.PrimaryKey)] Id,
        [ColumnSpecs(DatabaseDataType.String)] Name,
        [ColumnSpecs(DatabaseDataType.Integer)] Type,
        [ColumnSpecs(DatabaseDataType.Integer)] State,
        [ColumnSpecs(DatabaseDataType.String)] Location,
        [ColumnSpecs(DatabaseDataType.Bool)] Managed,
        [ColumnSpecs(DatabaseDataType.String)] User,
    }

    /// <summary>
    /// Apart from the key, only six Bool flags are typed; the names, targets, states, system fields
    /// and Key carry no ColumnSpecs.
    /// </summary>
    public enum BootStoreItemsTableColumn
    {
        [ColumnSpecs(DatabaseDataType.PrimaryKey)] Id,
        Store,
        Kind,
        Title,
        Publisher,
        [ColumnSpecs(DatabaseDataType.Bool)] IsNew,
        [ColumnSpecs(DatabaseDataType.Bool)] IsSystem,
        [ColumnSpecs(DatabaseDataType.Bool)] IsValid,
        OriginalState,
        OptimizedState,
        UserName,
        TargetFile,
        TargetIcon,
        TargetArgs,
        SystemEntry,
        SystemPath,
        SystemRestore,
        SystemAttributes,
        Key,
        [ColumnSpecs(DatabaseDataType.Bool)] IsChanged,
        [ColumnSpecs(DatabaseDataType.Bool)] IsChecked,
        [ColumnSpecs(DatabaseDataType.Bool)] InitiallyValid,
    }

    public enum BootRestoreSnapshotsTableColumn
    {
        [ColumnSpecs(DatabaseDataType.PrimaryKey)] Id,
        [ColumnSpecs(DatabaseDataType.DateTime)] CreationTime,
        [ColumnSpecs(DatabaseDataType.Bool)] Restorable,
        UserName,
    }

    /// <summary>
    /// Shares many field names with BootStoreItemsTableColumn but records NewState and
    /// PreviousState instead, plus a SnapshotId declared Integer.
    /// </summary>
    public enum BootRestoreItemsTableColumn
    {
        [ColumnSpecs(DatabaseDataType.PrimaryKey)] Id,
        [ColumnSpecs(DatabaseDataType.Integer)] SnapshotId,
        Kind,
        TargetFile,
        TargetIcon,
        TargetArgs,
        UserName,
        NewState,
        PreviousState,
        SystemEntry,
        SystemPath,
        SystemRestore,
        SystemAttributes,
        Title,
        [ColumnSpecs(DatabaseDataType.Bool)] InitiallyValid
    }

    /// <summary>
    /// Location and ExcludedAt carry no ColumnSpecs, so ExcludedAt is not declared DateTime; the
    /// registry exclusions layout below is the same.
    /// </summary>
    public enum CleanerFileExclusionsColumn
    {
        [ColumnSpecs(DatabaseDataType.PrimaryKey)] Id,
        Location,
        ExcludedAt,
    }

    public enum CleanerRegistryExclusionsColumn
    {
        [ColumnSpecs(DatabaseDataType.PrimaryKey)] Id,
        Location,
        ExcludedAt,
    }

    public enum CustomerValue
    {
        BootTimeSaved,
        PrivacyIssuesFixed,
        StorageCleaned,
        AutoScanLifeTimeSaved,
        LifeTimeSaved,
    }

    /// <summary>
    /// Value is Long and Date is DateTime, while Type has no declared type.
    /// </summary>
    public enum UserBenefitsColumn 
    {
        [ColumnSpecs(DatabaseDataType.PrimaryKey)] Id,
        Type,
        [ColumnSpecs(DatabaseDataType.Long)] Value,
        [ColumnSpecs(DatabaseDataType.DateTime)] Date,
    } 
}
