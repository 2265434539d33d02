/*
 * Column identifiers for boot store items. They cover the entry's identity, publisher, validity
 * and change flags, original versus optimized state, target file details and system entry
 * location.
 */
namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
    public enum BootStoreItemsTableColumn
    {
        Id, 
        Store,
        Kind,
        Title,
        Publisher,
        IsNew,
        IsSystem,
        IsValid,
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
        IsChanged,
        IsChecked,
        InitiallyValid,
        Description,
    }
}
