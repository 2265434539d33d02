/*
 * Scans for cleaner items, handing each to an ICleanerScanCallback, and repairs them through
 * separate start, per-item and finish calls; every member returns an int.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface ICleanerBackend
    {
        int                         CancelScan();
        int                         FinishRepair();
        int                         RepairItem( ICleanerItem item );
        int                         ScanForItems( ICleanerScanCallback callback, int sessionId, MasterScannerMode mode );
        int                         StartRepair( string backupfile );
    }
}
