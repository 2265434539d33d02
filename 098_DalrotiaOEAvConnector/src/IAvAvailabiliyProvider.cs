/*
 * Reports antivirus availability: installed, guard running, state readable, Windows starting.
 */
namespace Dalrotia.OE.AvConnector
{
    public interface IAvAvailabiliyProvider
    {
        bool CanGetAvState();
        bool IsInstalled();
        bool IsGuardRunning();
        bool IsWindowsStarting();
    }
}
