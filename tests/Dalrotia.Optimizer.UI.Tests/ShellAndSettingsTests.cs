using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.ViewModels;
using Microsoft.Practices.Unity;
using Xunit;

namespace Dalrotia.Optimizer.UI.Tests
{
    /// <summary>The main window's button bar region (MainWindow registers its ContentRegion as "ButtonBar").</summary>
    internal class FakeRegion : IHasContent
    {
        public object Content { get; set; }
    }

    public class ShellAndSettingsTests
    {
        // Main window: its first show fills the button bar with the main menu and shows the dashboard; the menu's
        // buttons and the first-commit callers (the overview's OpenStartupBoost) reach the tabs; a blocked menu stays.
        [Fact]
        public void MainWindowStartsOnTheDashboardAndItsMenuOpensTheTabs()
        {
            var container = HostedUiTests.UiContainer(out _);
            var bar = new FakeRegion();
            container.RegisterInstance<IHasContent>(Regions.ButtonBar.ToString(), bar);
            var pages = new[] { "MainMenu", "OneClickFixOverview", "BootOptimizer", "Settings", "DiskToolsBoardProxy" }.ToDictionary(p => p, p => new object());
            foreach (var page in pages) container.RegisterInstance(page.Key, page.Value);
            var main = (MainWindowViewModel)container.Resolve<object>("MainWindowViewModel");
            ((IViewModelEvents)main).OnShowView();
            Assert.Same(pages["MainMenu"], bar.Content);
            Assert.Same(pages["OneClickFixOverview"], main.ActivePage);
            ((OneClickFixOverviewViewModel)container.Resolve<object>("OneClickFixOverviewViewModel")).OpenStartupBoost.Execute(null);
            Assert.Same(pages["BootOptimizer"], main.ActivePage);
            main.ShowPageCommand.Execute("Settings");
            Assert.Equal(MainPages.Settings, main.ActiveTab);
            Assert.Same(pages["Settings"], main.ActivePage);
            main.BlockMainMenu = true;
            main.ShowPageCommand.Execute("DiskToolsBoardProxy");
            Assert.Same(pages["Settings"], main.ActivePage);
            main.BlockMainMenu = false;
            main.ShowPageCommand.Execute("DiskToolsBoardProxy");
            Assert.Same(pages["DiskToolsBoardProxy"], main.ActivePage);
        }

        // Settings tabs: the settings window's tab (by its view key) has a view model whose row reads the key the
        // host reads and saves a change to it through the settings proxy.
        [Theory]
        [InlineData("SettingsSystemCarePage", "SystemCare", "OnWatchEnabled")]
        [InlineData("SettingsScannerPage", "Scanner", "SkipCreatedWithinEnabled")]
        [InlineData("SettingsScannerPage", "Scanner", "RemoveDuplicates")]
        [InlineData("SettingsStartupPage", "BootOptimizer", "HideMicrosoft")]
        public void SettingsTabSavesTheKeyTheHostReads(string viewKey, string section, string key)
        {
            var container = HostedUiTests.UiContainer(out var host);
            var settings = host.Host.Resolve<ISettingsServiceHost>();
            Func<string, string> get = k => settings.GetValue(new SettingsGetArgs { Section = section, Key = k, Default = "", IgnoreCache = true }).Value;
            Action<string, string> set = (k, value) => settings.SetValue(new SettingsSetArgs { Section = section, Key = k, Value = value });
            // The maintenance row saves its thresholds, mode and action with its switch: all are put back.
            var old = new[] { key }.Concat(section == SettingsSections.SystemCare ? typeof(SystemCareKeys).GetFields().Select(f => (string)f.GetValue(null)) : new string[0])
                .Distinct().ToDictionary(k => k, get);
            try
            {
                set(key, "0");
                var window = (SettingsViewModel)container.Resolve<object>("SettingsViewModel");
                Assert.Contains(((System.Collections.Generic.IEnumerable<SettingsTabinfo>)window.SettingsInfos), t => t.ViewKey == viewKey);
                var page = container.Resolve<object>(viewKey + "ViewModel");
                ((IViewModelEvents)page).OnShowView();
                var row = ((System.Collections.Generic.IEnumerable<SettingsParameterInfo>)page.GetType().GetProperty("Items").GetValue(page)).Single(r => (string)r.Key == key);
                Assert.Equal(false, row.Value);
                row.Value = true;
                Assert.True(SpinWait.SpinUntil(() => get(key) == "1", 10000));
            }
            finally
            {
                foreach (var k in old) set(k.Key, k.Value);
            }
        }

        // Desktop cleaner tab: its file type lists are the host desktop cleaner's; a typed type is added as ".ext".
        [Fact]
        public void DesktopCleanerTabShowsTheHostsFileTypes()
        {
            var container = HostedUiTests.UiContainer(out var host);
            var page = (SettingsDesktopCleanerPageViewModel)container.Resolve<object>("SettingsDesktopCleanerPageViewModel");
            page.OnShowView();
            var images = page.Items.OfType<SettingsParameterStringListInfo>().Single(r => (string)r.Key == "Images");
            var hostImages = host.Host.Resolve<IDesktopCleanerServiceHost>().LoadExtensions(new DesktopCleanerLoadExtensionsArgs { ConsolidationType = DesktopCleanerConsolidationType.Images });
            Assert.NotEmpty(images.Items);
            Assert.Equal(hostImages.Extensions, images.Items);
        }

        // Packaging: 038's output holds every file its start-up check (App.VerifyAssemblies) lists.
        [Fact]
        public void ApplicationOutputHoldsTheFilesItsStartupCheckLists()
        {
            var root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
            var app = Path.Combine(root, "038_DalrotiaOptimizerUIApplication");
            var listed = Regex.Matches(File.ReadAllText(Path.Combine(app, "src/App.cs")), "VerifyAssembly\\(\"([^\"]+)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            Assert.Contains("Dalrotia.Optimizer.UI.HelpOverlay.exe", listed);
            Assert.All(listed, f => Assert.True(File.Exists(Path.Combine(app, "bin/Debug/net48", f)), f));
        }
    }
}
