namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
    /// <summary>
    /// Member names double as SQL column names; renaming one is a schema change.
    /// </summary>
    public enum CleanerRegistryItemsColumn
    {
        Id,
        Backend,
        RuleCategory,
        RuleSubcategory,
        RuleChecked,
        UserChecked,
        Key,
        Item,
        Warning,
        EntryKey,
        // used by the host services (095), declared nowhere
        Checked,
        ObjectName,
        RegKey,
        RegistryInsecure,
        // used by the device optimization worker's scanners (123), declared nowhere
        Category,
        Subcategory,
        Selectable,
        SearchKey,
        // read by the "skip items created within" condition of the host's item queries (095)
        ModifiedTime
    }
}
