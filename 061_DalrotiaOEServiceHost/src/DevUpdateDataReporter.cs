/*
 * Builds device update data for the active session's user and dispatches it to the message broker
 * as a "DEV.UPDATE.DATA" request. SendOnlyOnce checks a flag in shared settings, sends, then sets
 * the flag. The reporter passes itself as the reply handler, so a "BACKEND.SEND_MESSAGE.ERROR"
 * reply clears the flag and the next SendOnlyOnce call sends again.
 */
using System.ComponentModel.Composition;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public interface IDevUpdateDataReporter
    {
        void Send();
        void SendOnlyOnce();
    }

    [Export(typeof(IDevUpdateDataReporter))]
    public class DevUpdateDataReporter : IDevUpdateDataReporter, IMessageHandler
    {
        private const string SettingsPropertyName = "DevUpdateDataSentAtStart";
        private readonly IMessageBroker messageBroker;
        private readonly IDeviceUpdateDataFactory deviceUpdateDataFactory;
        private readonly ISessionManager sessionManager;

        [ImportingConstructor]
        public DevUpdateDataReporter(IMessageBroker messageBroker, IDeviceUpdateDataFactory deviceUpdateDataFactory, ISessionManager sessionManager)
        {
            this.messageBroker = messageBroker;
            this.deviceUpdateDataFactory = deviceUpdateDataFactory;
            this.sessionManager = sessionManager;
        }

        public void Send()
        {
            var data = deviceUpdateDataFactory.CreateDeviceUpdateData(sessionManager.GetActiveSession().UserSid);
            var message = Message.CreateRequest("DEV.UPDATE.DATA", data);
            messageBroker.DispatchRequestAsync(message, sessionManager.GetActiveSession(), this);
        }

        public void SendOnlyOnce()
        {
            if (WasSentBefore())
            {
                return;
            }

            Send();
            // The flag is written only after Send returns, so an exception thrown by Send leaves
            // it unset.
            RememberThatItWasSent();
        }

        private bool WasSentBefore()
        {
            bool flag;
            // A missing or unparsable value, or one that parses to false, counts as not sent; only
            // a value that parses to true blocks a resend.
            return bool.TryParse(OeSharedSettingsAccessor.Instance.Get(SettingsPropertyName), out flag) && flag;
        }

        public void HandleMessage(string command, string message, Session session, MessageAcl messageAcl)
        {
            // Every other command is ignored, so the flag stays set.
            if (command.Equals("BACKEND.SEND_MESSAGE.ERROR"))
            {
                ResetThatItWasSent();
            }
        }

        private void RememberThatItWasSent()
        {
            OeSharedSettingsAccessor.Instance.Set(SettingsPropertyName, bool.TrueString);
        }

        private void ResetThatItWasSent()
        {
            // Null does not parse as a bool, so once it is read back WasSentBefore yields false.
            OeSharedSettingsAccessor.Instance.Set(SettingsPropertyName, null);
        }
    }
}
