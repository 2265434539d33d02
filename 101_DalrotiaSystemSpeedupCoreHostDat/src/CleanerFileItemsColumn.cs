namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
    /// <summary>
    /// Member names double as SQL column names; renaming one is a schema change for stored scan
    /// results.
    /// </summary>
    public enum CleanerFileItemsColumn
    {
        Id,
        Backend,
        RuleCategory,
        RuleSubcategory,
        RuleChecked,
        UserChecked,
        Path,
        FileName,
        FileSize,
        Attributes,
        ItemsCount,
        Warning,
        EntryKey,
        // read by the "skip items created within" condition of the host's item queries (095)
        ModifiedTime
    }
}
