/*
 * Contract for a service that is set up by Init, which takes a message broker name, a delay and a
 * flag for subscribing to notifications; Initialized checks that setup and Stop ends it. In
 * between it records status texts, is told when scanner and repair services start and finish,
 * fetches licenses and the authenticated user, and sends app and device events. Subscription
 * notifications and the connection are reported through two events.
 */
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IAcpService
    {
        bool Init(string messageBrokerName, int delay, bool subscribeToNotifications);

        bool Initialized();

        void Stop();

        void AddStatus(string status, StatusTexts statusText, bool timestamp = true, long value = 0);

        void NotifyScanStarted(IScannerServiceBase service);

        void NotifyScanFinished(IScannerServiceBase service);

        void NotifyRepairStarted(IRepairServiceBase service);

        void NotifyRepairFinished(IRepairServiceBase service);

        List<AcpLicense> GetLicenses(string appId);

        AcpUser GetAuthenticatedUser();

        bool UpdateAppInstances(string appId, object payload);

        bool SendDeviceEvent(string eventType, string payload);

        bool SendAppEvent(string eventType, string eventName = null, IDictionary<string, object> parameters = null);

        event AcpSubscriptionNotification SubscriptionNotification;

        event AcpServiceConnected Connected;
    }
}
