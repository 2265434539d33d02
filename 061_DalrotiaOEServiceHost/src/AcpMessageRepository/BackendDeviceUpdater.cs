/*
 * Keeps the local experiment id and group in step with the backend's device record. A daily
 * scheduled Update resolves the backend device id asynchronously and sends a PUT of the current
 * device description to backend /v2/devices. A successful response and any pushed device
 * notification for this machine both lead into the same UpdateExperiment logic. The subscription
 * is made in the constructor, so notifications are handled from creation on. The experiment helper
 * holds the shared state: backend values overwrite it only while no local override is pending, and
 * a pending local change is cleared once the backend reports the same id and group.
 */
using System;
using System.ComponentModel.Composition;

using Dalrotia.Acp;
using Dalrotia.Acp.Extensions;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.Acp.Resources.ConnectServices;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using Dalrotia.OE.WinCore.AcpResourceFactories;
using Response = Dalrotia.Acp.Messages.Response;
using Dalrotia.Acp.Messages;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    [Export(typeof(IBackendDeviceUpdater))]
    public class BackendDeviceUpdater : IBackendDeviceUpdater
    {
        #region Member-Variables
        private readonly IAcpMessageBroker acpMessageBroker;
        private readonly IBackendDeviceIdProvider backendDeviceIdProvider;
        private readonly ISessionManager sessionManager;
        private readonly IExperimentHelper experimentHelper;
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        #endregion


        #region Constructors and Initializers
        [ImportingConstructor]
        public BackendDeviceUpdater(IAcpMessageBroker acpMessageBroker, IBackendDeviceIdProvider backendDeviceIdProvider, ISessionManager sessionManager, IExperimentHelper experimentHelper)
        {
            this.acpMessageBroker = acpMessageBroker;
            this.backendDeviceIdProvider = backendDeviceIdProvider;
            this.sessionManager = sessionManager;
            this.experimentHelper = experimentHelper;

            // Subscribing here means device notifications on the backend path reach
            // OnDeviceNotification for the whole lifetime of the instance, whether or not Update
            // has ever run.
            this.Subscribe();
        }
        #endregion

        #region Methods
        private void Subscribe()
        {
            this.acpMessageBroker.CreateSubscription<Device>(new ResourceLocation
            {
                Host = "backend",
                Path = "/v2/devices"
            }, this.OnDeviceNotification);
        }

        [ScheduledDailyAction]
        public void Update()
        {
            // The request can only be built once the device id is known, so it is created inside
            // the success callback; if the id cannot be obtained, the failure is logged and
            // nothing is sent.
            this.backendDeviceIdProvider.GetDeviceIdAsync(deviceId =>
                {
                    this.acpMessageBroker.DispatchRequest(this.CreateRequest(deviceId), this.DeviceResponseHandler);
                },
                exception =>
                {
                    this.logger.Value.Warn(string.Format("Updating current device failed. Exception: {0}", exception));
                });
        }

        private void DeviceResponseHandler(Response response)
        {
            // Only a success status lets the response body change experiment state; a failure is
            // logged with its status code and leaves local values untouched.
            if (response.StatusCode.IsSuccess())
            {
                this.UpdateExperiment(response);
                this.logger.Value.Debug("Updating current device succeeded.");
            }
            else
            {
                this.logger.Value.Warn(string.Format("Updating current device failed. Status Code: {0}",
                    response.StatusCode));
            }
        }

        private void OnDeviceNotification(Notification<Device> notification)
        {
            // Notifications for other devices are dropped by comparing the reported hardware id
            // with this machine's device id; a missing level anywhere in the payload chain yields
            // null, which passes only if it equals the local device id.
            if (notification?.Payload?.Data?.Attributes?.HardwareId != DeviceInformation.Instance.DeviceId)
            {
                return;
            }

            this.UpdateExperiment(notification?.Payload?.Data?.Attributes?.Others);
        }

        private void UpdateExperiment(Response response)
        {
            // Converts the generic response to a typed device response; a null result or any
            // missing level gives null others, which the overload below treats as nothing to
            // apply.
            var deviceResponse = Response<Device>.ConvertFrom(response);

            this.UpdateExperiment(deviceResponse?.Payload?.Data?.Attributes?.Others);
        }

        private void UpdateExperiment(Device.OthersData others)
        {
            // Backend values are applied only when present and when the helper neither pins the
            // local id nor holds an unconfirmed local change; otherwise a local choice would be
            // overwritten by the backend's values.
            if (others != null && !this.experimentHelper.KeepLocalExperimentId && !this.experimentHelper.HasNewLocalExperimentId)
            {
                this.experimentHelper.UpdateExperiment(others.ExperimentId, others.ExperimentGroup);
            }

            // A pending local change is confirmed only when both id and group match; for example,
            // local id 7 with group B against backend 7 with group A leaves the flag set, so the
            // next response or notification is checked again.
            if (this.experimentHelper.HasNewLocalExperimentId)
            {
                if (others?.ExperimentId == this.experimentHelper.GetExperimentId())
                {
                    if (others?.ExperimentGroup == this.experimentHelper.GetExperimentGroup())
                    {
                        this.experimentHelper.HasNewLocalExperimentId = false;
                    }
                }  
            }
        }

        private Request<Device> CreateRequest(string deviceId)
        {
            // Builds a PUT whose resource id is the backend device id and whose attributes come
            // from the device factory, fed with the active session's user SID and the experiment
            // helper.
            return Request.Create("PUT", "backend", "/v2/devices", new Resource<Device>
            {
                Id = deviceId,
                Attributes = DeviceFactory.Create(DeviceFactory.CreationFlags.None, this.sessionManager.GetActiveSession().UserSid, this.experimentHelper)
            });
        }
        #endregion
    }
}
