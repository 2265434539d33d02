/*
 * Puts the active user's antivirus service model into an updating state when the antivirus status
 * proxy reports that an update started, and back to idle when it ends; both states keep the
 * protected flag. Each event looks up the model through the current session's user SID, so nothing
 * happens without a valid active session. The lookup goes through the list storage, which may
 * create that user's catalogue on first access.
 */
namespace Dalrotia.OE.ServiceHost
{
    using System;
    using System.ComponentModel.Composition;

    using Dalrotia.OE.ServiceHost.AcpMessageRepository;
    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Interface;

    [Export(typeof(IServiceModelStatusUpdater))]
    public class ServiceModelStatusUpdater : IServiceModelStatusUpdater
    {
        private readonly IAvAppStatusProxy avAppStatusProxy;

        private readonly IServiceModelListStorage serviceModelListStorage;

        private readonly ISessionManager sessionManager;

        [ImportingConstructor]
        public ServiceModelStatusUpdater(IAvAppStatusProxy avAppStatusProxy, IServiceModelListStorage serviceModelListStorage, ISessionManager sessionManager)
        {
            this.avAppStatusProxy = avAppStatusProxy;
            this.serviceModelListStorage = serviceModelListStorage;
            this.sessionManager = sessionManager;

            this.avAppStatusProxy.UpdateStart += this.AvAppStatusProxyOnUpdateStart;
            this.avAppStatusProxy.UpdateEnd += this.AvAppStatusProxyOnUpdateEnd;
        }

        private void AvAppStatusProxyOnUpdateEnd(object sender, EventArgs args)
        {
            ServiceModel serviceModel;
            if (this.TryGetServiceModel("antivirus", out serviceModel))
            {
                serviceModel?.UpdateCurrentStatus(ServiceModel.Status.IdleState | ServiceModel.Status.Protected);
            }
        }

        private void AvAppStatusProxyOnUpdateStart(object sender, EventArgs eventArgs)
        {
            ServiceModel serviceModel;
            if (this.TryGetServiceModel("antivirus", out serviceModel))
            {
                serviceModel?.UpdateCurrentStatus(ServiceModel.Status.Updating | ServiceModel.Status.Protected);
            }
        }

        /// <summary>
        /// Returns true whenever the session is valid, even if the user has no model for the
        /// identifier, so callers also check for null. The parameter is used as the service
        /// identifier.
        /// </summary>
        private bool TryGetServiceModel(string prototype, out ServiceModel serviceModel)
        {
            serviceModel = null;
            WinCore.Interface.Session currentSession = this.sessionManager.GetActiveSession();
            if (!currentSession.IsValid)
            {
                return false;
            }

            serviceModel = this.serviceModelListStorage.GetServiceModel(currentSession.UserSid, prototype);
            return true;
        }
    }
}
