/*
 * Defers a navigation to TViewModel until an injected timer fires. Start subscribes to the timer's
 * Elapsed event and then starts the timer. Cancel unsubscribes and stops the timer. The handler
 * asks the navigation service to navigate, so nothing happens until the timer raises Elapsed.
 */
#region using Directives

using Dalrotia.Spotlight.Bootstrapper.ViewModels;

using System;

#endregion

// ReSharper disable once CheckNamespace

namespace Dalrotia.Spotlight.Bootstrapper.Services.Navigation
{
    public class DelayedNavigationContext<TViewModel> : INavigationContext where TViewModel : ViewModelBase
    {
        private readonly INavigationTimer _timer;
        private readonly INavigationService _navigationService;

        public DelayedNavigationContext(INavigationTimer timer, INavigationService navigationService)
        {
            _timer = timer;
            _navigationService = navigationService;
        }

        public void Start()
        {
            _timer.Elapsed += OnNavigationTimerElapsed;
            _timer.Start();
        }

        public void Cancel()
        {
            _timer.Elapsed -= OnNavigationTimerElapsed;
            _timer.Stop();
        }

        /// <summary>
        /// Raised by the timer. Calls the parameterless NavigateTo, so no extra data travels with
        /// this navigation.
        /// </summary>
        private void OnNavigationTimerElapsed(object sender, EventArgs e)
        {
            _navigationService.NavigateTo<TViewModel>();
        }
    }
}
