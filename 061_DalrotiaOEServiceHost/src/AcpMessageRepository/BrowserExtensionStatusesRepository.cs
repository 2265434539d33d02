/*
 * Serves one app-status resource whose display text lists the browser names the connector reports.
 * The constructor builds that resource once with a fresh id and subscribes to the connector's
 * device-state event. Each event rebuilds the attributes and raises OnUpdated with the same id and
 * type. RegisterResourceRepository must still be called to publish the repository under the
 * connector's service identifier at "/app-statuses". ReadAll ignores its filter.
 */
using Dalrotia.Acp.Resources;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Acp;
using Dalrotia.Acp.Extensions;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.Acp.Resources.Common;
using Dalrotia.OE.BrowserExtension;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    using BrowserExtensionConnector = Dalrotia.OE.BrowserExtension.BrowserExtensionConnector;
    public class BrowserExtensionStatusesRepository: BaseResourceRepository<AppStatus>
    {
        private readonly BrowserExtensionConnector browserExtensionConnector;
        private readonly IGlobalResourceProvider globalResourceProvider;
        /// <summary>
        /// Id and Type stay fixed for the repository's life; only Attributes is replaced on each
        /// device-state change.
        /// </summary>
        private readonly Resource<AppStatus> appStatus;

        public BrowserExtensionStatusesRepository(BrowserExtensionConnector browserExtensionConnector, IGlobalResourceProvider globalResourceProvider)
        {
            this.browserExtensionConnector = browserExtensionConnector;
            this.globalResourceProvider = globalResourceProvider;

            appStatus = new Resource<AppStatus>
            {
                Type = typeof (AppStatus).GetAcpTypeName(),
                Id = UniqueIdProvider.Get(),
                Attributes = CreateAppStatus()
            };

            browserExtensionConnector.DeviceStateChanged += OnDeviceStateChanged;
        }

        public void RegisterResourceRepository()
        {
            var resourceLocation = new ResourceLocation
            {
                Host = browserExtensionConnector.GetServiceIdentifier(),
                Path = "/app-statuses"
            };
            globalResourceProvider.RegisterResourceRepository(this, resourceLocation);
        }

        public override List<Resource<AppStatus>> ReadAll(string filter)
        {
            return new List<Resource<AppStatus>> {appStatus};
        }

        private AppStatus CreateAppStatus()
        {
            var displayText = GetDisplayText();

            return new AppStatus
            {
                Section = "app_state",
                Value = new Dictionary<string, string> {{"display_text", displayText}}
            };
        }

        private string GetDisplayText()
        {
            var result = browserExtensionConnector.GetBrowserInfo();

            string displayText = string.Empty;
            // A null or empty browser list yields empty text; browsers A and B yield the localized
            // prefix, a space, then "A, B".
            if (result != null && result.Any())
            {
                displayText = Properties.ResourcesEvreBexServiceHost.BrowserExtensionEnabledFor + " " + string.Join(", ", result.Select(i => i.Name).ToArray());
            }
            return displayText;
        }

        private void OnDeviceStateChanged(object sender, StatusChangedEventArgs<StatusData> statusChangedEventArgs)
        {
            // Attributes are replaced on the same Resource object that ReadAll hands out, so lists
            // returned earlier also see the new text.
            appStatus.Attributes = CreateAppStatus();
            OnUpdated(new UpdatedEventArgs<AppStatus>(appStatus.Attributes, appStatus.Id, appStatus.Type));
        }
    }
}
