/*
 * Shows the GUI of a service by name and returns a bool outcome.
 */
namespace Dalrotia.OE.UiCore
{
    public interface IServiceGuiStarter
    {
        bool ShowGui(string serviceName);
    }
}
