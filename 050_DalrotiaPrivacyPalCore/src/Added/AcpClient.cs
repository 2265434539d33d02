// Added: PrivacyPal's client of the ACP message bus (Core.CommonUtils.Acp is missing from the first commit), written
// from AcpService's calls. The bus broker is the maker's Windows host (reached through its launcher); none runs here,
// so this is a plain stand-in: Connect fails and nothing is registered or sent.
using System.Collections.Generic;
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
        public bool RegisterSubscription(string path, NotificationHandler handler) => false;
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
    }
}
