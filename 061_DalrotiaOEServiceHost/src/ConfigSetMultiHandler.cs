/*
 * Handles "CONFIG.SET_MULTI" requests that carry a dictionary of setting names and values. Each
 * entry is compared with the shared OE settings and written only when it differs. One
 * "CONFIG.UPDATED" request holding just the changed pairs is then dispatched asynchronously on the
 * originating session. Example: with a already "1", the request {a: "1", b: "2"} writes and
 * announces only b. When nothing differs, no update message is sent. Any other command, or a
 * payload that does not deserialize to the expected dictionary message, is ignored.
 */
namespace Dalrotia.OE.ServiceHost
{
    using System.Collections.Generic;
    using System.Linq;
    using OE.Communicator.Interface;
    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Interface;

    public class ConfigSetMultiHandler : IMessageHandler
    {
        private readonly IMessageBroker messageBroker;

        public ConfigSetMultiHandler(IMessageBroker messageBroker)
        {
            this.messageBroker = messageBroker;
            this.RegisterMessages();
        }

        private void RegisterMessages()
        {
            MessageSerializer.RegisterMessage(ConfigMessages.MultisetConfigurationDescriptor);
            this.messageBroker.RegisterMessageHandler(
                this,
                "CONFIG.SET_MULTI",
                null);
        }

        public void HandleMessage(string command, string message, Session session, MessageAcl messageAcl)
        {
            if (command == "CONFIG.SET_MULTI")
            {
                var configMessage = MessageSerializer.DeSerializeMessage(command, message) as Message<Dictionary<string, string>>;
                if (configMessage != null)
                {
                    this.SetOeSettings(configMessage.Parameters, session);
                }
            }
        }

        private void SetOeSettings(Dictionary<string, string> configMessage, Session session)
        {
            var changed = new Dictionary<string, string>();
            // Only pairs whose stored value differs are written and collected, so unchanged
            // settings never trigger update listeners.
            foreach (var keyValuePair in configMessage)
            {
                if (OeSharedSettingsAccessor.Instance.Get(keyValuePair.Key) != keyValuePair.Value)
                {
                    OeSharedSettingsAccessor.Instance.Set(keyValuePair.Key, keyValuePair.Value);
                    changed.Add(keyValuePair.Key, keyValuePair.Value);
                }
            }

            if (changed.Any())
            {
                this.DispatchConfigUpdateMessage(changed, session);
            }
        }

        private void DispatchConfigUpdateMessage(Dictionary<string, string> parameter, Session session)
        {
            var message = Message.CreateRequest("CONFIG.UPDATED", parameter);
            // The update is sent through the broker as authenticated channel input and carries the
            // caller's session, so listeners can tell where the change came from.
            this.messageBroker.DispatchMessageAsync(message.Id, this, "CONFIG.UPDATED", MessageSerializer.SerializeMessage(message), session, null, MessageAcl.ChannelInAuthenticated);
        }
    }
}
