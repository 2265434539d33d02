/*
 * Has the same nine member names as DashboardState in the same order, so members with equal names
 * share integer values.
 */
namespace Dalrotia.SystemSpeedup.UI.Styles.Standard
{
    public enum ScannerState
    {
        Initial,

        Scanning,
        ScanCanceled,
        ScanFinished,

        CreatingRestorePointStart,
        CreatingRestorePointFinish,

        Optimizing,
        OptimizationCanceled,
        OptimizationFinished,
    }
}
