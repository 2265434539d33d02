/*
 * Holds one active page object and relays show and hide events to that page's view model, resolved
 * from the Container by key. SetActivePage resolves the requested page, hides the old one and
 * shows the new one. If the new one refuses to show, it keeps the old one and shows it again.
 * Subclasses supply the setup run on every show and the animation chosen for each switch.
 */
using System;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.UI.ViewModels;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.Infrastructure.Presentation
{
	public interface IViewModelEvents
	{
		bool OnShowView();
		void OnHideView();
	}
	public abstract class ProxyViewModel : ViewModel2, IViewModelEvents
	{
		protected abstract void InitializeView();

		protected abstract void GetAnimationProperties(object newView, out PanelAnimationInfo.Direction direction,
												  out PanelAnimationInfo.Animation animation);

		public string Name { get; set; }
		public object ActivePage { get; set; }
		public bool ForwardViewEvents { get; set; }
		public PanelAnimationInfo PanelAnimationInfo
		{
			get; set;
		}
		protected ProxyViewModel()
		{
			Name = "Proxy";
			ActivePage = null;
			ForwardViewEvents = true;
		}


		/// <summary>
		/// Builds the key from the page's type name, so a page of type MainView maps to
		/// "MainViewViewModel"; returns null when nothing is registered under that key or the
		/// resolved object lacks the events interface.
		/// </summary>
		private IViewModelEvents GetViewModelFromView(string viewKey)
		{
            string viewModelKey = viewKey + "ViewModel";
            
			if (Container.IsRegistered<object>(viewModelKey))
			{
                object viewModel = Container.Resolve<object>(viewModelKey);
				if (viewModel != null && viewModel is IViewModelEvents)
				{
					return viewModel as IViewModelEvents;
				}
			}
			return null;
		}
		

			#region IViewModelEvents Members

		/// <summary>
		/// Returns true whatever the child answers, so a proxy hosted as a page never refuses to
		/// show.
		/// </summary>
		public bool OnShowView()
		{
			if (ForwardViewEvents)
			{
				if (ActivePage != null)
				{
					IViewModelEvents activeView = GetViewModelFromView(ActivePage.GetType().Name);
					if (activeView != null)
					{
						activeView.OnShowView();
					}
				}
			}

			// Runs even when forwarding is off, and after the child has been notified.
			InitializeView();
			return true;
		}

		public void OnHideView()
		{
			if (ForwardViewEvents)
			{
				if (ActivePage != null)
				{
					IViewModelEvents activeView = GetViewModelFromView(ActivePage.GetType().Name);
					if (activeView != null)
					{
						activeView.OnHideView();
					}
				}
			}

		}
		public void SetActivePage(string viewKey)
		{
			// Starts as the current page, so a failed resolve leaves the two equal and the switch
			// below is skipped.
			object newActivePage = ActivePage;
			try
			{
                newActivePage = Container.Resolve<object>(viewKey);
			}
			catch (Exception ex)
			{
				Log.Error(LogModule.UI, "Error setting active page: " + ex.Message + " " + ex.StackTrace);
			}

			if (newActivePage != ActivePage)
			{
				// The first page gets no animation, since there is nothing to transition from.
				bool animate = ActivePage != null;
				// Notify the old view of the 'hide' event
				if (ActivePage != null)
				{
					IViewModelEvents activeView = GetViewModelFromView(ActivePage.GetType().Name);
					if (activeView != null)
					{
						activeView.OnHideView();
					}
				}

				// Notify the new view of the 'show' event
				if (newActivePage != null)
				{
					IViewModelEvents newView = GetViewModelFromView(newActivePage.GetType().Name);
					// The old page was already hidden above, so on a refusal it is put back and
					// shown again.
					if (newView != null &&
						newView.OnShowView() == false)
					{
						// The new view cannot become visible, so we keep the previous view active
						Log.Warning(LogModule.UI, string.Format("<{0}> Keeping page {1}", Name, viewKey));
						newActivePage = ActivePage;
						if (newActivePage != null)
						{
							newView = GetViewModelFromView(newActivePage.GetType().Name);
							if (newView != null)
							{
								newView.OnShowView();
							}
						}
					}
					
				}

				// Switch the current view
				if (animate)
				{
					Log.Verbose(LogModule.UI, string.Format("<{0}> Preparing animation", Name));
					PanelAnimationInfo.Direction direction;
					PanelAnimationInfo.Animation animation;
					// Receives the page actually being shown, which is the old page after a
					// refusal.
					GetAnimationProperties(newActivePage, out direction, out animation);

                    // Only direction and animation vary between switches; duration, easing and
                    // split size are fixed.
                    this.PanelAnimationInfo = new PanelAnimationInfo
                    {
                        AnimationType = animation.ToString(),
                        Duration = 0.5,
                        EasingAmplitude = 0,
                        RelativeSizeOfSplittingPanels = 0.5,
                        TransitionDirection = direction.ToString()
                    };
					Update("PanelAnimationInfo");
				}

				Log.Verbose(LogModule.UI, string.Format("<{0}> Switching to page {1}", Name, viewKey));
				// After a refusal this assigns the same page again, but Update("ActivePage") is
				// still called.
				ActivePage = newActivePage;
				Update("ActivePage");
			}
		}
		#endregion
	}
}
