/*
 * Per-service actions (click, open, install) plus clickable and active checks.
 */
namespace Dalrotia.OE.MiniGui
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
