/*
 * Applies a batch of shared settings sent as a CONFIG.SET_MULTI message and then announces
 * CONFIG.UPDATED. The constructor registers the message descriptor with the serializer before
 * subscribing, so incoming text can be turned into a typed dictionary message.
 */
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using System.Collections.Generic;
using Message = Dalrotia.OE.WinCore.Interface.Message;

namespace Dalrotia.OE.ServiceHost
{
    public class ConfigSetMultiHandler : IMessageHandler
    {
        private readonly IMessageBroker messageBroker;

        public ConfigSetMultiHandler(IMessageBroker messageBroker)
        {
            this.messageBroker = messageBroker;
            RegisterMessages();
        }

        private void RegisterMessages()
        {
            MessageSerializer.RegisterMessage(ConfigMessages.MultisetConfigurationDescriptor);
            messageBroker.RegisterMessageHandler(this, "CONFIG.SET_MULTI", null, true);
        }

        public void HandleMessage(string command, string message, MessageAcl messageAcl)
        {
            if (command == "CONFIG.SET_MULTI")
            {
                // A message that does not deserialize to a string dictionary gives null here and
                // is ignored with no error.
                var configSetMessage = MessageSerializer.DeSerializeMessage(command, message) as Dalrotia.OE.WinCore.Interface.Message<Dictionary<string, string>>;
                if (configSetMessage != null)
                {
                    SetOeSettings(configSetMessage.Parameters);
                }
            }
        }

        /// <summary>
        /// Writes each key and value in dictionary order, then sends one CONFIG.UPDATED, even for
        /// an empty dictionary.
        /// </summary>
        private void SetOeSettings(Dictionary<string, string> configMessage)
        {
            foreach (var item in configMessage)
            {
                OeSharedSettingsAccessor.Set(item.Key, item.Value);
            }
            DispatchConfigUpdateMessage();
        }

        private void DispatchConfigUpdateMessage()
        {
            var configUpdateMessage = Message.CreateMessage("CONFIG.UPDATED");
            // Sent with the ServiceClientAdapter ACL. The message carries no settings, only the
            // notice that they changed.
            messageBroker.DispatchMessage("CONFIG.UPDATED", MessageSerializer.SerializeMessage(configUpdateMessage), null,
                MessageAcl.ServiceClientAdapter);
        }
    }
}
