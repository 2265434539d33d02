/*
 * Resends the current user's launcher tabs when the configuration changes or when Refresh is
 * called. The constructor registers the config-update descriptor with MessageSerializer and then
 * subscribes to "CONFIG.UPDATED" on the message broker. On an update that names a left-button key,
 * the tabs for the session's user are read from the tab repository. Each tab is then dispatched as
 * a notification to "launcher" through the ACP broker.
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

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    /// <summary>
    /// Sends an update for tab data, whenever the config is updated.
    /// </summary>
    [Export(typeof(IUiTabsNotifier))]
    [Export(typeof(IUiTabRepository))] // (build) Refresh resends the user's tabs, rebuilt by the /ui-tabs repository.
    public class UiTabsNotifier : IMessageHandler, IUiTabsNotifier, IUiTabRepository
    {
        internal const string UiTabInfoResourcePath = "/ui-tabs";

        private readonly IMessageBroker messageBroker;
        private readonly IAcpMessageBroker acpMessageBroker;
        private readonly IResourceRepository<UiTabData> uiTabsRepository;


        [ImportingConstructor]
        public UiTabsNotifier(IMessageBroker messageBroker, IAcpMessageBroker acpMessageBroker, IResourceRepository<UiTabData> uiTabsRepository)
        {
            this.messageBroker = messageBroker;
            this.acpMessageBroker = acpMessageBroker;
            this.uiTabsRepository = uiTabsRepository;

            // Registered before subscribing, so MessageContainsValidLeftTabKey can deserialize the
            // update messages the handler receives.
            MessageSerializer.RegisterMessage(ConfigMessages.ConfigurationUpdatedDescriptor);

            this.RegisterMessageHandler();
        }

        private void RegisterMessageHandler()
        {
            this.messageBroker.RegisterMessageHandler(this, "CONFIG.UPDATED", null);
        }

        public void HandleMessage(string command, string message, Session session, MessageAcl messageAcl)
        {
            if (command != "CONFIG.UPDATED")
            {
                return;
            }

            // Changes to renewal or My Devices settings do not trigger a resend, and only the
            // session's own user gets the update.
            if (MessageContainsValidLeftTabKey(message))
            {
                SendTabs(session.UserSid);                
            }
        }

        public void Refresh(string userSid) => SendTabs(userSid);

        public void SendTabs(string userSid)
        {
            // The filter limits the read to tabs stored for this user SID.
            var tabs = uiTabsRepository.ReadAll($"filter[usersid]={userSid}");

            tabs.ForEach(tab => SendNotification(tab.Id, tab, userSid));
        }

        private bool MessageContainsValidLeftTabKey(string message)
        {
            Message<Dictionary<string, string>> updateConfigMessage = MessageSerializer.DeSerializeMessage("CONFIG.UPDATED", message) as Message<Dictionary<string, string>>;
            // Key names must match exactly; the values carried in the message are not looked at.
            return updateConfigMessage.Parameters.Keys.Any(key => key == UiTabDataCreator.LeftButtonActionKey || key == UiTabDataCreator.LeftButtonIconKey || key == UiTabDataCreator.LeftButtonLabelKey);
        }

        private void SendNotification(string id, Resource<UiTabData> uiTabData, string userSid)
        {
            // A null resource becomes a DELETE carrying only the id and tab type; otherwise the
            // whole resource is POSTed. Both go to the same per-user path.
            var notification = uiTabData == null ? 
                Notification.Create("DELETE", "/ui-tabs?filter[usersid]=" + userSid, "launcher", new AcpMessagePayload<UiTabData> { Data = new AcpMessageData<UiTabData> { Id = id, Type = UiTabDataCreator.UiTabType } }) :
                Notification.Create("POST", "/ui-tabs?filter[usersid]=" + userSid, "launcher", new AcpMessagePayload<UiTabData> { Data = uiTabData });

            this.acpMessageBroker.DispatchNotification(notification);
        }
    }
}
