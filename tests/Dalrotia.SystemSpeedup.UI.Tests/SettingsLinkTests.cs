/*
 * Builds a client container by hand with what the dashboard and settings view models take. It then
 * runs the dashboard's GoToSettings command and checks which main tab and which settings tab end
 * up active. The host pipe is NoHost, which answers every request with an empty response.
 */
using System.Collections.Generic;
using System.Windows.Threading;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.ViewModels;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using Xunit;

namespace Dalrotia.SystemSpeedup.UI.Tests
{
    public class SettingsLinkTests
    {
        // Dashboard: its Settings link shows the settings window on the tab of the dashboard's own settings (the
        // "Scanner" section it reads and writes), the tab SettingsPages.DeviceOptimizer indexes.
        [Fact]
        public void DashboardSettingsLinkOpensTheScannerTab()
        {
            var c = new UnityContainer();
            c.RegisterType(typeof(IModule), typeof(Core.Client.Services.Module), typeof(Core.Client.Services.Module).FullName, new ContainerControlledLifetimeManager());
            c.Resolve<IModule>(typeof(Core.Client.Services.Module).FullName).Initialize();
            // Registered after the module, so requests go to NoHost rather than a real pipe.
            c.RegisterInstance<IClientCommunicationService>(new NoHost());
            // The dispatcher of the test thread, for view models that take one.
            c.RegisterInstance(Dispatcher.CurrentDispatcher);
            c.RegisterInstance(new Localization());
            var main = new MainWindowViewModel();
            // Registered as object under the name MainWindowViewModel and given this container, so
            // a resolve by that name returns this instance.
            c.RegisterInstance<object>("MainWindowViewModel", main);
            main.Container = c;
            // Registers a plain object under the name Settings.
            c.RegisterInstance<object>("Settings", new object());
            // Singleton, so the SettingsViewModel resolved after the command is the one the
            // command worked on.
            c.RegisterType<object, SettingsViewModel>("SettingsViewModel", new ContainerControlledLifetimeManager());

            c.Resolve<DashboardViewModel>().GoToSettings.Execute(null);

            var settings = (SettingsViewModel)c.Resolve<object>("SettingsViewModel");
            Assert.Equal(MainPages.Settings, main.ActiveTab);
            // SettingsInfos is cast to a list so SelectedTab can index it, and the selected entry
            // must carry the view key SettingsScannerPage.
            Assert.Equal("SettingsScannerPage", ((IList<SettingsTabinfo>)settings.SettingsInfos)[settings.SelectedTab].ViewKey);
        }

        /// <summary>The pipe to the host program, with none running: each request gets an empty answer at once.</summary>
        private class NoHost : IClientCommunicationService
        {
            public DefaultResponse Connect(string hostServicePipeName) => new DefaultResponse();
            public DefaultResponse Disconnect() => new DefaultResponse();
            public bool IsConnected() => true;
            /// <summary>
            /// Every request returns a new T with default fields, whatever the method.
            /// </summary>
            public T SendRequest<T>(System.Type type, string registrationName, System.Reflection.MethodBase method, DefaultArgs arguments) where T : DefaultResponse, new() => new T();
        }
    }
}
