/*
 * Sends one backend request at a time over a communicator channel and reports the reply through
 * the Received, ServerRepeatQueryReceived or Timeout events. Send records the request as
 * lastRequest, starts a one-minute timeout and subscribes to the channel. Replies are matched to
 * lastRequest by id. A server-error reply schedules a resend of the same request on the retry
 * timer, using truncated exponential backoff with jitter. Any other matching reply, a repeat-query
 * notice or the timeout resets the state and unsubscribes before the event is raised. lastRequest
 * is guarded by one lock, and all three events are raised outside it.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading;

namespace Dalrotia.OE.WinCore
{
    using Interface;
    using Dalrotia.Acp.Messages;
    using Utility;
    using Extensions;
    using Dalrotia.Acp.Extensions;

    using Message = Dalrotia.Acp.Messages.Message;
    [Export(typeof (IBackendRepository))]
    public class BackendRepository : IBackendRepository
    {
        /// <summary>
        /// Each Send subscribes this instance to the channel's events, replacing any earlier
        /// subscription; the reset removes both handlers, so at most one handler stays attached.
        /// </summary>
        private readonly ICommunicatorChannel communicatorChannel;
        /// <summary>
        /// Bounds each attempt; it is stopped while a retry is waiting and restarted on each
        /// resend.
        /// </summary>
        private readonly IOneShotTimer requestTimeoutTimer;
        /// <summary>
        /// Fires after the backoff delay and resends lastRequest.
        /// </summary>
        private readonly IOneShotTimer requestRetryTimer;
        private readonly TimeSpan requestTimeout = TimeSpan.FromMinutes(1);
        private readonly TimeSpan initialRetryTimeout = TimeSpan.FromSeconds(5);
        private readonly TimeSpan maximumBackoffTime = TimeSpan.FromMinutes(10);
        /// <summary>
        /// Created on first use, so a Random exists only once a retry has happened.
        /// </summary>
        private readonly Lazy<Random> lazyRandom = new Lazy<Random>(() => new Random());
        private readonly Lazy<ILogger> logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        /// <summary>
        /// Retries since the last reset; it serves as the exponent n in the backoff formula.
        /// </summary>
        private int numberOfRetries;
        /// <summary>
        /// Null means no request is outstanding, and every channel and timer handler then returns
        /// without acting.
        /// </summary>
        private Request lastRequest;
        private readonly object lastRequestLockObject = new object();

        [ImportingConstructor]
        public BackendRepository(
                ICommunicatorChannel communicatorChannel,
                IOneShotTimer timeoutTimer,
                IOneShotTimer retryTimer)
        {
            this.communicatorChannel = communicatorChannel;
            requestTimeoutTimer = timeoutTimer;
            requestRetryTimer = retryTimer;
            requestTimeoutTimer.Elapsed += OnElapsed;
            requestRetryTimer.Elapsed += RetryTimerElapsed;
        }

        public event EventHandler<BackendRepositoryEventArgs> Received;

        public event EventHandler<EventArgs> ServerRepeatQueryReceived;

        public event EventHandler<EventArgs> Timeout;

        /// <summary>
        /// Sends an HTTP POST request to a path on the backend
        /// </summary>
        public void Create<T>(string path, T payload, string token)
        {
            Send("POST", path, payload, token);
        }

        /// <summary>
        /// Sends an HTTP PUT request to a path on the backend
        /// </summary>
        public void Update<T>(string path, T payload, string token)
        {
            Send("PUT", path, payload, token);
        }

        private void AddAuthorizationToken(Request request, string token)
        {
            if (string.IsNullOrEmpty(token))
                return;
            // The token string is used as the header value exactly as given.
            request.Headers.Append("Authorization", token);
        }

        private void Send<T>(string verb, string path, T payload, string token)
        {
            var request = Request.Create(verb, "backend", path, payload);
            AddAuthorizationToken(request, token);

            lock (lastRequestLockObject)
            {
                // Replacing lastRequest means replies to any earlier request fail the id check in
                // OnReceived and are ignored.
                lastRequest = request;
                requestTimeoutTimer.Start(requestTimeout);
            }

            communicatorChannel.Received -= OnReceived;
            communicatorChannel.ServerRepeatQueryReceived -= OnServerRepeatQueryReceived;
            // The handlers are attached before communicatorChannel.Send, so that a reply raised
            // during the send is handled.
            communicatorChannel.Received += OnReceived;
            communicatorChannel.ServerRepeatQueryReceived += OnServerRepeatQueryReceived;
            communicatorChannel.Send(request);
        }

        private void RetryTimerElapsed(object sender, EventArgs e)
        {
            Request request = null;
            lock (lastRequestLockObject)
            {
                request = lastRequest;
            }
            if (request == null)
                return;
            requestTimeoutTimer.Start(requestTimeout);
            // The same request object is resent with the same id, so its reply still passes the id
            // check.
            communicatorChannel.Send(request);
        }

        private void OnServerRepeatQueryReceived(object sender, EventArgs eventArgs)
        {
            lock (lastRequestLockObject)
            {
                // A repeat-query notice is acted on only while a request is outstanding;
                // subscribers then receive null event args.
                if (lastRequest == null)
                    return;
                ResetBackendRepository();
            }

            ServerRepeatQueryReceived.SafeInvoke(this, null);
        }

        private void OnReceived(object sender, MessageReceivedEventArgs<Message> messageReceivedEventArgs)
        {
            lock (lastRequestLockObject)
            {
                // Also rejects every reply when nothing is outstanding, because lastRequest?.Id is
                // then null.
                if (lastRequest?.Id != messageReceivedEventArgs.Message.Id)
                {
                    return;
                }

                if (messageReceivedEventArgs.Message.StatusCode.IsServerError())
                {
                    // Stopping the timeout here keeps the backoff wait from counting toward the
                    // one-minute limit.
                    requestTimeoutTimer.Stop();
                    numberOfRetries++;
                    var timeoutWithExpBackoff = GetTimeoutWithTruncatedExponentialBackoff();
                    logger.Value.Warn($"Got error response from the backend, retrying. Request: {lastRequest?.Id} to {lastRequest?.Host}/{lastRequest?.Path} Number of retries: {numberOfRetries}, Timeout : {timeoutWithExpBackoff}");
                    requestRetryTimer.Start(timeoutWithExpBackoff);
                    return;
                }

                // Any reply that IsServerError does not flag ends the request, client errors
                // included.
                ResetBackendRepository();
            }
            Received.SafeInvoke(this, new BackendRepositoryEventArgs(messageReceivedEventArgs.Message));
        }

        /// <summary>
        /// Implements truncated exponential backoff with random jitter
        /// retry_delay = min(rand * ((2 ^ n) - 1) * initial_delay, maximum_backoff)
        /// where n is the number of retries and rand is a random number between 0 and 1
        /// </summary>
        private TimeSpan GetTimeoutWithTruncatedExponentialBackoff()
        {
            // Example with the 5-second base: after retry 1 the delay is rand × 1 × 5, at most 5
            // s. After retry 3 it is rand × 7 × 5, at most 35 s. After retry 7 the bound is 127 ×
            // 5 = 635 s, so any result over 600 s is capped at 600 s.
            return TimeSpan.FromSeconds(Math.Min(lazyRandom.Value.NextDouble() * (Math.Pow(2, numberOfRetries) - 1) * initialRetryTimeout.TotalSeconds, maximumBackoffTime.TotalSeconds));
        }

        private void OnElapsed(object sender, EventArgs eventArgs)
        {
            lock (lastRequestLockObject)
            {
                if (lastRequest == null)
                    return;
                ResetBackendRepository();
            }
            Timeout.SafeInvoke(this, new EventArgs());
        }

        /// <summary>
        /// Callers run this while holding lastRequestLockObject, and they raise their own events
        /// only after releasing the lock.
        /// </summary>
        private void ResetBackendRepository()
        {
            requestTimeoutTimer.Stop();
            requestRetryTimer.Stop();
            lastRequest = null;
            communicatorChannel.Received -= OnReceived;
            communicatorChannel.ServerRepeatQueryReceived -= OnServerRepeatQueryReceived;
            numberOfRetries = 0;
        }
    }
}
