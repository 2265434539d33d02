/*
 * Handles "SYSTRAY.START" requests for the logged-on user. It refuses when no user SID is found or
 * a controlled systray already runs for that SID. Otherwise it checks and deserializes the
 * message, may append a /makeSystrayVisible switch, launches the systray through ISystrayLauncher
 * and records the process under the SID. Each outcome is answered with a serialized
 * "SYSTRAY.START.FAILED" or "SYSTRAY.START.SUCCESS" response sent to that SID.
 */
namespace Dalrotia.OE.ServiceHost
{
    using Dalrotia.OE.Communicator.Interface;
    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Interface;

    using System;
    using System.ComponentModel.Composition;

    [Export(typeof(ISystrayStartHandler))]
    public class SystrayStartHandler : ISystrayStartHandler, IMessageHandler
    {
        private readonly ICommunicator communicator;

        private readonly IDataStorage dataStorage;

        private readonly IControlledSystrayProcesses controlledSystrayProcesses;

        private readonly ISystrayLauncher systrayLauncher;

        /// <summary>
        /// Built anew on every read, so each reply gets a freshly serialized response.
        /// </summary>
        private string StartSystrayFailedMessage
        {
            get
            {
                return MessageSerializer.SerializeMessage(Message.CreateResponse("SYSTRAY.START.FAILED"));
            }
        }

        private string StartSystraySuccessMessage
        {
            get
            {
                return MessageSerializer.SerializeMessage(Message.CreateResponse("SYSTRAY.START.SUCCESS"));
            }
        }

        [ImportingConstructor]
        public SystrayStartHandler(ISystrayLauncher systrayLauncher, ICommunicator communicator, 
                                    IControlledSystrayProcesses controlledSystrayProcesses, IDataStorage dataStorage)
        {
            this.systrayLauncher = systrayLauncher;
            this.communicator = communicator;
            this.controlledSystrayProcesses = controlledSystrayProcesses;
            this.dataStorage = dataStorage;

            // The message type is registered with the serializer before the handler is registered,
            // so DeSerializeMessage can map the command to Message<SystrayStartMessageData> once
            // requests start arriving.
            MessageSerializer.RegisterMessage(new MessageDescriptor("SYSTRAY.START", typeof(Message<SystrayStartMessageData>)));
            this.communicator.RegisterMessageHandler(this, "SYSTRAY.START", null);
        }

        public void HandleMessage(string command, string message, MessageAcl messageAcl)
        {
            if (!command.Equals("SYSTRAY.START"))
            {
                return;
            }

            string sid = SessionUtils.GetLoggedOnUserSid();

            // A start request for a SID that already has a running controlled systray is answered
            // with failure.
            if (string.IsNullOrEmpty(sid) || this.controlledSystrayProcesses.IsRunningForUser(sid))
            {
                this.communicator.DispatchMessage("SYSTRAY.START.FAILED", this.StartSystrayFailedMessage, sid);
                return;
            }

            // The command inside the payload is checked as well; both the outer command and the
            // serialized command must be SYSTRAY.START.
            var commandName = MessageSerializer.DeSerializeCommand(message);

            if (commandName != "SYSTRAY.START")
            {
                this.communicator.DispatchMessage("SYSTRAY.START.FAILED", this.StartSystrayFailedMessage, sid);
                return;
            }

            // The cast gives null when the payload deserializes to another message type.
            var systrayStartMessage = MessageSerializer.DeSerializeMessage(commandName, message) as Message<SystrayStartMessageData>;

            if (systrayStartMessage == null || systrayStartMessage.Parameters == null)
            {
                this.communicator.DispatchMessage("SYSTRAY.START.FAILED", this.StartSystrayFailedMessage, sid);
                return;
            }

            // This changes the deserialized message in place, so an appended switch reaches the
            // launch below.
            this.AddSystrayVisibleCommandLineParameter(systrayStartMessage);

            // An exception from the launcher, such as a failed signature check, is not caught
            // here, so no response is sent in that case.
            var systrayProcess = this.systrayLauncher.LaunchInCurrentUserSession(systrayStartMessage.Parameters.Path, systrayStartMessage.Parameters.CommandLineParameters);

            if (systrayProcess == null)
            {
                this.communicator.DispatchMessage("SYSTRAY.START.FAILED", this.StartSystrayFailedMessage, sid);    
                return;
            }

            this.controlledSystrayProcesses.Add(systrayProcess, sid);
            this.communicator.DispatchMessage("SYSTRAY.START.SUCCESS", this.StartSystraySuccessMessage, sid);
        }

        private void AddSystrayVisibleCommandLineParameter(Message<SystrayStartMessageData> systrayStartMessage)
        {
            // The switch is added only while SetTrayIconVisible is empty or unset. Writing "false"
            // right away means the first start sends /makeSystrayVisible and later starts do not;
            // the write happens before the launch, so it stands even if the launch fails.
            if (this.ShouldAddSystrayVisibleParameter())
            {
                systrayStartMessage.Parameters.CommandLineParameters += " /makeSystrayVisible";
                this.dataStorage.SetUserProperty(SessionUtils.GetLoggedOnUserSid(), "SetTrayIconVisible", "false");
            }
        }

        private bool ShouldAddSystrayVisibleParameter()
        {
            string value = this.dataStorage.GetUserProperty(SessionUtils.GetLoggedOnUserSid(), "SetTrayIconVisible");

            return string.IsNullOrEmpty(value);
        }
    }
}
