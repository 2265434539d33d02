/*
 * Serves the antivirus app-statuses repository on a launcher broker as a substitute provider and
 * reads its sections back through a synchronous requester. The event reader queries a fake event
 * store that is registered at antivirus /activities and also exported through the static
 * composition container. A fake native reporter supplies module states and general info, and an
 * availability flag decides whether the read is allowed. The test checks the modules, about,
 * last-scan and app-state sections, then a Forbidden answer once the state cannot be read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Net;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.Acp.Resources.Antivirus;
using Dalrotia.OE.AvConnector;
using Dalrotia.OE.AvConnector.Acp;
using Dalrotia.OE.AvConnector.Interface;
using Dalrotia.OE.ServiceHost.AcpSubstitute;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Xunit;

namespace Dalrotia.OE.ServiceHost.Tests
{
    [Collection("Host statics")]
    public class AvRepositoryTests
    {
        [Fact]
        public void AvAppStatuses_FallbackSectionsServedThroughTheBroker()
        {
            // The AV's event store at antivirus /activities (read by the real AvEventReader), and the AV status the native plug-in reports.
            var broker = new AcpMessageBroker("launcher");
            var events = new Events();
            new GlobalResourceProvider(broker).RegisterResourceRepository(events, new ResourceLocation("antivirus", "/activities"));
            // The composition container is static. It is set before the repository is built so
            // that anything composed from it finds the fake event store.
            var container = DiContainer.CompositionContainer = new CompositionContainer();
            container.ComposeExportedValue<IAvEventRepository>(events);
            var availability = new Availability { CanGet = true };
            var repository = new AvAppStatusesRepository(broker, new AvEventReader(broker), new Reporter(), availability, new Reporter());

            // Registered the way the host's SubstituteRegistrator does it.
            var attribute = (SubstituteRepositoryAttribute)Attribute.GetCustomAttribute(typeof(AvAppStatusesRepository), typeof(SubstituteRepositoryAttribute));
            broker.RegisterResourceProviderSubstitute(attribute.GetResourceLocation(), new SubstituteResourceProviderFactory(broker).CreateSubstituteProviderFromRepository(repository, attribute));
            var requester = new SynchronizedAcpRequester(broker);
            // Each returned resource is one section, keyed by its name; two resources with the
            // same section would make ToDictionary throw.
            var sections = requester.RequestCollection<AvAppStatus>(Request.Create("GET", "antivirus", "/app-statuses"), TimeSpan.FromSeconds(30))
                .Payload.Data.ToDictionary(r => r.Attributes.Section, r => r.Attributes.SectionValue);

            var modules = (ModulesModel)sections["modules"];
            // Comparing arrays makes one failure show all four module states at once.
            Assert.Equal(new[] { "enabled", "disabled", "not_installed", "unknown" }, new[] { modules.Guard, modules.WebGuard, modules.MailGuard, modules.Update });
            var about = (AboutModel)sections["about"];
            // LastUpdateDate is AvGeneralInfoData.UnknownString, so LastUpdate is expected to be
            // null; the expiration value must come out in 2027.
            Assert.Equal(new object[] { "eval", "1.2.3", 2027, null }, new object[] { about.LicenseType, about.Version, about.LicenseExpirationDate?.Year, about.LastUpdate });
            // The malware count comes from the event the fake store returns for queries that
            // mention title_id.
            Assert.Equal(3, ((LastScanSection)sections["last_scan"]).Result.Malware);
            var state = (AppStateModel)sections["app_state"];
            // The last event id is 7, the event returned for every other query, and that event's
            // title, Guard started, ends the display text.
            Assert.Equal(new object[] { "ok", 7L }, new object[] { state.Status, state.LastEventId });
            Assert.EndsWith(": Guard started", state.DisplayText);

            // While the AV state can't be read (Windows starting, AV updating) the read is refused.
            availability.CanGet = false;
            // With CanGet false, the substitute answers the GET with Forbidden.
            Assert.Equal(HttpStatusCode.Forbidden, requester.RequestCollection<AvAppStatus>(Request.Create("GET", "antivirus", "/app-statuses")).StatusCode);
            repository.Stop();
        }

        private sealed class Events : BaseResourceRepository<WinAvEvent>, IAvEventRepository
        {
            /// <summary>
            /// The filter picks the event: a query naming title_id gets the event with TitleId and
            /// parameters, and any other query gets the Guard started event. A null filter would
            /// throw on Contains.
            /// </summary>
            public override List<Resource<WinAvEvent>> ReadAll(string filter) => new List<Resource<WinAvEvent>>
            {
                new Resource<WinAvEvent> { Id = "1", Attributes = filter.Contains("title_id")
                    ? new WinAvEvent { EventId = 6, Date = "2026-01-02T10:00:00", ModuleId = 4, TitleId = 0x122, Parameters = new List<string> { "", "100", "10", "3", "0" } }
                    : new WinAvEvent { EventId = 7, Date = "2026-01-03T10:00:00", ModuleId = 1, Title = "Guard started" } }
            };
            public void Initialize(string avDatabasePath, string defaultWatchingDirecroty, int avProductId, string avInstallPath) { }
            public void StopDatabaseMonitoring() { }
            public void StartDatabaseMonitoring() { }
        }

        private sealed class Availability : IAvAvailabiliyProvider
        {
            public bool CanGet;
            public bool CanGetAvState() => CanGet;
            public bool IsInstalled() => true;
            public bool IsGuardRunning() => true;
            public bool IsWindowsStarting() => false;
        }

        /// <summary>The native AV status plug-in (and its install folder).</summary>
        private sealed class Reporter : IAvStatusReporterFactory, IAvStatusReporter, IAvInstallLocationProvider
        {
            /// <summary>
            /// One object serves as factory, reporter and install-location provider, so Create
            /// returns itself whatever path it is given.
            /// </summary>
            public IAvStatusReporter Create(string avInstallPath) => this;
            public string GetInstallLocation() => "/opt/av";
            public ushort GetProductId() => 42;
            public void SetStatus(AvServicesStatusData data) { }
            public void Dispose() { }
            /// <summary>
            /// Returns fixed module states and raw general-info values, from which the modules and
            /// about sections are built.
            /// </summary>
            public ServiceStatus<AvStatusData> GetStatus() => new ServiceStatus<AvStatusData>(new AvStatusData(null,
                new AvServicesStatusData(AvModuleStatus.Active, AvModuleStatus.NotActive, AvModuleStatus.Active, AvModuleStatus.NotInstalled, SystrayStatus.UmbrellaOpen),
                new AvGeneralInfoData { VDFVersion = "8.1", ProductVersion = "1.2.3", LicenseType = LicenseType.Eval, LicenseExpirationDate = 1800000000, LastUpdateDate = AvGeneralInfoData.UnknownString, VDFLastUpdate = "1767000000" }, null));
        }
    }
}
