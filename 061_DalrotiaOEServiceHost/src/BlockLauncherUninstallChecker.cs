/*
 * Answers "SVC.EXTERNAL.ISUNINSTALLATIONBLOCKING" requests by telling the sender which of its
 * services block uninstalling the launcher. The constructor registers this instance with the
 * message broker, so creating it is enough to start receiving requests. HandleMessage reads the
 * request id from the raw JSON. It keeps the user's service models flagged BlockLauncherUninstall
 * and narrows them to applications installed for the session user. It then replies with their
 * names and a blocked flag. An exception during the lookup or the dispatch is logged and answered
 * with an error response that carries the same id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using ServiceStack.Text;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof (IBlockLauncherUninstallChecker))]
    public class BlockLauncherUninstallChecker : IMessageHandler, IBlockLauncherUninstallChecker
    {
        private readonly IMessageBroker messageBroker;
        private readonly IServiceModelListStorage serviceModelListStorage;
        private readonly IDesktopApplications desktopApplications;

        /// <summary>
        /// The logger is resolved on first use, not when the object is created.
        /// </summary>
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        [ImportingConstructor]
        public BlockLauncherUninstallChecker(IMessageBroker messageBroker, IServiceModelListStorage serviceModelListStorage, IDesktopApplications desktopApplications)
        {
            this.messageBroker = messageBroker;
            this.serviceModelListStorage = serviceModelListStorage;
            this.desktopApplications = desktopApplications;

            RegisterMessage();
        }

        private void RegisterMessage()
        {
            messageBroker.RegisterMessageHandler(this, "SVC.EXTERNAL.ISUNINSTALLATIONBLOCKING");
        }

        #region IMessageHandler Implementation

        /// <summary>
        /// Handler for requests
        /// </summary>
        /// <param name="command">Command name of the request message</param>
        /// <param name="message">Message as json serialized string</param>
        /// <param name="session">Sender session</param>
        public void HandleMessage(string command, string message, Session session, MessageAcl messageAcl)
        {
            // A request for another command, or one from an invalid session, returns without any
            // reply, not even an error response.
            if (!command.Equals("SVC.EXTERNAL.ISUNINSTALLATIONBLOCKING") || !session.IsValid)
            {
                return;
            }

            // An empty or null message gives a null id, which is then used as the id in the
            // success or error response.
            var messageId = GetMessageId(message);

            try
            {
                var realtedBlockingServices = GetListOfRelatedBlockingServices(session);

                var payload = GetPayloadWithBlockingProducts(session, realtedBlockingServices);
                DispatchResultBack(messageId, session, payload);
            }
            catch (Exception ex)
            {
                logger.Value.Error(ex, "Not able to send list of blocking uninstallation services");

                // The error response carries no payload; reusing the request id lets the sender
                // match it to its request.
                var errorMsg = Message.CreateResponse(messageId, "SVC.EXTERNAL.ISUNINSTALLATIONBLOCKING.ERROR");
                messageBroker.DispatchResponseAsync(errorMsg, session);
            }
        }

        private string GetMessageId(string message)
        {
            if (!string.IsNullOrEmpty(message))
                return message.JsonTo<Message>().Id;

            return null;
        }

        private void DispatchResultBack(string messageId, Session session,
            UninstallationBlockingSuccessPayload payload)
        {
            var successMsg = Message.CreateResponse(messageId, "SVC.EXTERNAL.ISUNINSTALLATIONBLOCKING.SUCCESS", payload);
            messageBroker.DispatchResponseAsync(successMsg, session);
        }

        private UninstallationBlockingSuccessPayload GetPayloadWithBlockingProducts(Session session, List<ServiceModel> realtedProducts)
        {
            // Example: if service A is blocking and installed and service B is blocking but not
            // installed, Products holds only A's ServiceName and IsBlocked is true. If no blocking
            // service is installed, the list is empty and IsBlocked is false.
            var blockingProductsPayload = new UninstallationBlockingSuccessPayload
            {
                Products = realtedProducts.FindAll(k => desktopApplications.IsApplicationInstalled(k.ServiceIdentifier, session.UserSid)).Select(m => m.ServiceName).ToList()
            };
            blockingProductsPayload.IsBlocked = blockingProductsPayload.Products.Any();
            return blockingProductsPayload;
        }

        private List<ServiceModel> GetListOfRelatedBlockingServices(Session session)
        {
            // Only the dictionary values are used, and they keep the dictionary's enumeration
            // order; a user with no service models gets an empty list.
            return serviceModelListStorage.GetServiceModelDictionary(session.UserSid).
                ToList().FindAll(p => p.Value.BlockLauncherUninstall).Select(m => m.Value).ToList();
        }

        #endregion
    }
}
