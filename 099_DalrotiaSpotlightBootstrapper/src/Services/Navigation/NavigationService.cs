/*
 * Turns navigation requests into OnNavigateRequested events raised through the dispatcher, and
 * listeners perform the view switch. The delayed overload gets a context from the factory and
 * passes this service in, so the context's timer later calls back into NavigateTo. It starts the
 * context and returns it so the caller can cancel it.
 */
#region using Directives

using Dalrotia.Spotlight.Bootstrapper.Helper;
using Dalrotia.Spotlight.Bootstrapper.ViewModels;

using System;

#endregion

namespace Dalrotia.Spotlight.Bootstrapper.Services.Navigation
{
    internal class NavigationService : INavigationService
    {
        private readonly IDelayedNavigationContextFactory _delayedNavigationContextFactory;
        private readonly IDispatcher _dispatcher;

        public NavigationService(IDelayedNavigationContextFactory delayedNavigationContextFactory, IDispatcher dispatcher)
        {
            _delayedNavigationContextFactory = delayedNavigationContextFactory;
            _dispatcher = dispatcher;
        }

        public void NavigateTo<TViewModel>(object extraData)
            where TViewModel : ViewModelBase
        {
            // Routing through _dispatcher.Invoke hands the raise to the dispatcher instead of
            // raising on the calling thread, such as a timer callback thread. If no handler is
            // attached, nothing is raised.
            _dispatcher.Invoke(() =>
            {
                OnNavigateRequested?.Invoke(this, NavigationRequestedEventArgs.Create<TViewModel>(extraData));
            });
        }

        public void NavigateTo<TViewModel>()
            where TViewModel : ViewModelBase
            => NavigateTo<TViewModel>(null);

        public event EventHandler<NavigationRequestedEventArgs> OnNavigateRequested;
        public INavigationContext NavigateTo<TViewModel>(TimeSpan navigateAfter, TimeSpan delayAfterUserActionCompleted)
            where TViewModel : ViewModelBase
        {
            var context = _delayedNavigationContextFactory.Create<TViewModel>(navigateAfter, delayAfterUserActionCompleted, this);
            // The context is already counting down when it is returned, and only Cancel stops the
            // pending navigation.
            context.Start();

            return context;
        }
    }
}
