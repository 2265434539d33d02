/*
 * Connects to a service through clicking, opening its main GUI, installing, and state checks.
 */
namespace Dalrotia.OE.UiCore
{
    public interface IServiceConnector
    {
        void OnClick();
        bool OpenMainGui();
        bool Install();
        bool IsClickable();
        bool IsActive();
    }
}
