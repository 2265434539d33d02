/*
 * Records named events with a properties string, flushes events and sends a heartbeat; each call
 * returns an int.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IMixpanelBackend
    {
        int FlushEvents();
        int NewEvent(string name, string properties);
        int Heartbeat();
    }
}
