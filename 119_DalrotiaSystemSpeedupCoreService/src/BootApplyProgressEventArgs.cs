namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public delegate void BootApplyProgressEventHandler(BootOptimizerCommandStatusResponse e);
    public delegate void BootApplyStartedEventHandler();
    /// <summary>
    /// Both flags are reported, so a cancelled run can still say whether it optimized.
    /// </summary>
    public delegate void BootApplyFinishedEventHandler(bool optimized, bool cancelled);


    /// <summary>
    /// The stages of an apply run. Cancelling is reported while the run stops.
    /// </summary>
    public enum BootOptimizationStage
    {
        None,
        CreatingRestorePoint,
        StartupOptimization,
        PreDefragmentScripts,
        Defragmentation,
        Finished,
        Cancelling,
        // used by the host services (095), declared nowhere
        Canceling,
        Defragmenting,
        Done,
        OptimizingStartupItems,
        PreDefragmenting,
        // used by the view models (140): the host's stage names under the UI's spelling, and the UI's own stages
        OptimizingItems = OptimizingStartupItems,
        Pre_Defragmenting = PreDefragmenting,
        Initializing,
        Running,
        CalculatingResult,
        RestartRequired
    }
}
