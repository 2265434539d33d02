/*
 * Scans for cleaner items through a callback for a session and scanner mode, cancels a scan, and
 * repairs items between StartRepair, which takes a backup file, and FinishRepair.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface ICleanerBackend
    {
        int ScanForItems(ICleanerScanCallback callback, int sessionId, MasterScannerMode mode);
        int CancelScan();
        int StartRepair(string backupfile);
        int FinishRepair();
        int RepairItem(ICleanerItem item);
    }
}
