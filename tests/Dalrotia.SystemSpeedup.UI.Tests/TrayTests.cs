using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.UI.Systray;
using Microsoft.Practices.Unity;
using Xunit;

namespace Dalrotia.SystemSpeedup.UI.Tests
{
    // The tray (080) as UnityHelper builds its container, with the licence, settings and boot time proxies answered by
    // small fakes. The tray sees the service as running while its connection pipe exists (on Unix: a file in the temp folder).
    public class TrayTests : IDisposable
    {
        private readonly string _pipe = Path.Combine(Path.GetTempPath(), "CoreFxPipe_TrayConnectionServicePipe");
        private readonly FakeLicense _license = new FakeLicense();
        private readonly Dictionary<string, string> _settings = new Dictionary<string, string>();
        private readonly IUnityContainer _container = UnityHelper.Initialize();

        public TrayTests()
        {
            File.WriteAllText(_pipe, "");
            _container.RegisterInstance<ILicenseServiceClient>(_license);
            _container.RegisterInstance<ISettingsServiceClient>(new FakeSettings(_settings));
        }

        public void Dispose() => File.Delete(_pipe);

        // The tray's close switch: "/Close" asks the tray of this session to end and exits at once, without starting a tray.
        [Fact]
        public void CloseSwitchExitsWithoutStartingTray()
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.SystemSpeedup.UI.Systray.exe");
            using (var tray = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" /Close") { UseShellExecute = false }))
            {
                Assert.True(tray.WaitForExit(60000));
                Assert.Equal(0, tray.ExitCode);
            }
        }

        // While the service's pipe is missing, settings read as their defaults and the service is not asked.
        [Fact]
        public void SettingsReadDefaultsWhileServiceIsDown()
        {
            _settings[SettingsSections.General + "/ShowTrayExit"] = "1";
            Assert.Equal(1, Utils.ReadSetting(_container, SettingsSections.General, "ShowTrayExit", 0));
            File.Delete(_pipe);
            Assert.Equal(0, Utils.ReadSetting(_container, SettingsSections.General, "ShowTrayExit", 0));
        }

        // Popups are held back in silent mode only when the licence includes silent mode.
        [Fact]
        public void SilentModeNeedsLicensedFeature()
        {
            _settings[SettingsSections.UserInterface + "/SilentMode"] = "1";
            Assert.False(Utils.IsSilentMode(_container));
            _license.Features.Add(LicenseFeature.SilentMode);
            Assert.True(Utils.IsSilentMode(_container));
        }

        // Boot time popup: its history comes from the boot time service, newest first, with the last optimized boot.
        [Fact]
        public void BootHistoryComesFromBootTimeService()
        {
            _container.RegisterInstance<IBootTimeServiceClient>(new FakeBootTime());
            var history = _container.Resolve<ServiceCommunicator>().GetBootHistory(10);
            Assert.Equal(new uint[] { 41000, 52000 }, history.HistoryVals);
            Assert.Equal(1, history.LastOptimizedIndex);
        }

        private class FakeLicense : ILicenseServiceClient
        {
            public readonly List<LicenseFeature> Features = new List<LicenseFeature>();
            public LicenseResponse GetLicense() => null;
            public LicenseFeatureResponse GetFeature(LicenseFeatureArgs args) => new LicenseFeatureResponse
                { Response = EResponse.Success, Available = Features.Contains(args.Feature) ? LicenseFeatureAvailable.Yes : LicenseFeatureAvailable.No };
            public DefaultResponse OpenConnect(ConnectSectionArgs args) => null;
            public DefaultResponse ActivateLicense(LicenseActivateArgs args) => null;
            public event LicenseValidatedEventHandler LicenseValidated { add { } remove { } }
        }

        private class FakeSettings : ISettingsServiceClient
        {
            private readonly Dictionary<string, string> _values;
            public FakeSettings(Dictionary<string, string> values) { _values = values; }
            public SettingsGetResponse GetValue(SettingsGetArgs args) => new SettingsGetResponse
                { Response = EResponse.Success, Value = _values.TryGetValue(args.Section + "/" + args.Key, out var v) ? v : args.Default };
            public DefaultResponse SetValue(SettingsSetArgs args) { _values[args.Section + "/" + args.Key] = args.Value; return new DefaultResponse(); }
            public DefaultResponse ResetValues() => null;
            public SettingsServiceRoot Root { get; set; }
            public event SettingsValueChangedEventHandler ValueChanged { add { } remove { } }
        }

        private class FakeBootTime : IBootTimeServiceClient
        {
            public BootTimeGetHistoryResponse GetHistory(BootTimeGetHistoryArgs args) => new BootTimeGetHistoryResponse
            {
                Response = EResponse.Success, LastOptimizationIndex = 1,
                Items = new List<BootTimeGetHistoryItemResponse> { new BootTimeGetHistoryItemResponse { Duration = 41000 }, new BootTimeGetHistoryItemResponse { Duration = 52000 } }
            };
            public BootTimeGetSystemStateResponse GetSystemState() => null;
            public DefaultResponse EnableCalculation() => null;
        }
    }
}
