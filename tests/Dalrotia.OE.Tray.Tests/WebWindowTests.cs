/*
 * Runs the tray's web-window helpers with fakes and a local AcpMessageBroker. AOE links are parsed
 * and passed to the protocol handler, whose license and install calls are recorded by Calls and
 * whose results are collected from its callback. Spotlight deployment, the apps deploy state and
 * the tooltip all go through broker resources or notifications. Notification parameters are built
 * from a temporary template file that is deleted afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.UiCore;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
using Xunit;

namespace Dalrotia.OE.Tray.Tests
{
    // The tray's jobs behind its web windows: AOE calls run by the protocol handler, HTML notifications made from
    // templates, and the deploy state the embedded pages read.
    public class WebWindowTests
    {
        [Fact]
        public void AoeLicenceChangeAndDeploymentRunThroughTheProtocolHandler()
        {
            var calls = new Calls();
            // The same Calls object is passed as the license-change handler and the install
            // executor; every other dependency is null.
            var handler = new AoeProtocolHandler(null, null, calls, calls, null, null, null);
            var parser = new AoeProtocolParser();
            var results = new List<ExecuteAoeCommandResult>();
            foreach (var link in new[] { "aoe://licensechange?componentcode=av&licensetype=paid", "aoe://requestservicedeployment?service=antivirus&campaign=spring", "aoe://requestservicedeployment" })
            {
                parser.Parse(new Uri(link), out var command, out var parameters);
                // Each link's result is appended through the callback, so the results list follows
                // the order of the links.
                handler.ExecuteCommand(command, parameters, null, results.Add);
            }

            // The query names are lowercase here, and the handler still finds the component code
            // and license type.
            Assert.Equal("av paid", calls.Licence);
            // The service parameter becomes the identifier and the deploy source is "aoe". The
            // campaign arrives as a custom property.
            Assert.Equal("antivirus aoe campaign=spring", calls.Deploy);
            Assert.Equal("Succeeded Succeeded Failed", string.Join(" ", results)); // the last one names no service
        }

        [Fact]
        public void AoeSpotlightDeploymentAsksTheLauncherAndReportsItsResult()
        {
            var broker = new AcpMessageBroker("launcher");
            string asked = null;
            // Captures the verb of the request that reaches the launcher's actions resource.
            broker.RegisterResource(new ResourceLocation("launcher", "/actions"), request => asked = request.Verb);
            var results = new List<ExecuteAoeCommandResult>();
            new AoeProtocolParser().Parse(new Uri("aoe://deployspotlight"), out var command, out var parameters);
            // Only the broker is given; the spotlight path needs none of the other dependencies.
            new AoeProtocolHandler(null, null, null, null, null, null, broker).ExecuteCommand(command, parameters, null, results.Add);

            Assert.Equal("POST", asked);
            Assert.Equal("Succeeded", string.Join(" ", results)); // the page or the backend's AOE call gets its answer
        }

        [Fact]
        public void NotificationIsFilledFromItsTemplate()
        {
            // A unique file name in the temp folder keeps parallel runs from sharing a template.
            var template = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".html");
            File.WriteAllText(template, "<p>Hello {{name}}</p>");
            try
            {
                var factory = new HtmlNotificationParameterFactory(new HtmlTemplateResolver(null), new HtmlNotificationIconProvider(new AcpMessageBroker("launcher")));
                // TemplateUri is a file URI built from the temp path, so the template is read from
                // disk.
                var command = new NotifMessageCommand("unused")
                {
                    TemplateUri = new Uri(template).AbsoluteUri, Parameters = new Dictionary<string, string> { { "name", "Ann" } },
                    AgeInSeconds = 20, DelayInSeconds = 5, Display = "center"
                };
                HtmlNotificationParameter created = null;
                // The assertions run right after this call, so with a local template the callback
                // has already run by the time CreateAsync returns.
                factory.CreateAsync(command, p => created = p);

                // Each {{key}} placeholder is replaced with the matching parameter value.
                Assert.Equal("<p>Hello Ann</p>", created.HtmlContent);
                // The whole-second values become TimeSpans: 20 for the display duration and 5 for
                // the delay.
                Assert.Equal(TimeSpan.FromSeconds(20), created.DisplayDuration);
                Assert.Equal(TimeSpan.FromSeconds(5), created.DisplayDelay);
                Assert.Equal("center", created.Display);
            }
            finally
            {
                // Deleting in finally removes the template even when an assertion fails.
                File.Delete(template);
            }
        }

        [Fact]
        public void EmbeddedPagesReadTheAppsDeployState()
        {
            var broker = new AcpMessageBroker("launcher");
            // The apps resource answers through the same broker with one app, whose Id becomes its
            // service identifier.
            broker.RegisterResource(new ResourceLocation("launcher", "/apps"), request => broker.HandleResponse(Response.CreateCollection(request.Id, HttpStatusCode.OK,
                new[] { new Resource<AppDetailInformation> { Id = "antivirus", Type = "apps", Attributes = new AppDetailInformation { State = "installing" } } })));
            var scripting = new EmbeddedWebBrowserScriptingCommandHandler(null, new SynchronizedAcpRequester(broker), broker, new RegistryAccess());

            // The deploy state is a JSON array whose items carry lowercase keys serviceidentifier
            // and state.
            Assert.Contains("\"serviceidentifier\":\"antivirus\",\"state\":\"installing\"", scripting.GetDeployState());
            // Without the launcher's apps resource the page gets an empty list.
            Assert.Equal("[]", new EmbeddedWebBrowserScriptingCommandHandler(null, new SynchronizedAcpRequester(new AcpMessageBroker("launcher")),
                broker, new RegistryAccess()).GetDeployState());
        }

        [Fact]
        public void TrayTooltipFollowsTheAntivirusProtection()
        {
            var broker = new AcpMessageBroker("launcher");
            // Disposing the provider at the end of the using block releases the timer it was
            // given.
            using (var tooltip = new Dalrotia.OE.Systray.AvTooltipEntryProvider(broker, new OneShotTimer()))
            {
                Assert.Empty(tooltip.TooltipItemTexts); // no status yet
                Action<string> avState = state => broker.DispatchNotification(Notification.Create("PATCH", "/app-statuses", "launcher.proxy.antivirus",
                    new SingleResourceDocument<Dalrotia.Acp.Resources.Antivirus.AvAppStatus> { Data = new Resource<Dalrotia.Acp.Resources.Antivirus.AvAppStatus> {
                        Type = "app_statuses", Attributes = new Dalrotia.Acp.Resources.Antivirus.AvAppStatus("app_state") { SectionValue = new Dalrotia.Acp.Resources.Antivirus.AppStateModel { SystrayState = state } } } }));
                avState("ok");
                // An ok tray state gives the single text "Status: Protected".
                Assert.Equal(new[] { "Status: Protected" }, tooltip.TooltipItemTexts);
                avState("warning");
                // A warning replaces the text rather than adding a second line.
                Assert.Equal(new[] { "Status: Not protected" }, tooltip.TooltipItemTexts);
            }
        }

        /// <summary>
        /// Records the last license change and the last deployment as plain strings, so the test
        /// can compare whole calls.
        /// </summary>
        private sealed class Calls : ILicenseChangeHandler, IInstallActionExecutor
        {
            public string Licence, Deploy;
            public void ChangeLicense(string componentCode, string licenseType) => Licence = componentCode + " " + licenseType;
            /// <summary>
            /// The two-argument form passes an empty dictionary, so the joined properties are empty
            /// and Deploy ends with a space.
            /// </summary>
            public void Execute(string serviceIdentifier, string deploySource) => Execute(serviceIdentifier, deploySource, new Dictionary<string, string>());
            public void Execute(string serviceIdentifier, string deploySource, IDictionary<string, string> customProperties) =>
                Deploy = serviceIdentifier + " " + deploySource + " " + string.Join(",", System.Linq.Enumerable.Select(customProperties, p => p.Key + "=" + p.Value));
        }
    }
}
