/*
 * Bridges license update requests arriving over the message broker to the license update queue,
 * and answers each request when its update finishes. The constructor subscribes to the queue's
 * finish event and registers the message descriptors and the SVC.LICENSE.UPDATE handler, so the
 * handler is live as soon as it is composed. Incoming messages become LicenseUpdateTask objects
 * that carry the original message; on completion that message supplies the request id for a
 * success or error response.
 */
using System;
using System.ComponentModel.Composition;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof(ILicenseUpdateHandler))]
    public class LicenseUpdateHandler : ILicenseUpdateHandler
    {
        private readonly IMessageBroker messageBroker;
        private readonly ILicenseUpdateQueue licenseUpdateQueue;

        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        [ImportingConstructor]
        public LicenseUpdateHandler(IMessageBroker messageBroker, ILicenseUpdateQueue licenseUpdateQueue)
        {
            this.messageBroker = messageBroker;
            this.licenseUpdateQueue = licenseUpdateQueue;

            this.licenseUpdateQueue.LicenseUpdateFinished += OnLicenseUpdateFinished;

            RegisterMessages();
        }

        public void HandleMessage(string command, string message, Session session, MessageAcl messageAcl)
        {
            var licenseUpdateMessage = MessageSerializer.DeSerializeMessage(command, message) as Message<LicenseUpdateMessage>;
            // Messages that fail to deserialize as a license update, or carry no parameters, are
            // logged and dropped without a reply.
            if (licenseUpdateMessage == null || licenseUpdateMessage.Parameters == null)
            {
                logger.Value.Error("Invalid License update message received.");
                return;
            }

            // The request message is passed along as the task's user data so
            // OnLicenseUpdateFinished can recover it later.
            var licenseUpdateTask = new LicenseUpdateTask(licenseUpdateMessage.Parameters, session, licenseUpdateMessage);
            licenseUpdateQueue.EnqueueLicenseUpdate(licenseUpdateTask);
        }

        private void RegisterMessages()
        {
            MessageSerializer.RegisterMessages(LicenseUpdateMessages.MessageDescriptors);
            messageBroker.RegisterMessageHandler(this, "SVC.LICENSE.UPDATE");
        }

        private void OnLicenseUpdateFinished(object sender, LicenseUpdateFinishedEventArgs licenseUpdateFinishedEventArgs)
        {
            var request = licenseUpdateFinishedEventArgs.LicenseUpdateTask.UserDefinedData as Message<LicenseUpdateMessage>;
            // Tasks whose user data is not a license update message get no response.
            if (request == null)
            {
                return;
            }

            var response = CreateResponse(request, licenseUpdateFinishedEventArgs);
            // The response is sent asynchronously with no completion callback.
            messageBroker.DispatchResponseAsync(response, null);
        }

        /// <summary>
        /// Any result other than Success produces the error response, whose error code is formatted
        /// with 'd' as a plain decimal string, e.g. 5 becomes '5'.
        /// </summary>
        private Message CreateResponse(Message<LicenseUpdateMessage> request, LicenseUpdateFinishedEventArgs result)
        {
            // if success
            if (result.LicenseUpdateResult == LicenseUpdateResult.Success)
            {
                return Message.CreateResponse(
                    request.Id,
                    "SVC.LICENSE.UPDATE.SUCCESS",
                    new LicenseUpdateSuccessMessage(result.ServiceIdentifier));
            }

            // if failure
            return Message.CreateResponse(
                request.Id,
                "SVC.LICENSE.UPDATE.ERROR",
                new LicenseUpdateErrorMessage(result.ServiceIdentifier, result.ErrorCode.ToString("d")));
        }
    }
}
