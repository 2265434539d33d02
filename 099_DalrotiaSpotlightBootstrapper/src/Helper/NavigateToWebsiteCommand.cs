/*
 * A command that opens the Uri passed as its parameter in the default browser, using a launcher
 * resolved from the container.
 */
using System;
using System.ComponentModel;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using DryIoc;

namespace Dalrotia.Spotlight.Bootstrapper.Helper
{
    /// <summary>
    /// Navigates user to a specified <see cref="Uri"/>.
    /// </summary>
    public class NavigateToWebsiteCommand : RelayCommand
    {
        private static NavigateToWebsiteCommand _instance;
        public static NavigateToWebsiteCommand Instance => _instance ?? (_instance = CreateDefault());

        public NavigateToWebsiteCommand()
            : this(DiContainer.Container.Resolve<IDefaultBrowserLauncher>())
        {}

        public NavigateToWebsiteCommand(IDefaultBrowserLauncher defaultBrowserLauncher)
            :
            base(url => defaultBrowserLauncher.Open(url as Uri))
        {}

        /// <summary>
        /// In the WPF designer no container lookup is made, and the launcher is passed as null.
        /// </summary>
        private static NavigateToWebsiteCommand CreateDefault() => new NavigateToWebsiteCommand(DesignerProperties.GetIsInDesignMode(new System.Windows.DependencyObject()) ? null : DiContainer.Container.Resolve<IDefaultBrowserLauncher>());
    }
}
