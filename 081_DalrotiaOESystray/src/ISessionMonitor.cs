/*
 * Declares an event source that reports Windows session changes to subscribers.
 */
namespace Dalrotia.OE.Systray
{
    public interface ISessionMonitor
    {
        event SessionChangedEventHandler SessionChanged;
    }
}
