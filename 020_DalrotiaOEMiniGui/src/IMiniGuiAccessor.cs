/*
 * Lets callers show the mini GUI and ask whether it is visible, without depending on the window
 * type.
 */
namespace Dalrotia.OE.MiniGui
{
    public interface IMiniGuiAccessor
    {
        void OpenMiniGui();

        bool MiniGuiIsVisible();
    }
}
