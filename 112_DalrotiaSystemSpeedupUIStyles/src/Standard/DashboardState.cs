/*
 * Names the dashboard stages for scanning, creating a restore point and optimizing; the members
 * get implicit values 0 through 8.
 */
namespace Dalrotia.SystemSpeedup.UI.Styles.Standard
{
    public enum DashboardState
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
