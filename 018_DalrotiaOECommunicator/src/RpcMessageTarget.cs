/*
 * Sends RPC messages over a secure websocket connection and routes the messages that come back.
 * Each incoming message is patched and deserialized. Replies that the request handler recognizes
 * go to that handler, and all other messages are raised through MessageReceived. ExecuteRequest
 * runs one request at a time: it arms the handler, sends, and waits on the handler's event handle.
 * On a send failure, timeout or exception it returns a CONN.FAILED message. SendMessage adds the
 * access token to a raw message and sends it without waiting for a reply.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Threading;
using System.Timers;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using WebSocket4Net;

namespace Dalrotia.OE.Communicator
{
    [Export(typeof(IRpcMessageTarget))]
    public class RpcMessageTarget : IRpcMessageTarget
    {
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        private readonly Dalrotia.OE.Communicator.Interface.ISecureConnection secureConnection;
        /// <summary>
        /// Shared by ExecuteRequest and the receive callback; it holds the pending request, the
        /// response and the wait handle.
        /// </summary>
        private readonly ExecuteRequestMessageHandler executeRequestMessageHandler = new ExecuteRequestMessageHandler();
        /// <summary>
        /// Serializes ExecuteRequest calls, so only one request at a time is armed on the shared
        /// handler.
        /// </summary>
        private readonly object executeRequestLock = new object();
        private readonly ITokenProvider tokenProvider;

        [ImportingConstructor]
        public RpcMessageTarget(Interface.ISecureConnection secureConnection, ITokenProvider tokenProvider)
        {
            this.secureConnection = secureConnection;
            this.tokenProvider = tokenProvider;
            // Subscribed in the constructor, so incoming messages are routed as soon as the object
            // exists.
            this.secureConnection.RpcMessageReceived += OnRpcMessageReceived;
        }

        public event EventHandler<SecureConnectionMessageReceivedEventArgs> MessageReceived;

        private void OnRpcMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            string normalizedMessage = MessageSerializer.PatchIncomingMessage(e.Message);
            Message message = MessageSerializer.DeSerializeMessage(normalizedMessage);

            if (executeRequestMessageHandler.IsResponse(message))
            {
                // Runs on the thread pool, so the receive callback returns without running the
                // handler; ExecuteRequest is waiting on this handler's EventHandle.
                ThreadPool.QueueUserWorkItem(o => this.executeRequestMessageHandler.HandleMessage(message.Command, normalizedMessage, null, MessageAcl.Disabled));
            }
            else
            {
                this.MessageReceived.SafeInvoke(this, new SecureConnectionMessageReceivedEventArgs { Message = normalizedMessage, Command = message.Command });
            }
        }

        /// <summary>
        /// RPC call over websocket.
        /// </summary>
        /// <param name="msg">OE request message; should not be null</param>
        /// <returns>Received web socket response</returns>
        public Message ExecuteRequest(Message msg)
        {
            lock (executeRequestLock)
            {
                // Armed before the message is sent. The finally block disables it on every exit
                // path, including early returns and exceptions.
                executeRequestMessageHandler.Enable(msg);
                try
                {
                    string oauthAccessToken = tokenProvider.OauthAccessToken;
                    string serializedMessage = MessageSerializer.SerializeMessage(msg);
                    string finalMessage = MessageSerializer.PatchOutgoingMessage(serializedMessage, oauthAccessToken);
                    // The token is shortened before logging, so the full token is not written to
                    // the log.
                    logger.Value.Debug("Execute RPC message: " + GetMessageToLog(finalMessage, oauthAccessToken));
                    

                    SendMessageResult sendMessageResult = secureConnection.SendMessage(finalMessage);

                    if (sendMessageResult.Success == false)
                    {
                        logger.Value.Debug("ExecuteRequest SecureConnection failed to send message: {0}, Reason: {1}.", GetMessageToLog(finalMessage, oauthAccessToken), sendMessageResult.ErrorMessage);
                        // Failures are returned as a CONN.FAILED message carrying an
                        // AuthenticationResponse rather than thrown, so callers must check the
                        // command.
                        return Message.CreateRequest("CONN.FAILED", new AuthenticationResponse(AuthenticationResult.CommunicationError));
                    }

                    // WaitOne returns false when the timeout passes without the handler being
                    // signaled.
                    if (!executeRequestMessageHandler.EventHandle.WaitOne((int)CommunicationTimeouts.ExecuteRequestRequestTimeoutMs, false))
                    {
                        logger.Value.Debug("Timeout during ExecuteRequest");
                        return Message.CreateRequest("CONN.FAILED", new AuthenticationResponse(AuthenticationResult.Timeout));
                    }
                }
                catch (Exception e)
                {
                    logger.Value.Error(e, "ExecuteRequest failed.");
                    return Message.CreateRequest("CONN.FAILED", new AuthenticationResponse(AuthenticationResult.CommunicationError));
                }
                finally
                {
                    executeRequestMessageHandler.Disable();
                }

                // Reached only when the wait succeeded. It reads the stored response after
                // Disable, still inside the lock.
                return MessageSerializer.DeSerializeMessage(executeRequestMessageHandler.Response, executeRequestMessageHandler.Message);
            }
        }


        /// <summary>
        /// Takes no lock and does not wait for a reply, so it can run alongside ExecuteRequest.
        /// </summary>
        public SendMessageResult SendMessage(MessageInformation msg)
        {
            string oauthAccessToken = tokenProvider.OauthAccessToken;
            string finalMessage = MessageSerializer.PatchOutgoingMessage(msg.RawMessage, oauthAccessToken);
            logger.Value.Debug("RPC message sent: "  + GetMessageToLog(finalMessage, oauthAccessToken));

            return this.secureConnection.SendMessage(finalMessage);
        }

        /// <summary>
        /// Example: with token "abcdefgh", every occurrence in the message becomes "...defgh". A
        /// token that is null, empty or five characters or shorter leaves the message unchanged.
        /// </summary>
        private string GetMessageToLog(string message, string oauthToken)
        {
            const int TOKEN_DISPLAY_LENGTH = 5;
            if (string.IsNullOrEmpty(oauthToken) || oauthToken.Length <= TOKEN_DISPLAY_LENGTH)
            {
                return message;
            }

            return message.Replace(oauthToken, "..." + oauthToken.Substring(oauthToken.Length - TOKEN_DISPLAY_LENGTH));
        }
    }
}
