/*
 * Implements the mini GUI accessor by forwarding both calls to the injected launcher main window.
 * Visibility reads its IsVisible, and opening calls its Show.
 */
using Dalrotia.OE.UiCore;

namespace Dalrotia.OE.MiniGui
{
    public class MiniGuiAccessor : IMiniGuiAccessor
    {
        private readonly ILauncherMainWindow launcherMainWindow;

        public MiniGuiAccessor(ILauncherMainWindow launcherMainWindow)
        {
            this.launcherMainWindow = launcherMainWindow;
        }

        public bool MiniGuiIsVisible()
        {
            return launcherMainWindow.IsVisible;
        }

        public void OpenMiniGui()
        {
            launcherMainWindow.Show();
        }
    }
}
