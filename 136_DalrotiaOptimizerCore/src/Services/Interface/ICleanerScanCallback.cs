/*
 * Receives found items and location progress during a cleaner scan.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface ICleanerScanCallback
    {
        void                OnNewItem( ICleanerItem item );
        void                OnProgress( string location);
    }
}
