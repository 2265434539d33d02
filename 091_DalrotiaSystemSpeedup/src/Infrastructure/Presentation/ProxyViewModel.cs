/*
 * Switches which page object a container-backed view model exposes, and tells the view models
 * behind the outgoing and incoming pages that they are being hidden or shown. Pages are resolved
 * from the Unity container by key, and each page's view model is found under its page's type name
 * plus "ViewModel". SetActivePage hides the old page, then shows the new one, which may refuse and
 * keep the old page. It then builds the transition animation and raises change notifications.
 * Subclasses choose the animation and do their own setup whenever the proxy itself is shown.
 */
using System;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.UI.ViewModels;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Infrastructure.Presentation
{
    public abstract class ProxyViewModel : ViewModel2, IViewModelEvents
    {
        #region ViewModels Lifecycle
        protected ProxyViewModel()
        {
            // Name only labels this proxy in log messages.
            Name = "Proxy";
            ActivePage = null;
            ForwardViewEvents = true;
        }
        #endregion

        #region Helpers
        protected abstract void InitializeView();
        protected abstract void GetAnimationProperties(object newView, out PanelAnimationInfo.Direction direction, out PanelAnimationInfo.Animation animation);

        private IViewModelEvents GetViewModelFromView(string viewKey)
        {
            // Example: a page of type Settings maps to the registration name SettingsViewModel.
            // Returns null when that name is not registered or the object does not implement
            // IViewModelEvents, and callers then skip the event.
            var viewModelKey = viewKey + "ViewModel";

            if (Container.IsRegistered<object>(viewModelKey))
            {
                var changeTabToModel = Container.Resolve<object>(viewModelKey);

                if (changeTabToModel != null && changeTabToModel is IViewModelEvents)
                    return (IViewModelEvents)changeTabToModel;
            }

            return null;
        }
        #endregion

        #region Properties
        public string Name { get; set; }
        public object ActivePage { get; set; }

        /// <summary>
        /// When this flag is set the Proxy will forward view event calls to the active page view model
        /// </summary>
        public bool ForwardViewEvents { get; set; }
        public PanelAnimationInfo PanelAnimationInfo { get; set; }
        #endregion

        #region IViewModelEvents implementation
        public bool OnShowView()
        {
            if (ForwardViewEvents && ActivePage != null)
            {
                // The page view model's own answer is ignored; the proxy as a whole always accepts
                // being shown.
                var activeViewEvents = GetViewModelFromView(ActivePage.GetType().Name);

                if (activeViewEvents != null)
                    activeViewEvents.OnShowView();
            }

            // Runs after the forwarded call, so the subclass sets up once the active page's view
            // model has reacted.
            InitializeView();

            return true;
        }

        public void OnHideView()
        {
            if (ForwardViewEvents && ActivePage != null)
            {
                var activeViewEvents = GetViewModelFromView(ActivePage.GetType().Name);

                if (activeViewEvents != null)
                    activeViewEvents.OnHideView();
            }
        }
        #endregion

        #region Methods
        public void SetActivePage(string viewKey)
        {
            // Starting from the current page means a failed resolve, which is logged and not
            // rethrown, leaves the page unchanged.
            object active = ActivePage;

            try
            {
                active = Container.Resolve<object>(viewKey);
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.UI, "Error setting active page: " + ex.Message + " " + ex.StackTrace);
            }

            if (active != ActivePage)
            {
                // Animation is prepared only when replacing an existing page; the first page
                // appears with PanelAnimationInfo cleared.
                bool isTransition = ActivePage != null;

                //for "outgoing" view, send @OnHideView
                if (ActivePage != null)
                {
                    var hideViewEvents = GetViewModelFromView(ActivePage.GetType().Name);

                    if (hideViewEvents != null)
                        hideViewEvents.OnHideView();
                }
                

                //for the "to" view, send @OnShowView
                if (active != null)
                {
                    var showViewEvents = GetViewModelFromView(active.GetType().Name);

                    if (showViewEvents != null)
                    {
                        // A false return vetoes the switch. The target falls back to the current
                        // page, whose view model was already told to hide above, so it gets
                        // OnShowView again. ActivePage then stays the same, though the
                        // notifications below still fire.
                        if (showViewEvents.OnShowView() == false)
                        {
                            Log.Warning(LogModule.UI, String.Format("<{0}> Keeping page {1}", Name, viewKey));
                            active = ActivePage;

                            if (active != null)
                            {
                                showViewEvents = GetViewModelFromView(active.GetType().Name);

                                if (showViewEvents != null)
                                    showViewEvents.OnShowView();
                            }
                        }
                    }
                }

                if (isTransition)
                {
                    Log.Verbose(LogModule.UI, String.Format("<{0}> Preparing animation", Name));

                    PanelAnimationInfo.Direction transitionDirection;
                    PanelAnimationInfo.Animation animationType;

                    // Receives the page actually shown, which after a veto is the old page.
                    GetAnimationProperties(active, out transitionDirection, out animationType);

                    // Only direction and animation type vary; the other values are fixed for every
                    // transition, and enum values are stored as their names.
                    PanelAnimationInfo = new PanelAnimationInfo
                    {
                        AnimationType = animationType.ToString(),
                        Duration = 0.5,
                        EasingAmplitude = 0,
                        RelativeSizeOfSplittingPanels = 0.5,
                        TransitionDirection = transitionDirection.ToString()
                    };
                }
                else
                {
                    PanelAnimationInfo = null;
                }

                // Raised before ActivePage is assigned and announced, so the animation settings
                // are in place when listeners learn of the new page.
                Update("PanelAnimationInfo");

                Log.Verbose(LogModule.UI, String.Format("<{0}> Switching to page {1}", Name, viewKey));
                ActivePage = active;
                Update("ActivePage");
            }
        }
        #endregion
    }
}
