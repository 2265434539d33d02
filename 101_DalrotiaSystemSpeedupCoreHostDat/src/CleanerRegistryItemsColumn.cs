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
        // read by the "skip items created within" condition of the host's item queries (095)
        ModifiedTime
    }
}
