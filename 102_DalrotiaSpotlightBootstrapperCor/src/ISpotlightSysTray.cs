/*
 * A Start and Stop pair controlling the system tray component.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core
{
    public interface ISpotlightSysTray
    {
        void Start();
        void Stop();
    }
}
