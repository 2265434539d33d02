/*
 * Proxy view model named DiskToolsBoard that hosts the disk tools pages: on first initialization
 * it switches to the DiskToolsBoard page, and it picks a page transition from the type name of the
 * view being shown.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class DiskToolsBoardProxyViewModel : ProxyViewModel
    {
        public DiskToolsBoardProxyViewModel()
        {
            Name = "DiskToolsBoard";
        }

        protected override void InitializeView()
        {
            // A page that is already active is kept, so returning to this proxy does not reset
            // navigation.
            if (ActivePage == null)
            {
                Log.Verbose(LogModule.MajorPit, string.Format("<{0}> Setting and switching to default first page", Name));
                SetActivePage("DiskToolsBoard");
            }

            Update("ActivePage");
        }

        protected override void GetAnimationProperties(
            object newView,
            out PanelAnimationInfo.Direction direction,
            out PanelAnimationInfo.Animation animation)
        {
            var viewModelName = newView.GetType().Name;
            // Matches the runtime type name exactly; only a type named DiskToolsBoard moves in
            // horizontally, and any other view switches without animation.
            switch (viewModelName)
            {
                case "DiskToolsBoard":
                    direction = PanelAnimationInfo.Direction.Horizontal;
                    animation = PanelAnimationInfo.Animation.MoveIn;
                    break;
                
                default:
                    direction = PanelAnimationInfo.Direction.Vertical;
                    animation = PanelAnimationInfo.Animation.None;
                    break;
            }
        }
    }
}
