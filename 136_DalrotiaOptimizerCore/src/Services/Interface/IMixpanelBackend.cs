/*
 * Records named events with a properties string, flushes events and sends a heartbeat, each
 * returning an int.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface IMixpanelBackend
    {
        int                 FlushEvents();
        int                 NewEvent( string name, string properties );
        int                 Heartbeat();
    }
}
