using System;
using System.IO;
using System.Linq;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.ViewModels;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using Xunit;

namespace Dalrotia.SystemSpeedup.UI.Tests
{
    /// <summary>The settings window's Scanner tab over 127's settings proxy, whose requests reach the host's settings service in-process.</summary>
    public class ScannerSettingsTabTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "sst-" + Guid.NewGuid().ToString("N"));
        private readonly UnityContainer _host = new UnityContainer();
        private readonly UnityContainer _ui = new UnityContainer();
        private readonly Loopback _pipe;

        public ScannerSettingsTabTests()
        {
            Directory.CreateDirectory(_dir);
            _host.RegisterType<IModule, Core.Host.Database.Module>(typeof(Core.Host.Database.Module).FullName, new ContainerControlledLifetimeManager());
            var db = (Core.Host.Database.Module)_host.Resolve<IModule>(typeof(Core.Host.Database.Module).FullName);
            db.DatabaseName = Path.Combine(_dir, "brain.sqlite");
            db.Initialize();
            _host.Resolve<Core.Host.Services.Module>().Initialize();
            _host.Resolve<ISettingsServiceHost>().Init();
            ClearScannerValues();
            _ui.RegisterType(typeof(IModule), typeof(Core.Client.Services.Module), typeof(Core.Client.Services.Module).FullName, new ContainerControlledLifetimeManager());
            _ui.Resolve<IModule>(typeof(Core.Client.Services.Module).FullName).Initialize();
            _ui.RegisterInstance<IClientCommunicationService>(_pipe = new Loopback(_host));
        }

        public void Dispose()
        {
            ClearScannerValues();
            _host.Resolve<Infrastructure.Database.IDatabaseService>().Dispose();
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        /// <summary>Both values go, through a key closed again (Mono caches an open key under its name, a cache the host's own keys share).</summary>
        private static void ClearScannerValues()
        {
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Dalrotia\Speedup\Scanner", true))
                foreach (var name in new[] { ScannerKeys.SkipCreatedWithinEnabled, ScannerKeys.SkipCreatedWithin }) key?.DeleteValue(name, false);
        }

        private string HostValue(string key) => _host.Resolve<ISettingsServiceHost>().GetValue(new SettingsGetArgs { Section = SettingsSections.Scanner, Key = key, Default = "" }).Value;

        [Fact] // tick "skip items created within", then type the days: the host holds the tick and the days (the tab's refresh read the host before the tick arrived)
        public void Ticking_the_box_then_typing_the_days_keeps_both()
        {
            var page = typeof(MainWindowViewModel).Assembly.GetType("Dalrotia.SystemSpeedup.UI.ViewModels.SettingsScannerPageViewModel"); // internal
            _ui.RegisterType(typeof(object), page, page.Name, new ContainerControlledLifetimeManager());
            var vm = _ui.Resolve<object>(page.Name);
            var skip = ((System.Collections.Generic.IEnumerable<SettingsParameterInfo>)page.GetProperty("Items").GetValue(vm)).OfType<SettingsParameterCheckboxEditInfo>().Single();
            Assert.Equal(false, skip.Value);
            Assert.Equal("30", skip.EditValue);

            _pipe.Hold.Reset();
            skip.Value = true; // saved in the background; the tab reloads its rows from the host at once
            _pipe.Hold.Set();
            Assert.True(SpinWait.SpinUntil(() => HostValue(ScannerKeys.SkipCreatedWithinEnabled) == "1", 10000));

            skip.EditValue = "7";
            Assert.True(SpinWait.SpinUntil(() => HostValue(ScannerKeys.SkipCreatedWithin) == "7", 10000));
            Thread.Sleep(300); // any other write of the row arrives too
            Assert.Equal("1", HostValue(ScannerKeys.SkipCreatedWithinEnabled));
        }
    }

    /// <summary>The UI's pipe to the host in-process: each request goes to the host's own service by its method's name; the proxy's writes (sent in the background) wait while Hold is reset.</summary>
    internal class Loopback : IClientCommunicationService
    {
        private readonly IUnityContainer _host;
        public readonly ManualResetEventSlim Hold = new ManualResetEventSlim(true);
        private readonly object _sendLock = new object();
        public Loopback(IUnityContainer host) { _host = host; }
        public DefaultResponse Connect(string hostServicePipeName) => new DefaultResponse { Response = EResponse.Success };
        public DefaultResponse Disconnect() => new DefaultResponse { Response = EResponse.Success };
        public bool IsConnected() => true;
        public T SendRequest<T>(Type type, string registrationName, System.Reflection.MethodBase method, DefaultArgs arguments) where T : DefaultResponse, new()
        {
            if (method.Name == "SetValue") Hold.Wait(10000); // before the lock: a held write has not started yet
            lock (_sendLock) // one request at a time, as 127's pipe client sends them
            {
                var service = _host.Resolve(type, string.IsNullOrEmpty(registrationName) ? null : registrationName);
                var target = type.GetInterfaces().Concat(new[] { type }).Select(i => i.GetMethod(method.Name)).First(m => m != null);
                return (T)target.Invoke(service, target.GetParameters().Length == 0 ? null : new object[] { arguments });
            }
        }
    }
}
