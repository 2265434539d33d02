/*
 * Hosts the main content area and swaps views that the container resolves by key. `SetContentView`
 * resolves the new view and does nothing when it is the instance already shown. Otherwise it
 * notifies the outgoing view's view model that it is hidden and the incoming one that it is shown,
 * finding each by the view type name plus "ViewModel". It then records the animation settings for
 * the transition and sets `Content`. On container setup it starts on "Games" with no animation.
 */
using Dalrotia.GameBooster.Infrastructure.Presentation;
using Microsoft.Practices.Unity;
using Dalrotia.GameBooster.Infractructure.Presentation.ViewModel;

namespace Dalrotia.GameBooster.UI.ViewModels
{
    public class GameBoosterViewModel : ViewModel, IViewModelEvents
    {
        private object _content;

        /// <summary>
        /// The setter always raises the change, even when the same value is assigned again.
        /// </summary>
        public object Content
        {
            get { return _content; }

            set
            {
                _content = value;
                Update("Content");
            }
        }

        /// <summary>
        /// Auto-property with no notification, so `SetContentView` raises the change for it
        /// explicitly.
        /// </summary>
        public PanelAnimationInfo PanelAnimationInfo
        {
            get;
            set;
        }

        public void OnHideView()
        {
        }

        public bool OnShowView()
        {
            return true;
        }

        protected override void OnContainerSet()
        {
            base.OnContainerSet();
            SetContentView(
                "Games",
                PanelAnimationInfo.Animation.Empty,
                PanelAnimationInfo.Direction.Left);
        }

        /// <summary>
        /// Animation type and direction are stored as strings in `PanelAnimationInfo`; the numeric
        /// parameters are passed through unchanged.
        /// </summary>
        public void SetContentView(string viewKey, PanelAnimationInfo.Animation animationType = PanelAnimationInfo.Animation.Empty, PanelAnimationInfo.Direction transitionDirection = PanelAnimationInfo.Direction.Left, double duration = 0.5, double easingAmplitude = 0.0, double relativeSizeOfSplittingPanels = 0.5)
        {
            object oldContent = Content;
            // If the container hands back the same instance as the current content, as a singleton
            // registration would, the reference comparison below skips the whole transition.
            object content = Container.Resolve<object>(viewKey);
            if (content != oldContent)
            {
                if (oldContent != null)
                {
                    // Uses the view's runtime type name, so the matching view model key depends on
                    // how the view class is named.
                    IViewModelEvents oldVM = GetViewModelFromView(oldContent.GetType().Name);
                    if (oldVM != null)
                    {
                        oldVM.OnHideView();
                    }
                }

                if (content != null)
                {
                    // The incoming view model's `OnShowView` result is ignored; the switch
                    // proceeds either way.
                    IViewModelEvents newVM = GetViewModelFromView(content.GetType().Name);
                    if (newVM != null)
                    {
                        newVM.OnShowView();
                    }
                }
                PanelAnimationInfo = new PanelAnimationInfo { AnimationType = animationType.ToString(), Duration = duration, EasingAmplitude = easingAmplitude, RelativeSizeOfSplittingPanels = relativeSizeOfSplittingPanels, TransitionDirection = transitionDirection.ToString() };

                // Raised before `Content` changes, so by the time the content notification fires
                // the new transition settings are already published.
                Update("PanelAnimationInfo");
                Content = content;
            }
        }

        private IViewModelEvents GetViewModelFromView(string viewKey)
        {
            // Example: a view type named `About` maps to the key `AboutViewModel`.
            string viewModelKey = viewKey + "ViewModel";

            // The `IsRegistered` check avoids a resolve failure when no view model exists for the
            // view.
            if (Container.IsRegistered<object>(viewModelKey))
            {
                object result = Container.Resolve<object>(viewModelKey);
                // A registration that does not implement `IViewModelEvents` is treated like a
                // missing one and gives null.
                if (result != null && result is IViewModelEvents)
                    return (IViewModelEvents)result;
            }

            return null;
        }
    }
}
