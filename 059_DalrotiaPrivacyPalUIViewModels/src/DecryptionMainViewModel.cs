/*
 * Proxy view model for the Decryption section. It does not forward view events, opens on the
 * DecryptionSelectFiles page, and picks a transition for each incoming page.
 */
namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    using Dalrotia.PrivacyPal.Infractructure.Presentation.ViewModel;
    using Dalrotia.PrivacyPal.Infrastructure.Presentation;

    public class DecryptionMainViewModel : ProxyViewModel
    {
        public DecryptionMainViewModel()
        {
            Name = "Decryption";
            ForwardViewEvents = false;
        }

        protected override void InitializeView()
        {
            // SetActivePage is followed by an explicit ActivePage notice so that the binding shows
            // the first page.
            this.SetActivePage("DecryptionSelectFiles");
            this.Update("ActivePage");
        }

        protected override void GetAnimationProperties(
            object newView,
            out PanelAnimationInfo.Direction direction,
            out PanelAnimationInfo.Animation animation)
        {
            // Matches on the short name of the runtime type. A DecryptionSelectFiles view fades in
            // from the top, and every other view moves in from the left.
            var viewName = newView.GetType().Name;
            if (viewName == "DecryptionSelectFiles")
            {
                direction = PanelAnimationInfo.Direction.Top;
                animation = PanelAnimationInfo.Animation.Transparency;
            }
            else
            {
                direction = PanelAnimationInfo.Direction.Left;
                animation = PanelAnimationInfo.Animation.Move;
            }
        }
    }
}
