/*
 * Defines the contract for the ACP connection. Init takes a message broker name, a delay and
 * whether to subscribe to notifications, and Initialized reports whether it has been set up.
 * Scanners and repairs report their start and finish through the Notify methods.
 */
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Infrastructure.InterProcessCommunication;
using System.Collections.Generic;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface IAcpService
    {
        bool Init(string messageBrokerName, int delay, bool subscribeToNotifications);

        bool Initialized();

        void Stop();

        /// <summary>
        /// When omitted, timestamp defaults to true and value defaults to 0.
        /// </summary>
        void AddStatus(string status, StatusTexts statusText, bool timestamp = true, long value = 0);

        void NotifyScanStarted(IScannerServiceBase service);
        void NotifyScanFinished(IScannerServiceBase service);
        void NotifyRepairStarted(IRepairServiceBase service);
        void NotifyRepairFinished(IRepairServiceBase service);

        List<AcpLicense> GetLicenses(string appId);

        AcpUser GetAuthenticatedUser();

        bool UpdateAppInstances(string appId, object payload);

        bool SendDeviceEvent(string eventType, string payload);

        event AcpSubscriptionNotification SubscriptionNotification;
        event AcpServiceConnected Connected;
    }
}
