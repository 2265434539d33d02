/*
 * Declares the ACP service used by the host: connection setup and teardown, status posting,
 * license and user queries, app-instance and device updates, and events for connection and
 * resource notifications.
 */
using System.Collections.Generic;

namespace Dalrotia.PrivacyPal.Core.Host.Acp
{
    public interface IAcpService
    {
        bool Init(string messageBrokerName, int delay, bool subscribeToNotifications);

        bool Initialized();

        void Stop();

        void AddStatus(string status, string statusText, bool timestamp = true);

        List<AcpLicense> GetLicenses(string appId);

        AcpUser GetAuthenticatedUser();

        bool UpdateAppInstances(string appId, object payload);
        bool SendDeviceEvent(string eventType, string payload);

        event AcpSubscriptionNotification SubscriptionNotification;

        event AcpServiceConnected Connected;
    }
}
