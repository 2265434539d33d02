/*
 * Hosts the file shredder's pages under the name "FileShredder" and opens the choose page the
 * first time the view initializes, keeping whatever page is active on later calls. Every page
 * change uses the same animation, whatever the new view is.
 */
using Dalrotia.PrivacyPal.Infractructure.Presentation.ViewModel;
using Dalrotia.PrivacyPal.Infrastructure.Presentation;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    public class FileShredderMainViewModel : ProxyViewModel
    {
        public FileShredderMainViewModel()
        {
            Name = "FileShredder";
            ForwardViewEvents = false;
        }

        protected override void InitializeView()
        {
            if (ActivePage == null)
            {
                Log.Verbose(LogModule.PrivacyPal, string.Format("<{0}> Setting and switching to default first page", Name));
                SetActivePage("FileShredderChoose");
            }

            // ActivePage is re-notified in both cases so the view binds to the current page.
            Update("ActivePage");
        }

        protected override void GetAnimationProperties(object newView, out PanelAnimationInfo.Direction direction, out PanelAnimationInfo.Animation animation)
        {
            var viewName = newView.GetType().Name;
            direction = PanelAnimationInfo.Direction.Right;
            animation = PanelAnimationInfo.Animation.Fade | PanelAnimationInfo.Animation.Slide;
        }
    }
}
