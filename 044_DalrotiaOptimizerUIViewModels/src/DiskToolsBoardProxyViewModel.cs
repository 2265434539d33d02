/*
 * Hosts the disk tools board pages and chooses the slide animation when the active page changes.
 * If no page is active at initialization, it switches to "DiskToolsBoard". The target view's type
 * name decides the direction: returning to the board slides right, and opening the SMART viewer or
 * disk optimizer slides left.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.UI.Common;
using LogModule = Dalrotia.Optimizer.Common.Tools.LogModule;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    public class DiskToolsBoardProxyViewModel : ProxyViewModel
    {
        public DiskToolsBoardProxyViewModel()
        {
            Name = "DiskToolsBoard";
        }

        protected override void InitializeView()
        {
            // Only the first initialization sets a page; later ones keep the current page and
            // re-raise ActivePage.
            if (ActivePage == null)
            {
                Log.Verbose(LogModule.UI, string.Format("<{0}> Setting and switching to default first page", Name));
                SetActivePage("DiskToolsBoard");
            }

            Update("ActivePage");
        }

        protected override void GetAnimationProperties(object newView, out PanelAnimationInfo.Direction direction, out PanelAnimationInfo.Animation animation)
        {
            switch (newView.GetType().Name)
            {
                case "DiskToolsBoard":
                    direction = PanelAnimationInfo.Direction.Right;
                    animation = PanelAnimationInfo.Animation.Overwrite;
                    break;
                case "SmartStatusViewer":
                case "DiskToolsBoardDiskOptimizer":
                    direction = PanelAnimationInfo.Direction.Left;
                    animation = PanelAnimationInfo.Animation.Overwrite;
                    break;
                // Any other view type switches without animation, so a new page type needs its own
                // case to animate.
                default:
                    direction = PanelAnimationInfo.Direction.Right;
                    animation = PanelAnimationInfo.Animation.None;
                    break;
            }
        }
    }
}
