/*
 * Listens for configuration-updated messages and, when an update touches a bottom-left button
 * setting, pushes the session user's UI tab resources to the launcher as ACP notifications. The
 * constructor prepares the serializer and subscribes to the broker, so an instance starts
 * receiving messages as soon as MEF creates it. SendTabs is also exposed through IUiTabNotifier
 * for direct pushes.
 */
using Dalrotia.Acp.Messages.JsonApi;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using ServiceStack.Text;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    [Export(typeof(IUiTabNotifier))]
    public class UiTabNotifier : IMessageHandler, IUiTabNotifier
    {
        internal const string UiTabInfoResourcePath = "/ui-tabs";

        private readonly IMessageBroker messageBroker;
        private readonly IAcpMessageBroker acpMessageBroker;
        private readonly IResourceRepository<UiTabData> uiTabRepository;

        [ImportingConstructor]
        public UiTabNotifier(IMessageBroker messageBroker, IAcpMessageBroker acpMessageBroker, IResourceRepository<UiTabData> uiTabRepository)
        {
            this.messageBroker = messageBroker;
            this.acpMessageBroker = acpMessageBroker;
            this.uiTabRepository = uiTabRepository;
            // The descriptor is registered before subscribing, so the serializer knows
            // "CONFIG.UPDATED" before any message reaches the handler.
            MessageSerializer.RegisterMessage(ConfigMessages.ConfigurationUpdatedDescriptor);
            RegisterMessageHandler();
        }

        private void RegisterMessageHandler()
        {
            messageBroker.RegisterMessageHandler(this, "CONFIG.UPDATED", null);
        }

        public void HandleMessage(string command, string message, Session session, MessageAcl messageAcl)
        {
            // Only configuration updates are acted on, and any other command is ignored.
            if (command != "CONFIG.UPDATED")
            {
                return;
            }
            if (MessageContainsValidLeftTabKey(message))
            {
                // Tabs go to the user of the session that published the update.
                SendTabs(session.UserSid);
            }
        }

        public void SendTabs(string userSid)
        {
            // Each repository entry for this SID produces its own notification, keyed by that
            // entry's id.
            uiTabRepository.ReadAll("filter[usersid]=" + userSid).ForEach(tab =>
            {
                SendNotification(tab.Id, tab, userSid);
            });
        }

        private bool MessageContainsValidLeftTabKey(string message)
        {
            Message<Dictionary<string, string>> configurationUpdateMessage = MessageSerializer.DeSerializeMessage("CONFIG.UPDATED", message) as Message<Dictionary<string, string>>;
            // Exact key match: an update holding only "ui.theme" returns false, so no tabs are
            // sent.
            return configurationUpdateMessage.Parameters.Keys.Any(key => key == "ui.buttons.bottomLeft.action" || key == "ui.buttons.bottomLeft.icon" || key == "ui.buttons.bottomLeft.label");
        }

        private void SendNotification(string id, Resource<UiTabData> uiTabData, string userSid)
        {
            // A null resource yields a DELETE carrying only the id and type "tabs". Otherwise the
            // full resource is POSTed to "/ui-tabs" filtered by SID.
            var notification = uiTabData == null
            ? Notification.Create("DELETE", UiTabInfoResourcePath + "?filter[usersid]=" + userSid, "launcher", new AcpMessagePayload<UiTabData>
            {
                Data = new AcpMessageData<UiTabData>
                {
                    Id = id,
                    Type = "tabs"
                }
            })
            : Notification.Create("POST", UiTabInfoResourcePath + "?filter[usersid]=" + userSid, "launcher", new AcpMessagePayload<UiTabData>
            {
                Data = uiTabData
            });

            acpMessageBroker.DispatchNotification(notification);
        }
    }
}
