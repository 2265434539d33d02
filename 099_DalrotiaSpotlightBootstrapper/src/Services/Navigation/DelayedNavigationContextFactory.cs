/*
 * Builds delayed navigation contexts for a view model type. Each context is paired with a new
 * NavigationTimer that receives the factory's messaging service, so the timer can react to
 * window-move and cancel-dialog messages. The class is registered through DryIoc as the export of
 * IDelayedNavigationContextFactory, and a second export of that interface throws.
 */
#region using Directives

using Dalrotia.Spotlight.Bootstrapper.Services.Messaging;
using Dalrotia.Spotlight.Bootstrapper.ViewModels;
using DryIocAttributes;

using System;

#endregion

// ReSharper disable once CheckNamespace

namespace Dalrotia.Spotlight.Bootstrapper.Services.Navigation
{
    [ExportEx(typeof(IDelayedNavigationContextFactory), IfAlreadyExported.Throw)]
    public class DelayedNavigationContextFactory : IDelayedNavigationContextFactory
    {
        private readonly IMessagingService _messagingService;

        public DelayedNavigationContextFactory(IMessagingService messagingService)
        {
            _messagingService = messagingService;
        }

        /// <summary>
        /// Each call creates a fresh timer, so every returned context runs its own countdown
        /// starting from navigateAfter.
        /// </summary>
        public INavigationContext Create<TViewModel>(TimeSpan navigateAfter, TimeSpan delayAfterUserActionCompleted, INavigationService navigationService)
            where TViewModel : ViewModelBase
        {
            return new DelayedNavigationContext<TViewModel>(
                new NavigationTimer(_messagingService, navigateAfter, delayAfterUserActionCompleted),
                navigationService);
        }
    }
}
