/*
 * Loads rules for a session, applies them to boot items, and unloads them.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface IBootScanRulesBackend
    {
        bool Load( int sessionId );
        bool Apply( BootStoreItem item );
        bool Unload();
    }
}
