/*
 * Relays a clean-installation signal from the communicator connection to local listeners. The
 * constructor sends every received message command to HandleMessage. It also subscribes to the
 * clean-installation command now and again on each later connection, because subscribing is
 * skipped while disconnected. QueryAsync sends a query message, or waits for the next connection
 * if there is none yet. A received command equal to the subscribed one raises OnAfterInstallation.
 */
using System;
using System.Threading;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.Systray
{
    public class AfterInstallationStatusProvider : IAfterInstallationStatusProvider
    {
        private readonly ICommunicatorClientProxy communicatorClientProxy;
        private EventHandler onAfterInstallation;

        public AfterInstallationStatusProvider(ICommunicatorClientProxy communicatorClientProxy)
        {
            this.communicatorClientProxy = communicatorClientProxy;
            // Attached before subscribing, so a matching message that arrives right after the
            // subscription already has a handler.
            this.communicatorClientProxy.MessageReceived += (sender, args) => HandleMessage(args.Message.Command);
            this.SubscribeForMessage();
            // Needed because the call above does nothing when the proxy is not yet connected.
            this.communicatorClientProxy.ConnectedToCommunicator += (sender, args) => this.SubscribeForMessage();
        }

        public event EventHandler OnAfterInstallation
        {
            // Lock-free add: CompareExchange writes the combined delegate only if the field still
            // holds prevHandler. If another thread changed it in between, the returned value
            // differs and the loop combines again onto the newer list.
            add
            {
                EventHandler eventHandler = this.onAfterInstallation;
                EventHandler prevHandler;
                do
                {
                    prevHandler = eventHandler;
                    EventHandler newHandler = (EventHandler) Delegate.Combine(prevHandler, value);
                    eventHandler = Interlocked.CompareExchange(ref this.onAfterInstallation, newHandler, prevHandler);
                } while (eventHandler != prevHandler);
            }
            remove
            {
                EventHandler eventHandler = this.onAfterInstallation;
                EventHandler prevHandler;
                do
                {
                    prevHandler = eventHandler;
                    EventHandler newHandler = (EventHandler) Delegate.Remove(prevHandler, value);
                    eventHandler = Interlocked.CompareExchange(ref this.onAfterInstallation, newHandler, prevHandler);
                } while (eventHandler != prevHandler);
            }
        }

        public void QueryAsync()
        {
            if (communicatorClientProxy.IsConnectedToCommunicator)
            {
                this.DispatchCleanInstallationMessage();
            }
            else
            {
                // This handler is never detached, so it dispatches the query on every later
                // connection event.
                this.communicatorClientProxy.ConnectedToCommunicator += (sender, args) => this.DispatchCleanInstallationMessage();
            }
        }

        private void SubscribeForMessage()
        {
            if (this.communicatorClientProxy.IsConnectedToCommunicator)
            {
                this.communicatorClientProxy.SubscribeForMessage("DEV.CLEAN_INSTALLATION.TRUE");
            }
        }

        private void HandleMessage(string command)
        {
            if (command == "DEV.CLEAN_INSTALLATION.TRUE")
            {
                this.InvokeOnAfterInstallationEvent();
            }
        }

        private void DispatchCleanInstallationMessage()
        {
            // Checked again because this also runs from connection events.
            if (this.communicatorClientProxy.IsConnectedToCommunicator)
            {
                Message message = new Message(new Message.MessageCommand("DEV.CLEAN_INSTALLATION.QUERY"));
                this.communicatorClientProxy.DispatchMessage(message, null);
            }
        }

        private void InvokeOnAfterInstallationEvent()
        {
            this.onAfterInstallation.SafeInvoke(this, EventArgs.Empty);
        }
    }
}
