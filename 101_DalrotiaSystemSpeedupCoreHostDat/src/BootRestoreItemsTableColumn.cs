namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
    /// <summary>
    /// Member names double as SQL column names; renaming one is a schema change for restore data.
    /// </summary>
    public enum BootRestoreItemsTableColumn
    {
        Id,
        SnapshotId,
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
        InitiallyValid,
        // used by the host services (095), declared nowhere
        OptimizedState,
        OriginalState,
        Snapshot,
        TargetArguments,
        State,
        TargetArg,
        UndoState,
        Username = UserName
    }
}
