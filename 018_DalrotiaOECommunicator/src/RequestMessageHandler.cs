/*
 * Lets a thread wait for a reply: Enable arms the handler with a prefix, IsResponse tests incoming
 * commands against it, and HandleMessage stores the reply, disarms the handler and wakes one
 * waiter.
 */
using System;
using System.Threading;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.Communicator
{
    internal class RequestMessageHandler : IMessageHandler
    {
        public RequestMessageHandler()
        {
            // AutoReset means each Set releases one waiting thread and then closes again.
            EventHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
        }

        public EventWaitHandle EventHandle { get; set; }
        public string Message { get; set; }
        public string Response { get; set; }
        public string ResponsePrefix { get; set; }

        public void HandleMessage(string response, string message, Session session, MessageAcl messageAcl)
        {
            Response = response;
            Message = message;
            // The handler is disarmed before Set, so the woken thread already sees it disabled.
            Disable();
            EventHandle.Set();
        }

        public void Disable()
        {
            ResponsePrefix = String.Empty;
        }

        public void Enable(string responsePrefix)
        {
            ResponsePrefix = responsePrefix;
        }

        public bool IsEnabled()
        {
            return !String.IsNullOrEmpty(ResponsePrefix);
        }

        public bool IsResponse(string responseCommand)
        {
            if (!IsEnabled())
            {
                return false;
            }

            // While enabled, any SERVER. command also counts as a response, whatever the prefix.
            return responseCommand.StartsWith("SERVER.") || responseCommand.StartsWith(ResponsePrefix);
        }
    }
}
