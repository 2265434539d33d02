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
        // the device optimization worker's scanners (123) name their rows so; ToTableRow (123) maps them to the table's columns
        HiveBaseSize,
        Hive,
        QueryFlags,
        SearchKey,
        // read by the "skip items created within" condition of the host's item queries (095)
        ModifiedTime
    }
}
