/*
 * Carries a navigation request to listeners: the target view model type and optional extra data.
 * The constructor is private, so instances come only from the generic Create, which keeps
 * TargetViewModel limited to ViewModelBase types.
 */
#region using Directives

using Dalrotia.Spotlight.Bootstrapper.ViewModels;

using System;
using System.Diagnostics.CodeAnalysis;

#endregion

// ReSharper disable once CheckNamespace

namespace Dalrotia.Spotlight.Bootstrapper.Services.Navigation
{
    [SuppressMessage("ReSharper", "VirtualMemberCallInConstructor")]
    public class NavigationRequestedEventArgs : EventArgs
    {
        public static NavigationRequestedEventArgs Create<T>(object extraData = null)
            where T : ViewModelBase => new NavigationRequestedEventArgs(typeof(T), extraData);

        private NavigationRequestedEventArgs(Type targetViewModel, object extraData)
        {
            TargetViewModel = targetViewModel;
            ExtraData = extraData;
        }

        public Type TargetViewModel { get; }
        public object ExtraData { get; }
    }
}
