/*
 * One of the heartbeat senders. It builds a Mixpanel "Launcher Heartbeat" event from the product's
 * language and version and from the download source and bundle ID in shared settings, then hands
 * the event to the shared tracker. When the active session is valid, the event also lists the
 * applications recorded for that session's user.
 */
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using System;
using Dalrotia.OE.WinCore.Extensions;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.RemoteResources;
using System.Linq;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof(IHeartbeatSender))]
    public class MixpanelHeartbeatSender : IHeartbeatSender
    {
        private readonly IServiceModelListStorage serviceModelListStorage;
        private readonly ISessionManager sessionManager;

        [ImportingConstructor]
        public MixpanelHeartbeatSender(IServiceModelListStorage serviceModelListStorage, ISessionManager sessionManager)
        {
            this.serviceModelListStorage = serviceModelListStorage;
            this.sessionManager = sessionManager;
        }

        public void SendHeartbeat()
        {
            LoggerFacade.GetCurrentClassLogger().Debug("SendHeartbeat mixpanel.");

            var eventProperties = new Dictionary<string, object>();
            eventProperties["Launcher Language"] = OeProductInfo.Instance.Culture.GetLongLanguage();
            eventProperties["Launcher Version"] = OeProductInfo.Instance.CurrentVersion.ToString();
            eventProperties["Launcher Download Source"] = OeSharedSettings.DownloadSource;
            eventProperties["Launcher Bundle ID"] = OeSharedSettings.BundleId;

            var activeSession = sessionManager.GetActiveSession();
            // With no valid session, the Installed Applications key is left out rather than sent
            // as an empty list.
            if (activeSession.IsValid)
                eventProperties["Installed Applications"] = GetInstalledApplications(activeSession);

            OeMixpanelEventTracker.Instance.TrackEventAsync("Launcher Heartbeat", eventProperties);
        }

        /// <summary>
        /// Returns the keys of the session user's service-model dictionary whose model is present
        /// and not marked Incompatible; entries with a null model are skipped.
        /// </summary>
        private List<string> GetInstalledApplications(Session activeSession)
        {
            return serviceModelListStorage
                .GetServiceModelDictionary(activeSession.UserSid)
                .Where(service => service.Value != null && service.Value.CurrentStatus != ServiceModel.Status.Incompatible)
                .Select(service => service.Key)
                .ToList();
        }
    }
}
