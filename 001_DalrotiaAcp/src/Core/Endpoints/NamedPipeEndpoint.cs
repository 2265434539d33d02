/*
 * Represents one connected peer. Outgoing messages go through the output pipe given at
 * construction, while the input pipe and the handshake result arrive later through Open, which
 * also releases anyone waiting on HandshakeDone. Every typed Send ends in one private Send that
 * serializes the message to JSON and writes it, and a failed write closes the endpoint. Close
 * takes effect once: it marks the endpoint closed under the lock that guards the close callbacks,
 * releases HandshakeDone so no waiter stays blocked on a dead link, then runs the callbacks and
 * disposes both pipes.
 */
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Threading;
using Dalrotia.Acp.Messages;

namespace Dalrotia.Acp.Endpoints
{
    /// <summary>Sends ACP messages to one peer.</summary>
    public interface IMessageSender
    {
        void Send(Request request);

        void Send(Response response);

        void Send(Notification notification);
    }
}

namespace Dalrotia.Acp.Endpoints.NamedPipe
{
    /// <summary>One peer linked over two pipes: the one written here and the one read by the adapter.</summary>
    public class NamedPipeEndpoint : IEndpoint, IMessageSender
    {
        private readonly PipeStream output;
        private readonly List<Action> closeActions = new List<Action>();
        private PipeStream input;

        public NamedPipeEndpoint(string remoteHost, PipeStream output)
        {
            RemoteHost = remoteHost;
            this.output = output;
            HandshakeDone = new ManualResetEvent(false);
        }

        public string RemoteHost { get; private set; }

        public ManualResetEvent HandshakeDone { get; private set; }

        public bool IsOpen { get; private set; }

        public bool IsClosed { get; private set; }

        /// <summary>
        /// When accepted is false, the input pipe is still kept and HandshakeDone is still set, but
        /// IsOpen stays false, so waiters must check IsOpen after the wait.
        /// </summary>
        public void Open(PipeStream input, bool accepted)
        {
            this.input = input;
            IsOpen = accepted;
            HandshakeDone.Set();
        }

        public void Send(Request request)
        {
            Send((Message)request);
        }

        public void Send(Response response)
        {
            Send((Message)response);
        }

        public void Send(Notification notification)
        {
            Send((Message)notification);
        }

        /// <summary>Runs when the link closes, e.g. to unregister what was registered for this peer.</summary>
        public void OnClose(Action action)
        {
            lock (closeActions)
            {
                closeActions.Add(action);
            }
        }

        public void Close()
        {
            List<Action> actions;
            lock (closeActions)
            {
                // A second Close returns here, so the callbacks run and the pipes are disposed
                // only once.
                if (IsClosed) return;
                IsClosed = true;
                IsOpen = false;
                // The callbacks are copied inside the lock and run outside it, so other threads
                // are not held while they run and the list is not changed while it is enumerated.
                actions = new List<Action>(closeActions);
            }

            HandshakeDone.Set();
            actions.ForEach(a => a());
            output.Dispose();
            input?.Dispose();
        }

        private void Send(Message message)
        {
            // Messages sent after Close are dropped without notice. A failed write ends the link
            // through Close instead of throwing to the caller.
            if (IsClosed) return;
            try
            {
                output.WriteText(AcpMessageSerializer.Instance.SerializeToJson(message));
            }
            catch (Exception)
            {
                Close();
            }
        }
    }
}
