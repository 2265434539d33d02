/*
 * Checks navigation from the advanced cleaner page: running its GoToSettings command must switch
 * the main window to the Settings tab and select the System Care page in the settings view model.
 * All view models are resolved by name from the shared UI test container, with a plain object
 * registered under the Settings name first.
 */
using System.Collections.Generic;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.ViewModels;
using Microsoft.Practices.Unity;
using Xunit;

namespace Dalrotia.Optimizer.UI.Tests
{
    public class SettingsLinkTests
    {
        // Advanced cleaner: its settings link shows the settings window on the System Care tab it asks for.
        [Fact]
        public void AdvancedCleanerSettingsLinkOpensTheSystemCareTab()
        {
            var container = HostedUiTests.UiContainer(out _);
            container.RegisterInstance<object>("Settings", new object());
            var main = (MainWindowViewModel)container.Resolve<object>("MainWindowViewModel");

            ((AdvancedCleanerViewModel)container.Resolve<object>("AdvancedCleanerViewModel")).GoToSettings.Execute(null);

            var settings = (SettingsViewModel)container.Resolve<object>("SettingsViewModel");
            Assert.Equal(MainPages.Settings, main.ActiveTab);
            // SelectedTab indexes SettingsInfos, so the ViewKey of that entry names the page being
            // shown.
            Assert.Equal("SettingsSystemCarePage", ((IList<SettingsTabinfo>)settings.SettingsInfos)[settings.SelectedTab].ViewKey);
        }
    }
}
