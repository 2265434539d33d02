/*
 * Bridges one peer process to the local ACP message broker over two pipes: messages are read from
 * the server pipe held by the base listener, and everything sent goes out on a client pipe opened
 * to the pipe name the peer gives in its handshake. ProcessMessages must run the handshake first,
 * since it sets the remote host and opens the write pipe. It then asks the peer for its resources,
 * registers them with the broker so broker requests for them are forwarded here, subscribes the
 * peer to the broker's notifications, and loops dispatching requests, responses and notifications.
 * Responses to requests this listener made itself are matched by id in a handler map; all others
 * go back to the broker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.Acp.Endpoints.NamedPipe;
using INamedPipeAuthenticationService = Dalrotia.Acp.Endpoints.NamedPipe.INamedPipeAuthenticationService;
using Message = Dalrotia.Acp.Messages.Message;
using Notification = Dalrotia.Acp.Messages.Notification;
using Request = Dalrotia.Acp.Messages.Request;
using Response = Dalrotia.Acp.Messages.Response;

namespace Dalrotia.OE.WinCore
{
    public class AcpNamedPipeListener : NamedPipeListener, Dalrotia.Acp.Endpoints.IEndpoint
    {
        private readonly IAcpMessageBroker messageBroker;
        private readonly string endpointId;
        /// <summary>
        /// Write side of the connection, opened during the handshake; it is null before that and
        /// after Close, and WriteToStream then throws ObjectDisposedException.
        /// </summary>
        private NamedPipeClientStream namedPipeClient;
        /// <summary>
        /// Handlers for requests this listener sent itself, keyed by request id; an entry lives
        /// from SendRequest until its response arrives, and a response whose id is not here is
        /// taken as the answer to a request the broker forwarded.
        /// </summary>
        private readonly Dictionary<string, ResponseHandler> requestResponseMap = new Dictionary<string, ResponseHandler>();
        private string remoteHost;
        /// <summary>
        /// Locations the peer reported in its /resources answer; they are stripped from the
        /// broker's /resources answers sent back to that peer, so it does not see its own resources
        /// listed.
        /// </summary>
        private readonly List<ResourceLocation> resourceLocations = new List<ResourceLocation>();
        private readonly object writeLock = new object();
        private string subscription;

        public AcpNamedPipeListener(NamedPipeServerStream pipeServerStream, INamedPipeAuthenticationService authenticationService, INamedPipeAuthTokenExtractor namedPipeAuthTokenExtractor, IAcpMessageBroker messageBroker) : base(pipeServerStream, authenticationService, namedPipeAuthTokenExtractor)
        {
            this.messageBroker = messageBroker;
            endpointId = UniqueIdProvider.Get();
        }

        public string RemoteHost => remoteHost;

        public override void Close()
        {
            // The base is closed first; nulling the client afterwards makes later writes, such as
            // broker notifications, fail with ObjectDisposedException, which SendNotification
            // catches.
            base.Close();
            if (namedPipeClient != null)
            {
                namedPipeClient.Close();
                namedPipeClient = null;
            }
        }

        protected override void ProcessMessages()
        {
            // Order matters: the handshake sets remoteHost and opens namedPipeClient, and the
            // resource request below needs both, for its address and to be written.
            DoHandshake();
            // Only sends the request; its answer is read and handled by the loop below, through
            // the handler map.
            RegisterRemoteResources();
            // The broker's own notifications (of its host's resources) go to the peer, whose broker hands them to its subscribers.
            subscription = messageBroker.CreateSubscription(new ResourceLocation(messageBroker.HostName, "/"), SendNotification);
            try
            {
                // Ends when the base reports closing, or when reading throws, for example the
                // IOException for a closed pipe.
                while (!Closing)
                {
                    var jsonText = ReadFromStream();
                    var acpMessage = AcpMessageSerializer.Instance.DeserializeFromJson(jsonText);
                    ProcessMessage(acpMessage);
                }
            }
            finally
            {
                // Runs on any exit from the loop, so the broker stops handing this peer's
                // notifications to a pipe that is gone.
                UnregisterResources();
            }
        }

        private void UnregisterResources()
        {
            messageBroker.RemoveSubscription(subscription);
        }

        private void DoHandshake()
        {
            var handshakeRequest = ReadHandshakeRequest();
            remoteHost = handshakeRequest.Payload.Data.Attributes.Host;
            // Answered with status Created and this endpoint's id, but written only after the
            // return pipe is connected, since writes have no other way to reach the peer.
            var handshakeResponse = Response.Create<string>(handshakeRequest.Id, HttpStatusCode.Created, null, endpointId, "endpoints");
            var namedPipeName = RemovePipePrefix(handshakeRequest.PayloadDataAttributes.NamedPipeName);
            Logger.Value.Debug("Connecting to " + namedPipeName);
            namedPipeClient = new NamedPipeClientStream(namedPipeName);
            // Connect without a timeout blocks until the peer's pipe server accepts.
            namedPipeClient.Connect();
            Logger.Value.Debug("Conntected.");
            WriteToStream(AcpMessageSerializer.Instance.SerializeToJson(handshakeResponse));
        }

        private string RemovePipePrefix(string pipeName)
        {
            // Example: \\.\pipe\acp-1 becomes acp-1; a bare name passes through unchanged.
            if (pipeName.StartsWith(@"\\.\pipe\"))
            {
                pipeName = pipeName.Substring(@"\\.\pipe\".Length);
            }
            return pipeName;
        }


        private void RegisterRemoteResources()
        {
            var request = Request.Create(UniqueIdProvider.Get(), "GET", remoteHost, "/resources");
            SendRequest(request, delegate(Response response)
            {
                var collectionResponse = CollectionResponse<ResourceLocation>.ConvertFrom(response);
                resourceLocations.AddRange(collectionResponse.Payload.Data.Select(s => s.Attributes));
                // SendRequest without a handler is passed, so broker requests for these resources
                // are written to the peer as they are, and their answers, not being in the handler
                // map, return to the broker through HandleResponse.
                messageBroker.RegisterResource(collectionResponse.Payload.Data.Select(s => s.Attributes), SendRequest);
            });
        }

        private Dalrotia.Acp.Messages.JsonApi.Request<HandshakeRequestData> ReadHandshakeRequest()
        {
            var jsonText = ReadFromStream();
            var message = AcpMessageSerializer.Instance.DeserializeFromJson(jsonText);

            // Either failure throws before the try in ProcessMessages, so no pipe is opened and no
            // subscription is made.
            if (message == null)
                throw new Exception("Unable to deserialize handshake message: " + jsonText);

            var handshakeRequest = new Dalrotia.Acp.Messages.JsonApi.Request<HandshakeRequestData>(message);

            if (handshakeRequest.PayloadDataAttributes == null)
                throw new Exception("Unable to deserialize handshake message payload: " + jsonText);

            return handshakeRequest;
        }

        private void ProcessMessage(Message acpMessage)
        {
            if (acpMessage == null)
                return;
            if (acpMessage.IsRequest())
            {
                // Only GET /resources is intercepted, so its answer can drop the peer's own
                // resources; every other request's answer goes to the peer unchanged.
                if (acpMessage.Path == "/resources" && acpMessage.Verb == "GET")
                {
                    messageBroker.HandleRequest(new Request(acpMessage), InterceptGetResourcesResponse);
                }
                else
                {
                    messageBroker.HandleRequest(new Request(acpMessage), SendResponse);
                }
            }
            else if (acpMessage.IsResponse())
            {
                if (IsOwnRequest(acpMessage.Id))
                {
                    HandleOwnResponse(acpMessage);
                }
                else
                {
                    messageBroker.HandleResponse(new Response(acpMessage));
                }
            }
            else if (acpMessage.IsNotification())
            {
                messageBroker.DispatchNotification(new Notification(acpMessage));
            }
        }

        private bool IsOwnRequest(string id)
        {
            return requestResponseMap.ContainsKey(id);
        }

        private void HandleOwnResponse(Message acpMessage)
        {
            // HandleOwnResponse is only reached after IsOwnRequest found the id, so the indexer
            // finds it; the handler runs before the entry is removed.
            requestResponseMap[acpMessage.Id](new Response(acpMessage));
            requestResponseMap.Remove(acpMessage.Id);
        }

        // The broker answers /resources as a collection (as RegisterRemoteResources reads it), so it is read as one here.
        private void InterceptGetResourcesResponse(Response brokerResponse)
        {
            var response = CollectionResponse<ResourceLocation>.ConvertFrom(brokerResponse);
            RemoveOwnResourceLocations(response);
            SendResponse(response);
        }

        private void RemoveOwnResourceLocations(CollectionResponse<ResourceLocation> response)
        {
            resourceLocations.ForEach(delegate(ResourceLocation resourceLocation)
            {
                // Removes at most the first entry equal to each stored location.
                response.Payload.Data.Remove(response.Payload.Data.Find(r => resourceLocation.Equals(r.Attributes)));
            });
        }

        private void SendResponse(Response responseMessage)
        {
            WriteToStream(AcpMessageSerializer.Instance.SerializeToJson(responseMessage));
        }

        private void SendNotification(Notification notification)
        {
            // A peer whose pipe has just closed misses the notification; the dispatching thread and the other subscribers go on.
            try
            {
                WriteToStream(AcpMessageSerializer.Instance.SerializeToJson(notification));
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                Logger.Value.Debug("Notification not sent, the pipe is closed: " + e.Message);
            }
        }

        private void SendRequest(Request request)
        {
            WriteToStream(AcpMessageSerializer.Instance.SerializeToJson(request));
        }

        private void SendRequest(Request request, ResponseHandler responseHandler)
        {
            // Registered before writing, so a response cannot arrive ahead of its handler; a
            // repeated id replaces the earlier handler.
            requestResponseMap[request.Id] = responseHandler;
            WriteToStream(AcpMessageSerializer.Instance.SerializeToJson(request));
        }

        private void WriteToStream(string message)
        {
            Logger.Value.Debug("Send: " + message);
            // The ACP pipe frames each message (pipes on Linux are byte streams), as the ACP endpoint of the peer does.
            // Notifications are written from the dispatching thread, beside this listener's own answers.
            lock (writeLock)
            {
                PipeStreamExtensions.WriteText(namedPipeClient ?? throw new ObjectDisposedException("namedPipeClient"), message, MaxBufferSize);
            }
        }

        private string ReadFromStream()
        {
            // A closed pipe reads as null here (Mono), where Windows throws: ends the loop the same way.
            var jsonMessage  = PipeStreamExtensions.ReadText(PipeServerStream, MaxBufferSize) ?? throw new IOException("Pipe closed");
            Logger.Value.Debug("Receive: " + jsonMessage);
            return jsonMessage;
        }
    }
}
