using System;

namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
    /// <summary>
    /// Member names double as SQL column names; renaming one is a schema change for stored scan
    /// results.
    /// </summary>
    public enum CleanerDatabaseItemsColumn
    {
        Id,
        Backend,
        RuleCategory,
        RuleSubcategory,
        RuleChecked,
        UserChecked,
        Database,
        Value,
        Query,
        Format,
        Flags,
        FileSize,
        Warning,
        EntryKey,
        // used by the host services (095), declared nowhere
        Checked,
        DatabaseInsecure,
        ObjectName,
        Path,
        Size,
        // used by the device optimization worker's scanners (123), declared nowhere
        HiveBaseSize,
        Hive,
        QueryFlags,
        SearchKey,
        // read by the "skip items created within" condition of the host's item queries (095)
        ModifiedTime
    }
}
