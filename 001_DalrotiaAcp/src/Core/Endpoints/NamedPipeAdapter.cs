using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Net;
using System.Threading;
using Dalrotia.Acp.Endpoints.NamedPipe.Monitor;
using Dalrotia.Acp.Messages;

namespace Dalrotia.Acp.Endpoints.NamedPipe
{
    /// <summary>
    /// Joins the local broker to peers over named pipes. Connect opens the link to a peer's pipe
    /// and sends the handshake (own host and pipe name); the peer connects back to this process's
    /// pipe and answers 201. Then each side asks the other for GET /resources and registers those
    /// resources locally, so requests for them travel over the pipe; the peers' notifications are
    /// passed on too.
    /// </summary>
    public class NamedPipeAdapter : INamedPipeAdapter, IDisposable
    {
        private const int ConnectTimeoutMilliseconds = 5000;
        private static readonly TimeSpan HandshakeTimeout = TimeSpan.FromSeconds(10);

        private readonly DuplexNamedPipeChannel channel;
        private readonly HandshakeProcessor handshakeProcessor;
        private readonly RemoteMessageProcessor remoteMessageProcessor;
        private readonly IEndpointRepository endpointRepository;
        private readonly string hostName;
        private readonly Dictionary<string, NamedPipeEndpoint> handshakesInProgress = new Dictionary<string, NamedPipeEndpoint>();
        private NamedPipeEndpoint connectedEndpoint;
        private string remoteHost;
        private string remotePipeName;

        public NamedPipeAdapter(DuplexNamedPipeChannel channel, HandshakeProcessor handshakeProcessor, RemoteMessageProcessor remoteMessageProcessor, IEndpointRepository endpointRepository, string hostName)
        {
            this.channel = channel;
            this.handshakeProcessor = handshakeProcessor;
            this.remoteMessageProcessor = remoteMessageProcessor;
            this.endpointRepository = endpointRepository;
            this.hostName = hostName;
        }

        public NamedPipeAdapter(DuplexNamedPipeChannel channel, HandshakeProcessor handshakeProcessor, RemoteMessageProcessor remoteMessageProcessor, IEndpointRepository endpointRepository, NamedPipeAvailabilityMonitorFactory availabilityMonitorFactory, string hostName, bool monitorAvailability)
            : this(channel, handshakeProcessor, remoteMessageProcessor, endpointRepository, hostName)
        {
        }

        public NamedPipeConnectionState ConnectionState
        {
            get
            {
                var endpoint = connectedEndpoint;
                return endpoint == null || endpoint.IsClosed ? NamedPipeConnectionState.Closed : endpoint.IsOpen ? NamedPipeConnectionState.Connected : NamedPipeConnectionState.Connecting;
            }
        }

        /// <summary>Leaves the adapter Closed (to be reconnected) when the peer's pipe or its handshake answer does not come in time.</summary>
        public void Connect(string remoteHost, string pipeName)
        {
            this.remoteHost = remoteHost;
            remotePipeName = pipeName;
            PipeStream output;
            try
            {
                output = channel.ConnectTo(pipeName, ConnectTimeoutMilliseconds);
            }
            catch (TimeoutException)
            {
                return;
            }

            var endpoint = new NamedPipeEndpoint(remoteHost, output);
            connectedEndpoint = endpoint;
            var handshake = handshakeProcessor.CreateHandshakeRequest(remoteHost, hostName, channel.PipeName);
            lock (handshakesInProgress)
            {
                handshakesInProgress[handshake.Id] = endpoint;
            }

            endpoint.Send(handshake);
            if (!endpoint.HandshakeDone.WaitOne(HandshakeTimeout) || !endpoint.IsOpen)
            {
                endpoint.Close();
                return;
            }

            endpointRepository?.Add(endpoint);
            remoteMessageProcessor.Initialize(remoteHost, endpoint);
        }

        public void Reconnect()
        {
            connectedEndpoint?.Close();
            Connect(remoteHost, remotePipeName);
        }

        public void Dispose()
        {
            connectedEndpoint?.Close();
        }

        /// <summary>
        /// Runs on its own thread for each connection a peer opened to this process's pipe: the first
        /// message is either a peer's handshake (this side then connects back) or the answer to this
        /// side's handshake; everything after it goes to the message processor.
        /// </summary>
        internal void HandleIncomingConnection(PipeStream input)
        {
            NamedPipeEndpoint endpoint = null;
            try
            {
                var first = AcpMessageSerializer.Instance.DeserializeFromJson(input.ReadText());
                if (first == null)
                {
                    return;
                }

                if (first.IsResponse())
                {
                    lock (handshakesInProgress)
                    {
                        handshakesInProgress.TryGetValue(first.Id, out endpoint);
                        handshakesInProgress.Remove(first.Id);
                    }

                    if (endpoint == null) return;
                    endpoint.Open(input, first.StatusCode == HttpStatusCode.Created);
                }
                else
                {
                    var peer = handshakeProcessor.ReadHandshakeRequest(first);
                    if (peer == null) return;
                    endpoint = new NamedPipeEndpoint(peer.Host, channel.ConnectTo(peer.NamedPipeName, ConnectTimeoutMilliseconds));
                    endpoint.Open(input, true);
                    endpoint.Send(handshakeProcessor.CreateHandshakeResponse(first.Id, Guid.NewGuid().ToString()));
                    endpointRepository?.Add(endpoint);
                    ThreadPool.QueueUserWorkItem(_ => remoteMessageProcessor.Initialize(peer.Host, endpoint));
                }

                string text;
                while ((text = input.ReadText()) != null)
                {
                    remoteMessageProcessor.ProcessMessage(AcpMessageSerializer.Instance.DeserializeFromJson(text), endpoint);
                }
            }
            catch (Exception)
            {
                // A broken pipe ends this link like a closed one.
            }
            finally
            {
                input.Dispose();
                if (endpoint != null)
                {
                    endpoint.Close();
                    endpointRepository?.Remove(endpoint);
                }
            }
        }
    }
}
