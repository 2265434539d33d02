// PrivacyPal's client of the ACP message bus (Core.CommonUtils.Acp is missing from the first commit), written
// from AcpService's calls. The bus broker is the maker's Windows host (reached through its launcher); none runs here,
// so this is a plain stand-in: Connect fails and nothing is registered or sent. The resource helpers ask the
// backend only over a connected client, so here they always answer with nothing (no licence, no user).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Dalrotia.Acp;

namespace Dalrotia.PrivacyPal.Core.CommonUtils.Acp
{
    public interface IAcpClient
    {
        bool Connect(string messageBrokerName, int delay);
        void Disconnect();
        bool Connected();
        bool Initialized();
        bool CheckConnection();
        CancellationTokenSource ConnectCancellationToken();
        ResourceHandler ResourceHandler();
        CultureInfo LauncherCulture();
    }

    public class AppQuickAction
    {
    }

    public class QuickActionHandler
    {
        public void Add(AppQuickAction quickAction)
        {
        }
    }

    /// <summary>Status texts the app publishes, by status name.</summary>
    public class AppStatusRepository
    {
        private readonly Dictionary<string, string> _status = new Dictionary<string, string>();

        public void Update(string status, string text)
        {
            lock (_status) _status[status] = text;
        }
    }

    public class ResourceHandler
    {
        public QuickActionHandler QuickActionHandler { get; } = new QuickActionHandler();
        public AppStatusRepository AppStatusRepository { get; } = new AppStatusRepository();

        /// <summary>No broker: a subscription can't be made.</summary>
        public bool RegisterSubscription(ResourceLocation path, NotificationHandler handler) => false;
    }

    public class AcpClient : IAcpClient
    {
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        private readonly ResourceHandler _resourceHandler = new ResourceHandler();

        public bool Connect(string messageBrokerName, int delay) => false;
        public void Disconnect() => _cancel.Cancel();
        public bool Connected() => false;
        public bool Initialized() => false;
        public bool CheckConnection() => false;
        public CancellationTokenSource ConnectCancellationToken() => _cancel;
        public ResourceHandler ResourceHandler() => _resourceHandler;
        public CultureInfo LauncherCulture() => CultureInfo.CurrentCulture;
    }

    public class LicensesResourceEntry
    {
        public string Id, AppId, Key, Type, RuntimeUnit, SubscriptionType;
        public int DeviceLimit, Runtime, Subscription;
        public DateTime ExpirationDate;
        public bool IsBetaOtc, Expired;
    }

    public class MeResourceUserInfo
    {
        public string FirstName, LastName, Email, Language;
    }

    /// <summary>The app's licences (/v2/licenses); none without a connection.</summary>
    public static class LicensesResource
    {
        public static List<LicensesResourceEntry> GetLicenses(IAcpClient acpClient, string appId) => new List<LicensesResourceEntry>();
    }

    /// <summary>The signed-in user (/v2/me); empty without a connection.</summary>
    public static class MeResource
    {
        public static MeResourceUserInfo GetLoggedInUserInfo(IAcpClient acpClient) => new MeResourceUserInfo();
    }

    public static class ResourceAppInstances
    {
        public static bool UpdateAppInstances(IAcpClient acpClient, string appId, object payload) => acpClient.CheckConnection();
    }

    public static class DeviceResource
    {
        public static bool SendDeviceEvent(IAcpClient acpClient, string eventType, string payload) => acpClient.CheckConnection();
    }
}
