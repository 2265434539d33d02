/*
 * Hosts one active page object resolved from the Unity container and switches pages by key. Each
 * page's view model is found by the page's type name plus "ViewModel" and gets show and hide
 * events. A view model that refuses to show keeps the previous page. Animation settings from the
 * subclass are published before ActivePage changes.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Infractructure.Presentation.ViewModel;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.Infrastructure.Presentation
{
    public abstract class ProxyViewModel : ViewModel, IViewModelEvents
    {
        public string Name { get; set; }
        public object ActivePage { get; set; }

        public bool ForwardViewEvents { get; set; }

        public PanelAnimationInfo PanelAnimationInfo { get; set; }

        protected ProxyViewModel()
        {
            Name = "Proxy";
            ActivePage = null;
            ForwardViewEvents = true;
        }

        /// <summary>
        /// Example: a page of type SettingsView maps to the key SettingsViewViewModel. Returns null
        /// when that key is unregistered or the resolved object lacks IViewModelEvents.
        /// </summary>
        private IViewModelEvents GetViewModelFromView(string viewKey)
        {
            var vmKey = viewKey + "ViewModel";
            if (Container.IsRegistered<object>(vmKey))
            {
                var obj = Container.Resolve<object>(vmKey);
                if (obj != null && obj is IViewModelEvents)
                    return (IViewModelEvents)obj;
            }

            return null;
        }

        /// <summary>
        /// Ignores the child's return value, runs InitializeView whether or not anything was
        /// forwarded, and always reports true.
        /// </summary>
        public bool OnShowView()
        {
            if (ForwardViewEvents && ActivePage != null)
            {
                var vm = GetViewModelFromView(ActivePage.GetType().Name);
                if (vm != null)
                    vm.OnShowView();
            }

            InitializeView();

            return true;
        }

        public void OnHideView()
        {
            if (ForwardViewEvents && ActivePage != null)
            {
                var vm = GetViewModelFromView(ActivePage.GetType().Name);
                if (vm != null)
                    vm.OnHideView();
            }
        }

        /// <summary>
        /// Unlike OnShowView and OnHideView, this does not consult ForwardViewEvents.
        /// </summary>
        public void SetActivePage(string viewKey)
        {
            var newView = Container.Resolve<object>(viewKey);

            // Reference comparison. If the key resolves to the same instance that is already
            // active, nothing happens.
            if (newView != ActivePage)
            {
                // The first page after an empty ActivePage appears without animation.
                var shouldAnimate = ActivePage != null;

                //Hide current 'Active' view
                if (ActivePage != null)
                {
                    var vm = GetViewModelFromView(ActivePage.GetType().Name);
                    if (vm != null)
                        vm.OnHideView();
                }

                if (newView != null)
                {
                    var vm = GetViewModelFromView(newView.GetType().Name);
                    // When the new page's view model declines, the old page's view model, already
                    // hidden above, is shown again and the old page stays active.
                    if (vm != null && !vm.OnShowView())
                    {
                        Log.Warning(LogModule.General, string.Format("<{0}> Keeping page {1}", Name, viewKey));

                        newView = ActivePage;
                        if (newView != null)
                        {
                            vm = GetViewModelFromView(newView.GetType().Name);
                            if (vm != null)
                                vm.OnShowView();
                        }
                    }
                }

                // Runs after the fallback, so GetAnimationProperties receives the page actually
                // displayed, which may be the old one.
                if (shouldAnimate)
                {
                    Log.Verbose(LogModule.General, string.Format("<{0}> Preparing animation", Name));

                    PanelAnimationInfo.Direction direction;
                    PanelAnimationInfo.Animation animation;
                    GetAnimationProperties(newView, out direction, out animation);

                    PanelAnimationInfo = new PanelAnimationInfo
                        {
                            AnimationType = animation.ToString(),
                            Duration = 0.5,
                            EasingAmplitude = 0,
                            RelativeSizeOfSplittingPanels = 0.5,
                            TransitionDirection = direction.ToString()
                        };

                    // Announced before ActivePage changes, so the animation settings are current
                    // when the page switch is reported.
                    Update("PanelAnimationInfo");
                }

                Log.Verbose(LogModule.General, string.Format("<{0}> Switching to page {1}", Name, viewKey));

                ActivePage = newView;
                Update("ActivePage");
            }
        }

        /// <summary>
        /// Called at the end of every OnShowView, after any forwarding.
        /// </summary>
        protected abstract void InitializeView();

        /// <summary>
        /// Supplies the direction and animation kind for moving to newView. It is only called when
        /// a page was already active.
        /// </summary>
        protected abstract void GetAnimationProperties(object newView, out PanelAnimationInfo.Direction direction, out PanelAnimationInfo.Animation animation);
    }
}
