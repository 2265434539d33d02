using System;
using System.ComponentModel.Composition.Hosting;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.Threading;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Implementation of the <see cref="IClientMessageInspector"/>.
    /// Used to authenticate the client when information is sent to server.
    /// </summary>
    public class WcfClientAuthInterceptor : IClientMessageInspector, IDisposable
    {
        /// <summary>
        /// The auth token.
        /// </summary>
        private WcfAuthToken token = null;

        /// <summary>
        /// The serializer for message headers.
        /// </summary>
        private IWcfAuthTokenMessageHeaderSerializer wcfAuthTokenMessageHeaderSerializer = null;

        /// <summary>
        /// Waits in the background for the token's handle, so sending a request never blocks on
        /// authentication.
        /// </summary>
        private Thread waitForAuthenticationThread = null;

        /// <summary>
        /// Auto-reset; Dispose sets it to wake the wait thread before the token handle is
        /// signalled.
        /// </summary>
        private readonly EventWaitHandle abortWaitForAuthenticationEventHandle = new EventWaitHandle(false, EventResetMode.AutoReset);

        /// <summary>
        /// Gets a value indicating whether the server has responded to authentication request.
        /// </summary>
        public bool AuthenticationFinished { get; private set; }

        /// <summary>
        /// Gets or sets the serializer used to write the auth token into message headers.
        /// </summary>
        public IWcfAuthTokenMessageHeaderSerializer WcfAuthTokenMessageHeaderSerializer
        {
            get
            {
                if (this.wcfAuthTokenMessageHeaderSerializer == null)
                {
                    this.wcfAuthTokenMessageHeaderSerializer = new WcfAuthTokenMessageHeaderSerializer();
                }

                return this.wcfAuthTokenMessageHeaderSerializer;
            }
            set
            {
                this.wcfAuthTokenMessageHeaderSerializer = value;
            }
        }

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            // Headers are added only on Windows XP or lower, and only until the token's handle has
            // been signalled.
            if (WindowsInfo.IsWinXpOrLower() && !this.AuthenticationFinished)
            {
                this.Authenticate(request.Headers);
            }

            return null;
        }

        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
            // no action needed here
        }

        private static void WaitForAuthProc(object data)
        {
            var thisInterceptor = data as WcfClientAuthInterceptor;
            if (thisInterceptor != null)
            {
                // The order matters: index 0 is the token handle and marks authentication
                // finished, while index 1 is the abort request.
                var waitHandles = new EventWaitHandle[]
                {
                    thisInterceptor.token.WaitHandle,
                    thisInterceptor.abortWaitForAuthenticationEventHandle
                };

                var index = WaitHandle.WaitAny(waitHandles);
                if (index == 0)
                {
                    // authentication answer received
                    thisInterceptor.token.WaitHandle.Close();
                    thisInterceptor.AuthenticationFinished = true;
                }
            }
        }

        /// <summary>
        /// Performs the job of authenticating the client for the wcf service.
        /// </summary>
        /// <param name="headers">The message headers to be used to assert identity to service.</param>
        private void Authenticate(MessageHeaders headers)
        {
            // One token and one wait thread per interceptor; later requests reuse the same token
            // until authentication finishes.
            if (this.token == null)
            {
                this.token = WcfAuthToken.CreateNewToken();

                // Create a thread to handle to synchronous wait for session notification event
                this.waitForAuthenticationThread = new Thread(new ParameterizedThreadStart(WaitForAuthProc));
                this.waitForAuthenticationThread.Start(this);
            }

            // Runs for every request sent before authentication finishes, so each of them carries
            // the identity headers.
            this.WcfAuthTokenMessageHeaderSerializer.WriteTokenIntoMessageHeaders(this.token, headers);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Runs on either dispose path so the wait thread is released; the join is limited to
            // two seconds so Dispose cannot hang.
            if (this.waitForAuthenticationThread != null)
            {
                if (this.waitForAuthenticationThread.IsAlive)
                {
                    this.abortWaitForAuthenticationEventHandle.Set();
                }

                this.waitForAuthenticationThread.Join(TimeSpan.FromSeconds(2));
            }

            if (disposing)
            {
                // Disposed only on the explicit path, after the wait thread has been signalled and
                // joined.
                this.abortWaitForAuthenticationEventHandle.Dispose();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

    } // WcfClientAuthInterceptor
}
