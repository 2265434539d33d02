/*
 * Hosts one active page resolved from the Unity container and switches between pages, forwarding
 * show and hide notifications to each page's view model. A page's view model is found by appending
 * "ViewModel" to the page object's type name and resolving that key. SetActivePage hides the
 * current page's view model and asks the new one to show. If that view model refuses, it falls
 * back to the current page, then publishes an animation description and the new ActivePage through
 * Update.
 */
namespace Dalrotia.GameBooster.Infrastructure.Presentation
{
    using Dalrotia.GameBooster.Core.CommonUtils;
    using Dalrotia.GameBooster.Infractructure.Presentation.ViewModel;
    using Microsoft.Practices.Unity;

    public abstract class ProxyViewModel : ViewModel, IViewModelEvents
    {
        protected ProxyViewModel()
        {
            this.Name = "Proxy";
            this.ActivePage = null;
            this.ForwardViewEvents = true;
        }

        public string Name { get; set; }

        public object ActivePage { get; set; }

        public bool ForwardViewEvents { get; set; }

        public PanelAnimationInfo PanelAnimationInfo { get; set; }

        protected abstract void InitializeView();

        /// <summary>
        /// Subclasses pick the transition for the page about to be shown; newView may be null, or
        /// may be the current page again when the switch was vetoed.
        /// </summary>
        protected abstract void GetAnimationProperties(object newView, out PanelAnimationInfo.Direction direction, out PanelAnimationInfo.Animation animation);

        /// <summary>
        /// Returns null if the viewKey doesn't correspond to a type or the type doesn't implement IViewModelEvents,
        /// use with caution
        /// </summary>
        private IViewModelEvents GetViewModelFromView(string viewKey)
        {
            // For example a page of type SettingsView maps to the key SettingsViewViewModel; the
            // key comes from the page's type name, not from the key passed to SetActivePage.
            var viewModelName = viewKey + "ViewModel";
            if (this.Container.IsRegistered<object>(viewModelName))
            {
                var viewModel = this.Container.Resolve<object>(viewModelName);
                if (viewModel != null && viewModel is IViewModelEvents)
                {
                    return viewModel as IViewModelEvents;
                }
            }
            return null;
        }

        public bool OnShowView()
        {
            if (this.ForwardViewEvents && this.ActivePage != null)
            {
                var viewModel = this.GetViewModelFromView(this.ActivePage.GetType().Name);
                if (viewModel != null)
                {
                    viewModel.OnShowView();
                }
            }

            // InitializeView runs on every show, even when nothing is forwarded, and the method
            // always reports success.
            this.InitializeView();

            return true;
        }

        public void OnHideView()
        {
            if (this.ForwardViewEvents && this.ActivePage != null)
            {
                var viewModel = this.GetViewModelFromView(this.ActivePage.GetType().Name);

                if (viewModel != null)
                {
                    viewModel.OnHideView();
                }
            }
        }

        public void SetActivePage(string viewKey)
        {
            var newView = this.Container.Resolve<object>(viewKey);

            // Reference comparison: requesting the page already shown does nothing, so no
            // hide/show pair or animation is raised.
            if (newView != this.ActivePage) // new page requested
            {
                // Captured before ActivePage changes so the very first page appears without an
                // animation.
                bool bWasShowingActiveView = this.ActivePage != null;

                if (this.ActivePage != null)
                {
                    var currentViewModel = GetViewModelFromView(this.ActivePage.GetType().Name);
                    if (currentViewModel != null)
                    {
                        currentViewModel.OnHideView();
                    }
                }

                if (newView != null)
                {
                    IViewModelEvents newViewModel = GetViewModelFromView(newView.GetType().Name);

                    // A view model returning false vetoes the switch; the old page stays, and
                    // since its view model was already told to hide, it is shown again.
                    if (newViewModel != null && !newViewModel.OnShowView())
                    {
                        Log.Warning(LogModule.View, string.Format("<{0}> Keeping page {1}", this.Name, viewKey));

                        newView = this.ActivePage;
                        if (newView != null)
                        {
                            newViewModel = GetViewModelFromView(newView.GetType().Name);
                            if (newViewModel != null)
                            {
                                // Show the deactivated view that we are turning back to
                                newViewModel.OnShowView(); 
                            }
                        }
                    }
                }

                if (bWasShowingActiveView)
                {
                    Log.Verbose(LogModule.View, string.Format("<{0}> Preparing animation", this.Name));

                    PanelAnimationInfo.Direction transitionDirection;
                    PanelAnimationInfo.Animation transitionType;

                    // After a veto newView is the current page here, so an animation is still
                    // published toward the same page.
                    this.GetAnimationProperties(newView, out transitionDirection, out transitionType);

                    this.PanelAnimationInfo = new PanelAnimationInfo()
                    {
                        AnimationType = transitionType.ToString(),
                        Duration = 0.5,
                        EasingAmplitude = 0,
                        RelativeSizeOfSplittingPanels = .5,
                        TransitionDirection = transitionDirection.ToString()
                    };


                    // Raised before ActivePage changes, so bindings see the new animation before
                    // the page swap.
                    this.Update("PanelAnimationInfo");
                }

                Log.Verbose(LogModule.View, string.Format("<{0}> Switching to page {1}", this.Name, viewKey));

                this.ActivePage = newView;
                this.Update("ActivePage");
            }
        }
    }
}
