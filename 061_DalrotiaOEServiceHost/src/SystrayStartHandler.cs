/*
 * Handles the SYSTRAY.START broker command by launching a tray process in the requested Windows
 * session and answering with a success or failure response that carries the request's id. The
 * constructor registers the message type with the serializer and this handler with the broker,
 * which is what routes the command to HandleMessage. The start path checks the session, resolves
 * its user SID, refuses when a controlled process already runs for that user, adds a one-time
 * visibility switch, launches, and records the new process against the SID.
 */
using System;
using System.ComponentModel.Composition;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using ServiceStack.Text;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof(ISystrayStartHandler))]
    public class SystrayStartHandler : ISystrayStartHandler, IMessageHandler
    {
        private readonly ISystrayLauncher systrayLauncher;
        private readonly IMessageBroker messageBroker;
        private readonly IControlledProcesses controlledProcesses;
        private readonly IDataStorage dataStorage;
        private readonly ISessionHelper sessionHelper;

        [ImportingConstructor]
        public SystrayStartHandler(ISystrayLauncher systrayLauncher, IMessageBroker messageBroker, IControlledProcesses controlledProcesses, IDataStorage dataStorage, ISessionHelper sessionHelper)
        {
            this.systrayLauncher = systrayLauncher;
            this.messageBroker = messageBroker;
            this.controlledProcesses = controlledProcesses;
            this.dataStorage = dataStorage;
            this.sessionHelper = sessionHelper;
            // Maps the command to Message<SystrayStartMessageData>, so the typed deserialization
            // in HandleMessage can produce the parameters.
            MessageSerializer.RegisterMessage(new MessageDescriptor("SYSTRAY.START",
                                                                    typeof(Message<SystrayStartMessageData>)));
            this.messageBroker.RegisterMessageHandler(this, "SYSTRAY.START");
        }

        private Message GetStartSystrayFailedMessage(string messageId)
        {
            return Message.CreateResponse(messageId, "SYSTRAY.START.FAILED");
        }

        private Message GetStartSystraySuccessMessage(string messageId)
        {
            return Message.CreateResponse(messageId, "SYSTRAY.START.SUCCESS");
        }

        public void HandleMessage(string command, string message, Session session, MessageAcl messageAcl)
        {
            if (!command.Equals("SYSTRAY.START"))
                return;

            // The id is taken from a plain Message parse first, so every failure response,
            // including one for a mismatched command, still answers the original request.
            var responseId = JsonSerializer.DeserializeFromString<Message>(message).Id;
            var messageCommand = MessageSerializer.DeSerializeCommand(message);
            // The command is checked again from the body itself; a body whose command differs from
            // the routed one gets a failure response.
            if (messageCommand != "SYSTRAY.START")
            {
                messageBroker.DispatchResponseAsync(GetStartSystrayFailedMessage(responseId), session);
                return;
            }

            var startMessage = MessageSerializer.DeSerializeMessage(messageCommand, message) as Message<SystrayStartMessageData>;
            if (startMessage?.Parameters == null)
            {
                messageBroker.DispatchResponseAsync(GetStartSystrayFailedMessage(responseId), session);
                return;
            }

            if (TryStartSystray(startMessage.Parameters))
                messageBroker.DispatchResponseAsync(GetStartSystraySuccessMessage(responseId), session);
            else
                messageBroker.DispatchResponseAsync(GetStartSystrayFailedMessage(responseId), session);
        }

        private bool TryStartSystray(SystrayStartMessageData messageData)
        {
            // Session id 0, the services session, is refused outright, as is a session with no
            // resolvable user SID.
            if (messageData.SessionId == 0)
                return false;

            var userSid = sessionHelper.GetUserSidBySessionId(messageData.SessionId);
            if (string.IsNullOrEmpty(userSid))
                return false;

            // At most one tracked tray process per user: one already running counts as a failure,
            // not a success.
            if (controlledProcesses.IsRunningForUser(userSid))
                return false;

            AddSystrayVisibleCommandLineParameter(messageData, userSid);
            var systrayProcess = systrayLauncher.LaunchInUserSession(messageData.Path, messageData.CommandLineParameters, messageData.SessionId);
            if (systrayProcess == null)
                return false;
            controlledProcesses.Add(systrayProcess, userSid);
            return true;
        }

        private void AddSystrayVisibleCommandLineParameter(SystrayStartMessageData messageData, string userSid)
        {
            // The switch is added only while the user property is empty, and writing "false" then
            // fills it, so only the first launch per user gets it. E.g. property unset: parameters
            // "x" become "x /makeSystrayVisible" and the property becomes "false"; the next launch
            // sees "false" and leaves the parameters as they are.
            if (ShouldAddSystrayVisibleParameter(userSid))
            {
                messageData.CommandLineParameters += " /makeSystrayVisible";
                dataStorage.SetUserProperty(userSid, "SysTrayIconSetToAlwaysVisible", "false");
            }
        }

        private bool ShouldAddSystrayVisibleParameter(string userSid)
        {
            return string.IsNullOrEmpty(dataStorage.GetUserProperty(userSid, "SysTrayIconSetToAlwaysVisible"));
        }
    }
}
