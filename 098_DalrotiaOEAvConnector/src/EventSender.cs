/*
 * Sends a batch of events to the backend as one EVENT.NEW request on the active session, each
 * event converted to a ServiceEvent. The handler is called once: true only when the reply command
 * is EVENT.NEW.SUCCESS, false on any other reply or when the timeout elapses first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Dalrotia.OE.AvConnector.Extensions;
using Dalrotia.OE.AvConnector.Interface;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.AvConnector
{
    [Export(typeof(IEventSender))]
    public class EventSender : IEventSender
    {
        private readonly IMessageBroker messageBroker;
        private readonly ISessionManager sessionManager;

        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(10);

        [ImportingConstructor]
        public EventSender(IMessageBroker messageBroker, ISessionManager sessionManager)
        {
            this.messageBroker = messageBroker;
            this.sessionManager = sessionManager;
        }

        public void SendAsync (IList<WinAvEvent> events, SendResultHandler resultHandler)
        {
            var serviceEvents = events.Select(e => e.ToServiceEvent());
            Message request = Message.CreateRequest("EVENT.NEW", serviceEvents);

            OneShotTimer timeoutTimer = new OneShotTimer();
            timeoutTimer.Elapsed += (sender, args) =>
            {
                SendResultHandler timeoutHandler = resultHandler;
                // Nulling the handler lets only the first of timeout and reply report; a reply
                // arriving after the timeout is ignored.
                resultHandler = null;
                timeoutHandler?.Invoke(false);
                timeoutTimer.Stop();
            };
            timeoutTimer.Start(Timeout);

            CallbackMessageHandler callback = new CallbackMessageHandler((message, session, messageAcl) =>
            {
                SendResultHandler callbackHandler = resultHandler;
                resultHandler = null;
                // Stops the timer so it cannot report false after this reply.
                timeoutTimer.Stop();
                callbackHandler?.Invoke(message.Command == "EVENT.NEW.SUCCESS");
            });
            
            messageBroker.DispatchRequestAsync(request, sessionManager.GetActiveSession(), callback);
        }
    }
}
