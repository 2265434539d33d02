/*
 * Loads boot-scan rules for a session, applies them to a BootStoreItem, and unloads them, each
 * step reporting success.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IBootScanRulesBackend
    {
        bool Load(int sessionId);
        bool Apply(BootStoreItem item);
        bool Unload();
    }
}
