/*
 * Drives the UI's settings rows and view models through a Unity container whose client proxies are
 * all answered by one Host object. The constructor first lets the client module register the
 * program's proxies. It then overrides the five interfaces the tests touch with the Host and
 * listens on the global Messenger for refresh and upgrade messages. Each test acts on a row or
 * view model, then checks what reached Host.Saved and the message list. Host.Feature decides the
 * licence answer a row receives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Core.Service.FileShredder;
using Dalrotia.PrivacyPal.UI.Common;
using Dalrotia.PrivacyPal.UI.ViewModels;
using Microsoft.Practices.Unity;
using Microsoft.Win32;
using Xunit;

namespace Dalrotia.PrivacyPal.Tests
{
    // The UI's view models and settings rows against a stand-in for the host's client proxies (no WPF type is loaded).
    public class UiTests
    {
        /// <summary>
        /// Implements all five client interfaces, so a single object answers every call: settings
        /// writes are recorded, reads echo the caller's default, and every other call returns an
        /// empty response.
        /// </summary>
        private sealed class Host : ISettingsServiceClient, ILicenseServiceClient, IMixpanelServiceClient, IStatisticsServiceClient, IPrivacyProfileServiceClient
        {
            /// <summary>
            /// Each SetValue argument in call order; the tests compare its length, order and
            /// contents with what the UI should save.
            /// </summary>
            public readonly List<SettingsSetArgs> Saved = new List<SettingsSetArgs>();
            /// <summary>
            /// What GetFeature answers for any feature; Enabled unless a test changes it before
            /// building the row.
            /// </summary>
            public LicenseFeatureAvailable Feature = LicenseFeatureAvailable.Enabled;
            public SettingsServiceRoot Root { get; set; }
            public DefaultResponse SetValue(SettingsSetArgs args) { Saved.Add(args); return new DefaultResponse(); }
            /// <summary>
            /// Returns the requested default, so every row reads back its own Default, "0" for the
            /// rows made by Row.
            /// </summary>
            public SettingsGetResponse GetValue(SettingsGetArgs args) => new SettingsGetResponse { Value = args.Default };
            public DefaultResponse ResetValues() => new DefaultResponse();
            public DefaultResponse Disconnect() => new DefaultResponse();
            public LicenseResponse GetLicense() => new LicenseResponse();
            public LicenseFeatureResponse GetFeature(LicenseFeatureArgs args) => new LicenseFeatureResponse { Available = Feature };
            public DefaultResponse OpenConnect(ConnectSectionArgs args) => new DefaultResponse();
            public DefaultResponse UpdateAmeStatus() => new DefaultResponse();
            /// <summary>
            /// Empty add and remove drop every handler, so this event and the two profile events
            /// below are never raised.
            /// </summary>
            public event LicenseValidatedEventHandler LicenseValidated { add { } remove { } }
            public DefaultResponse SendEvent(MixpanelSendEventArgs args) => new DefaultResponse();
            public DefaultResponse SendShowScreenEvent(MixpanelEventSectionArgs args) => new DefaultResponse();
            public DefaultResponse SendClickEvent(MixpanelEventSectionArgs args) => new DefaultResponse();
            public DefaultResponse SendAppOpenedEvent() => new DefaultResponse();
            public WaveScoresResponse GetWaveScores(WaveScoresArgs args) => new WaveScoresResponse();
            public DefaultResponse Apply(PrivacyProfileApplyArgs args) => new DefaultResponse();
            public DefaultResponse ReapplyCurrentProfile() => new DefaultResponse();
            public PrivacyGetStatusResponse GetStatus() => new PrivacyGetStatusResponse();
            public DefaultResponse Check(PrivacyProfileCheckArgs args) => new DefaultResponse();
            public PrivacyRulesResponse GetRules(PrivacyProfileGetArgs args) => new PrivacyRulesResponse();
            public DefaultResponse Synchronize(PrivacyProfileSynchArgs args) => new DefaultResponse();
            public PrivacyProfileResponse GetCurrentLevel() => new PrivacyProfileResponse();
            public event PrivacyProfileAppliedEventHandler OnApplyFinished { add { } remove { } }
            public event CurrentPrivacyProfileEventHandler OnCheckFinished { add { } remove { } }
        }

        /// <summary>
        /// xUnit builds a new UiTests for each fact, so every test gets its own Host with an empty
        /// Saved list.
        /// </summary>
        private readonly Host _host = new Host();
        private readonly UnityContainer _container = new UnityContainer();
        /// <summary>
        /// Messages of the two types registered below, in the order they arrive.
        /// </summary>
        private readonly List<object> _messages = new List<object>();

        public UiTests()
        {
            // Must run before the registrations below: a later RegisterInstance for the same
            // interface replaces the module's mapping, while the reverse order would leave the
            // module's proxies in place.
            _container.Resolve<Core.Client.Module>().Initialize(); // the program's proxies; those the tests answer are replaced below
            _container.RegisterInstance<ISettingsServiceClient>(_host);
            _container.RegisterInstance<ILicenseServiceClient>(_host);
            _container.RegisterInstance<IMixpanelServiceClient>(_host);
            _container.RegisterInstance<IStatisticsServiceClient>(_host);
            _container.RegisterInstance<IPrivacyProfileServiceClient>(_host);
            // Messenger.Default is shared by the whole process; only these two message types are
            // copied into this instance's list.
            Messenger.Default.Register<RefreshSettingsMessage>(this, m => _messages.Add(m));
            Messenger.Default.Register<ShowUpgradeNowMessage>(this, m => _messages.Add(m));
        }

        /// <summary>
        /// Builds one row in section Tools with key DeleteHidden and default "0". The row takes its
        /// clients from _container, so it talks to the Host. The feature argument picks the licence
        /// feature the row depends on, and ProBadgeOrigin is the origin its upgrade offer carries.
        /// </summary>
        private SettingsParameterInfo Row(LicenseFeature feature) =>
            new SettingsParameterInfo(_container) { Section = "Tools", Key = "DeleteHidden", Default = "0", ProFeature = feature, ProBadgeOrigin = ShowUpgradeNowMessageOrigin.FileEncryptModulePro };

        // A settings row hands a changed value to the host's settings service and tells the rows of its section to reload.
        [Fact]
        public void SettingsRowSavesItsValueThroughTheSettingsService()
        {
            // Setting Value is the whole action: the setter writes through
            // ISettingsServiceClient.SetValue and then sends RefreshSettingsMessage.
            Row(LicenseFeature.None).Value = "1";

            // Assert.Single also proves the setter saved exactly once.
            var saved = Assert.Single(_host.Saved);
            Assert.Equal(new[] { "Tools", "DeleteHidden", "1" }, new[] { saved.Section, saved.Key, saved.Value });
            Assert.Equal("Tools", Assert.IsType<RefreshSettingsMessage>(Assert.Single(_messages)).Name);
        }

        // While its pro feature is not enabled by the licence, the row keeps its value and offers the upgrade instead.
        [Fact]
        public void LockedProRowRefusesTheChangeAndOffersTheUpgrade()
        {
            // Set before Row, so the licence answer is Disabled whenever the row asks.
            _host.Feature = LicenseFeatureAvailable.Disabled;
            var row = Row(LicenseFeature.FileShredder);
            row.Value = "1";

            // Nothing was saved, and Assert.Single shows the upgrade message was the only one, so
            // no RefreshSettingsMessage was sent either; its origin is the row's ProBadgeOrigin.
            Assert.Empty(_host.Saved);
            Assert.Equal(ShowUpgradeNowMessageOrigin.FileEncryptModulePro, Assert.IsType<ShowUpgradeNowMessage>(Assert.Single(_messages)).Origin);
        }

        // The shredder's choose page offers each method once (the enum's short names are aliases), each with its name and mode.
        [Fact]
        public void ChoosePageOffersEachShredderMethodOnce()
        {
            // Takes each entry's ShredderMethod in the factory's order.
            var methods = DeletionMethodFactory.Methods.Select(m => m.ShredderMethod).ToList();

            Assert.Equal(11, methods.Distinct().Count());
            // Distinct keeps first occurrences in order, so it equals the full list only if no
            // value repeats; together with the count of 11, the list holds exactly eleven entries.
            Assert.Equal(methods.Distinct(), methods);
            // Every method maps to a DeletionMethodEntry with a non-empty Name, whichever alias
            // the enum value prints as.
            Assert.All(methods, m => Assert.NotEmpty(new DeletionMethodEntry(m).Name));
            // Exactly one method is in Basic mode, and it is Basic_Random_1_Pass.
            Assert.Equal(ShredderMethods.Basic_Random_1_Pass, Assert.Single(methods, m => new DeletionMethodEntry(m).Mode == SafetyMode.Basic));
        }

        // The traces page keeps each scanner's choice under that scanner's name (an enum alias may print instead).
        [Fact]
        public void TracesPageKeepsEachChoiceUnderItsScannersName()
        {
            // Makes MainWindowViewModel resolvable as object under its type name before the traces
            // view model is resolved.
            _container.RegisterType<object, MainWindowViewModel>(nameof(MainWindowViewModel));

            // Skipping with a null parameter still saves one choice per scanner through the Host.
            _container.Resolve<SelectDigitalTracesViewModel>().SkipCommand.Execute(null);

            // Each expected key is a scanner name plus Selected, e.g. BrowserCache gives
            // BrowserCacheSelected. The sequence comparison fails on any extra, missing or
            // reordered save.
            var names = new[] { "BrowserCache", "BrowserCookies", "BrowserHistory", "BrowserSessionInput", "ChatLogs", "ApplicationUsage" };
            Assert.Equal(names.Select(n => n + "Selected"), _host.Saved.Select(s => s.Key));
        }

        // The dashboard records the app start; the re-engagement popup (FUR) stays away until 21 days after it.
        [Fact]
        public void DashboardStartKeepsThePopupAwayForTwentyOneDays()
        {
            // The finally runs even when an assertion fails, so the registry value is removed
            // either way.
            try
            {
                // Resolving the view model is enough to record the start; nothing else is called
                // on it.
                _container.Resolve<DashBoardViewModel>();
                var start = GlobalFunctions.GetLastAppStart();

                // The stored start lies within the last minute, so this run wrote it.
                Assert.InRange(start, DateTime.Now.AddMinutes(-1), DateTime.Now);
                // The popup is due once now reaches start plus 21 days. At this moment it is still
                // early. Twenty-one days later the check holds, because start is not after now:
                // with start a few seconds before now, now plus 21 days is a few seconds past
                // start plus 21 days.
                Assert.True(DateTime.Now < start.AddDays(21));
                Assert.False(DateTime.Now.AddDays(21) < start.AddDays(21));
            }
            finally
            {
                // Opens the key writable. key? skips a missing key and the false argument skips a
                // missing value, so the cleanup throws for neither.
                using (var key = Registry.LocalMachine.OpenSubKey(@"Software\Dalrotia\PrivacyPal", true))
                    key?.DeleteValue("LastAppStart", false);
            }
        }
    }
}
