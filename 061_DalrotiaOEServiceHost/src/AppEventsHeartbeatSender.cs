/*
 * Builds one heartbeat app-event per call and gives it to an injected resource repository to
 * create. SendHeartbeat fills the event's parameters with product, install and environment values
 * and its meta with a shared token, turning each helper's object into JSON text. It passes Success
 * and Failed as callbacks, and both of them only write to the log.
 */
using System;
using System.ComponentModel.Composition;
using System.Runtime.Serialization;

using Dalrotia.Acp;
using Dalrotia.Acp.Common;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.RemoteResources;
using Dalrotia.OE.WinCore.Utility;

using ServiceStack.Text;

namespace Dalrotia.OE.ServiceHost
{
    /// <summary>
    /// Exported under IHeartbeatSender, so consumers reach it through that contract rather than
    /// through the concrete type.
    /// </summary>
    [Export(typeof(IHeartbeatSender))]
    public class AppEventsHeartbeatSender : IHeartbeatSender
    {
        private readonly IResourceRepositoryAsync<AppEvents> appEventsRepository;

        /// <summary>
        /// The logger is created the first time Value is read, not when the sender is constructed.
        /// </summary>
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        [ImportingConstructor]
        public AppEventsHeartbeatSender(IResourceRepositoryAsync<AppEvents> appEventsRepository)
        {
            this.appEventsRepository = appEventsRepository;
        }


        public void SendHeartbeat()
        {
            logger.Value.Debug("SendHeartbeat appevent.");

            // A new Guid on each call gives every heartbeat its own resource id. The helpers read
            // their values at send time, so a version or setting that changes while the process
            // runs appears in the next heartbeat.
            var appEvent = new Resource<AppEvents>()
            {
                Id = Guid.NewGuid().ToString(),
                Type = "app-events",
                Attributes = new AppEvents()
                {
                    EventType = "Heartbeat",
                    Service = "Launcher",
                    Parameters = new JsonObjectWrapper(JsonSerializer.SerializeToString(GetHeartbeatAppEventParameter()))
                },
                Meta = new JsonObjectWrapper(JsonSerializer.SerializeToString(GetAppEventMetaData()))
            };

            // SendHeartbeat returns nothing. Success or failure of the create reaches this class
            // only through the two callbacks.
            appEventsRepository.Create(appEvent, this.Success, this.Failed);
        }

        private AppEventMetaData GetAppEventMetaData()
        {
            return new AppEventMetaData()
            {
                Token = AppEventsToken.Token,
            };
        }

        private HeartbeatAppEventParameters GetHeartbeatAppEventParameter()
        {
            return new HeartbeatAppEventParameters()
            {
                 BundleId = OeSharedSettings.BundleId,
                 DownloadSource = OeSharedSettings.DownloadSource,
                 NetVersion = DotNetInfo.Instance.GetHighestVersionInstalled(),
                 OsVersion = Environment.OSVersion.Version.ToString(),
                 Version = OeProductInfo.Instance.CurrentVersion.ToString()
            };
        }

        private void Success(Resource<AppEvents> resource)
        {
            logger.Value.Debug("App-Event Heartbeat successful sent.");
        }

        private void Failed(Exception exception)
        {
            logger.Value.Error(exception, "Failed to send app-Event Heartbeat successful sent.");
        }

        /// <summary>
        /// ServiceStack honours DataContract and DataMember names, so these names become the JSON
        /// keys instead of the property names. "downlaod_source" is sent exactly as spelled, and a
        /// receiver must use that key.
        /// </summary>
        [DataContract(Name = "parameters")]
        internal class HeartbeatAppEventParameters
        {
            [DataMember(Name = "version")]
            public string Version { get; set; }

            [DataMember(Name = "downlaod_source")]
            public string DownloadSource { get; set; }

            [DataMember(Name = "bundle_id")]
            public string BundleId { get; set; }

            [DataMember(Name = "os_version")]
            public string OsVersion { get; set; }

            [DataMember(Name = "net_version")]
            public string NetVersion { get; set; }
        }
    }
}
