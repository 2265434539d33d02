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
        // used by the host services (095), declared nowhere
        Checked,
        FileInsecure,
        ObjectName,
        Size,
        // its own member: as an alias of RuleSubcategory its name became the table's column name
        RuleSubCategory,
        // used by the device optimization worker's scanners (123), declared nowhere
        IsChecked,
        IsVisible,
        SearchKey,
        CleanerName,
        Category,
        Subcategory,
        Selectable,
        File,
        Name,
        CleanerBackend,
        // read by the "skip items created within" condition of the host's item queries (095)
        ModifiedTime
    }
}
