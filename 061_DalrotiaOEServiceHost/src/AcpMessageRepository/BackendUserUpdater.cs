/*
 * Sends a pending GDPR consent date to the backend's /v2/me user resource once a day. The date
 * waits in the shared settings under a fixed key. Update sends only while that key exists, and the
 * response handler removes the key after a success. As a result, a failed send is retried on the
 * next daily run, and a successful one is not repeated.
 */
using System;
using System.ComponentModel.Composition;

using Dalrotia.Acp;
using Dalrotia.Acp.Extensions;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
using Dalrotia.OE.WinCore.Utility;
using Response = Dalrotia.Acp.Messages.Response;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    [Export(typeof(IBackendUserUpdater))]
    public class BackendUserUpdater : IBackendUserUpdater
    {
        private const string GdprConstentFieldName = "GdprConsentDate";

        #region Member-Variables
        private readonly IAcpMessageBroker acpMessageBroker;
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        #endregion


        #region Constructors and Initializers
        [ImportingConstructor]
        public BackendUserUpdater(IAcpMessageBroker acpMessageBroker)
        {
            this.acpMessageBroker = acpMessageBroker;
        }
        #endregion

        #region Methods
        [ScheduledDailyAction]
        public void Update()
        {
            // With no stored consent date there is nothing to report, so no request is dispatched.
            if (OeSharedSettingsAccessor.Instance.DoesExist(GdprConstentFieldName))
            {
                this.acpMessageBroker.DispatchRequest(this.CreateRequest(), this.DeviceResponseHandler);
            }
        }

        private void DeviceResponseHandler(Response response)
        {
            if (response.StatusCode.IsSuccess())
            {
                this.logger.Value.Debug("Updating GDPR consent date on current user succeeded.");
                // Removing the key after success stops later daily runs from sending the same date
                // again; the failure branch keeps the key so the next run retries.
                OeSharedSettingsAccessor.Instance.Remove(GdprConstentFieldName);
            }
            else
            {
                this.logger.Value.Warn(string.Format("Updating GDPR consent date on current user failed. Status Code: {0}",
                    response.StatusCode));
            }
        }

        private Request CreateRequest()
        {
            // Only the GdprConsent attribute is set on the user resource, and its value is read
            // from the settings at the moment the request is built.
            return Request.Create("PUT", "backend", "/v2/me", new Resource<Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes.User>
            {
                Attributes = new Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes.User
                {
                    GdprConsent = OeSharedSettingsAccessor.Instance.Get(GdprConstentFieldName)
                }
            });
        }
        #endregion
    }
}
