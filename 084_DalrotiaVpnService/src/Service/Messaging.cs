using System.Collections.Generic;
using Dalrotia.VPN.Acp;
using Dalrotia.VPN.Core;
using Newtonsoft.Json;

namespace Dalrotia.Messaging
{
    /// <summary>The launcher's data the service publishes: app status and quick actions, each change sent over the channel.</summary>
    public class ResourceHandler
    {
        public ResourceHandler(ICommunicationChannel channel)
        {
            AppStatusRepository = new AppStatusRepository(channel);
            QuickActionRepository = new QuickActionRepository(channel);
            QuickActionHandler = new QuickActionHandler(QuickActionRepository);
        }

        public AppStatusRepository AppStatusRepository { get; }
        public QuickActionRepository QuickActionRepository { get; }
        public QuickActionHandler QuickActionHandler { get; }
    }

    public class AppStatusRepository
    {
        private readonly ICommunicationChannel _channel;

        public AppStatusRepository(ICommunicationChannel channel) { _channel = channel; }

        public KeyValuePair<string, string> Current { get; private set; }

        public void Update(string status, string text)
        {
            Current = new KeyValuePair<string, string>(status, text);
            _channel?.SendMessage(JsonConvert.SerializeObject(new { c = "APP.STATUS", p = new { status, text } }));
        }
    }

    public class QuickActionRepository
    {
        private readonly ICommunicationChannel _channel;

        public QuickActionRepository(ICommunicationChannel channel) { _channel = channel; }

        public Dictionary<string, VpnQuickAction> Actions { get; } = new Dictionary<string, VpnQuickAction>();

        public void Save(VpnQuickAction action)
        {
            Actions[action.Id] = action;
            _channel?.SendMessage(JsonConvert.SerializeObject(new { c = "QUICKACTION.SET", p = new { action.Id, action.Tag, action.Text, action.Enabled } }));
        }

        /// <summary>Deletes the actions whose tag starts with the prefix (all for an empty prefix).</summary>
        public void DeleteAll(string tagPrefix)
        {
            foreach (var id in new List<string>(Actions.Keys))
            {
                if ((Actions[id].Tag ?? string.Empty).StartsWith(tagPrefix)) Actions.Remove(id);
            }
            _channel?.SendMessage(JsonConvert.SerializeObject(new { c = "QUICKACTION.DELETE", p = tagPrefix }));
        }
    }

    public class QuickActionHandler
    {
        private readonly QuickActionRepository _repository;

        public QuickActionHandler(QuickActionRepository repository) { _repository = repository; }

        public void Add(VpnQuickAction action) => _repository.Save(action);
        public void Update(VpnQuickAction action) => _repository.Save(action);

        /// <summary>Runs the action the launcher reports as clicked.</summary>
        public void Execute(string id)
        {
            if (_repository.Actions.TryGetValue(id, out var action) && action.Enabled) action.Action?.Invoke(null);
        }
    }
}

namespace Dalrotia.VpnService.Properties
{
    /// <summary>The texts the service shows in the launcher.</summary>
    internal static class ResourcesVpnService
    {
        internal static string TurnOn => "Turn on VPN";
        internal static string Disconnect => "Turn off VPN";
        internal static string Connecting => "Connecting...";
        internal static string Disconnecting => "Disconnecting...";
        internal static string StatusConnected => "Connected to {0}";
        internal static string StatusDisconnected => "Not connected";
    }
}
