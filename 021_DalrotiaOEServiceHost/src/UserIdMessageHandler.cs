/*
 * Exported through MEF as a service module, this handler registers with the communicator for the
 * user-ID request. It answers by dispatching a serialized response that carries an identifier.
 * Start, Stop and session changes do no work.
 */
using System.ComponentModel.Composition;
using System.ServiceProcess;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof(IServiceModule))]
    public class UserIdMessageHandler : IMessageHandler, IServiceModule
    {
        private readonly ICommunicator communicator;

        [ImportingConstructor]
        public UserIdMessageHandler(ICommunicator communicator)
        {
            this.communicator = communicator;
            this.communicator.RegisterMessageHandler(this, "USER.REQUEST_USER_ID", null);
        }

        public string Name
        {
            get { return "UserIdMessageHandler"; }
        }

        public void HandleMessage(string command, string message, MessageAcl messageAcl)
        {
            if (command == "USER.REQUEST_USER_ID")
            {
                var trackingIdStorage = new TrackingIdStorage(new RegistryAccess());
                // The tracking ID is loaded for the logged-on user's SID. If that lookup returns
                // null, the authenticator's user ID is sent instead.
                var trackingId = trackingIdStorage.LoadTrackingId(SessionUtils.GetLoggedOnUserSid()) ?? this.communicator.Authenticator.UserId;

                var parameters = new UserIdCommand(trackingId);
                var responseMessage = new Message<UserIdCommand>(new Message.MessageCommand("USER.SEND_USER_ID"), parameters);
                // The message is serialized before dispatch, so its command is passed separately
                // alongside the serialized text.
                this.communicator.DispatchMessage(
                    responseMessage.Command, MessageSerializer.SerializeMessage(responseMessage), null);
            }
        }

        /// <summary>
        /// Start and Stop hold no state and always report success, because registration already
        /// happened in the constructor.
        /// </summary>
        public bool Start()
        {
            return true;
        }

        public bool Stop()
        {
            return true;
        }

        public void OnSessionChange(int sessionId, SessionChangeReason reason)
        {
        }
    }
}
