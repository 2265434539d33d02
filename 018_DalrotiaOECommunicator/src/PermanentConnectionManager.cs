/*
 * Keeps one websocket connection open to the URI supplied by the OAuth validator and
 * re-establishes it when needed. Attempts start one second after construction, on a change to an
 * authenticated state, on any internet status change, and when the one-shot timer fires after a
 * connection closes. Only one attempt runs at a time, guarded by an interlocked flag; overlapping
 * triggers are dropped, not queued. An attempt tries the URI as given, then its wss form, and
 * after two failures asks the validator to refresh authentication. Incoming messages are re-raised
 * to subscribers and followed by a ping, unless they report an invalid token.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading;
using Dalrotia.Mixpanel;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

using MessageReceivedEventArgs = WebSocket4Net.MessageReceivedEventArgs;
using IEventTracker = Dalrotia.Mixpanel.IEventTracker;
namespace Dalrotia.OE.Communicator
{
    [Export(typeof(IPermanentConnectionManager))]
    public class PermanentConnectionManager : IPermanentConnectionManager
    {
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        private readonly IEventTracker eventTracker;
        private readonly IPingSender pingSender;
        private readonly IPermanentConnectionFactory permanentConnectionFactory;
        private readonly IAcpOauthValidator acpOauthValidator;
        private readonly IInternetConnectionMonitor internetConnectionMonitor;
        private readonly IRandomOneShotTimer randomOneShotTimer;
        private readonly TimeSpan connectTimeout;
        private readonly TimeSpan maxWaitBeforeReconnect;
        private readonly IUnauthorizedErrorStorage unauthorizedErrorStorage;
        private readonly TimeSpan minWaitBeforeReconnect;

        /// <summary>
        /// 0 when no attempt is running, 1 while EstablishConnection holds it. Changed only through
        /// Interlocked.
        /// </summary>
        private int connectionLock;
        /// <summary>
        /// The current channel, replaced on each new attempt. It may be closed or failed, so
        /// EstablishConnection checks IsOpen before reusing it.
        /// </summary>
        private ISocketChannel permanentConnection;

        [ImportingConstructor]
        public PermanentConnectionManager(IPermanentConnectionFactory permanentConnectionFactory, IAcpOauthValidator acpOauthValidator, IInternetConnectionMonitor internetConnectionMonitor, IPingSender pingSender, IRandomOneShotTimer randomOneShotTimer, IUnauthorizedErrorStorage unauthorizedErrorStorage)
            : this(permanentConnectionFactory, acpOauthValidator, internetConnectionMonitor, randomOneShotTimer, OeMixpanelEventTracker.Instance, pingSender, CommunicationTimeouts.ConnectTimeoutTimeSpan, CommunicationTimeouts.MinWaitBeforeReconnectTimeSpan, CommunicationTimeouts.MaxWaitBeforeReconnectTimeSpan, unauthorizedErrorStorage)
        {
        }

        public PermanentConnectionManager(IPermanentConnectionFactory permanentConnectionFactory, IAcpOauthValidator acpOauthValidator, IInternetConnectionMonitor internetConnectionMonitor, IRandomOneShotTimer randomOneShotTimer, 
            IEventTracker eventTracker, IPingSender pingSender, TimeSpan connectTimeout, TimeSpan minWaitBeforeReconnect, TimeSpan maxWaitBeforeReconnect, IUnauthorizedErrorStorage unauthorizedErrorStorage)
        {
            this.connectTimeout = connectTimeout;
            this.maxWaitBeforeReconnect = maxWaitBeforeReconnect;
            this.unauthorizedErrorStorage = unauthorizedErrorStorage;
            this.minWaitBeforeReconnect = minWaitBeforeReconnect;
            this.permanentConnectionFactory = permanentConnectionFactory;
            this.acpOauthValidator = acpOauthValidator;
            this.internetConnectionMonitor = internetConnectionMonitor;
            this.randomOneShotTimer = randomOneShotTimer;
            this.eventTracker = eventTracker;
            this.pingSender = pingSender;
            this.randomOneShotTimer.Elapsed += OnRandomOneShotElapsed;

            // Only a change to authenticated triggers a connection. Becoming unauthenticated does
            // not close the current one here.
            this.acpOauthValidator.AuthenticationChanged += (sender, args) =>
                {
                    if (args.IsAuthenticated)
                    {
                        EstablishConnection();
                    }
                };

            // Every status change triggers an attempt; EstablishConnection itself returns early
            // unless the last known status is SecureConnection.
            this.internetConnectionMonitor.StatusChanged += (sender, args) => EstablishConnection();

            // The first attempt comes after exactly one second, since the min and max waits are
            // equal. It runs from OnRandomOneShotElapsed once the timer fires.
            EstablishPermanentConnectionDelayed(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
        }

        private void EstablishConnection()
        {
            // A trigger arriving while another attempt holds the flag is discarded, not retried.
            if (!TrySetEstablishConnectionLock())
            {
                return;
            }

            try
            {
                Uri permanentConnectionUri;
                if (!acpOauthValidator.TryGetPermanentConnectionUri(out permanentConnectionUri) || permanentConnectionUri == null)
                {
                    return;
                }

                if (internetConnectionMonitor.LastKnownStatus != InternetConnectionStatus.SecureConnection)
                {
                    return;
                }
                
                if (permanentConnection != null)
                {
                    // An existing channel matches if its URI equals the requested one or its wss
                    // form, because CreateAndOpenConnection may have fallen back to wss. A
                    // different URI closes the old channel before a new one is made. A matching
                    // open channel is kept, and a matching closed one is replaced.
                    if (!(permanentConnection.Uri == permanentConnectionUri || permanentConnection.Uri == UriProtocolChanger.WsToWss(permanentConnectionUri)))
                    {
                        CloseExistingConnection();
                    }
                    else if (permanentConnection.IsOpen())
                    {
                        return;
                    }
                }
     
                CreateAndOpenConnection(permanentConnectionUri);
            }
            catch
            {
                // Any exception from the steps above is swallowed. The current channel's handlers
                // are detached so it raises no more events here, and no retry is scheduled from
                // this path.
                RemoveEventHandler();
            }
            finally
            {
                // Always released, including after the early returns, so the next trigger can try
                // again.
                ResetEstablishConnectionLock();
            }
        }

        private bool TrySetEstablishConnectionLock()
        {
            // Sets the flag to 1 only if it was 0, and returns true when this call took it.
            return Interlocked.CompareExchange(ref connectionLock, 1, 0) == 0;
        }

        private void ResetEstablishConnectionLock()
        {
            Interlocked.Exchange(ref connectionLock, 0);
        }

        private void CreateNewConnection(Uri uri)
        {
            // Overwrites the field; the previous channel is not closed here.
            permanentConnection = permanentConnectionFactory.Create(uri);
            permanentConnection.MessageReceived += OnMessageReceived;
            permanentConnection.Closed += OnPermanenetConnectionClosed;
        }

        private void CloseExistingConnection()
        {
            if (permanentConnection == null)
            {
                return;
            }

            RemoveEventHandler();
            if (permanentConnection.IsOpen())
            {
                // Handlers are detached first, so this Close does not reach
                // OnPermanenetConnectionClosed and schedule a reconnect.
                permanentConnection.Close();
            }
        }

        private void RemoveEventHandler()
        {
            if (permanentConnection == null)
            {
                return;
            }
            permanentConnection.MessageReceived -= OnMessageReceived;
            permanentConnection.Closed -= OnPermanenetConnectionClosed;
        }

        private void CreateAndOpenConnection(Uri uri)
        {
            CreateNewConnection(uri);
            bool connectSuccess = TryOpenExistingConnection();

            if (!connectSuccess)
            { 
                SendConnectionFailedMixpanelEvent();
                CreateNewConnection(UriProtocolChanger.WsToWss(uri));
                connectSuccess = TryOpenExistingConnection();
            }

            if (!connectSuccess)
            {
                SendConnectionFailedMixpanelEvent();
                // No timer is started here; a later authentication or internet status event starts
                // the next attempt.
                RefreshPermanentConnection();
            }
        }

        private bool TryOpenExistingConnection()
        {
            // The timeout is passed as whole milliseconds. A failed open detaches the handlers, so
            // that channel's later events are ignored.
            bool connectSuccess = permanentConnection.Open((int)this.connectTimeout.TotalMilliseconds);
            if (!connectSuccess)
            {
                RemoveEventHandler();
            }
            return connectSuccess;
        }

        // Declared by IPermanentConnectionManager ("callers receive incoming socket messages only through this event").
        public event EventHandler<MessageReceivedEventArgs> MessageReceived;

        private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            // Subscribers see every message, including invalid-token ones, before this class
            // reacts to it.
            MessageReceived?.Invoke(this, e);
            logger.Value.Debug("Permanent connection message received: " + e.Message);
            // A plain substring test on the raw message text.
            if (e.Message.Contains("INVALID_TOKEN"))
            {
                this.unauthorizedErrorStorage.SetError("PermanentConnection: received invalid token");
                RefreshPermanentConnection();
            }
            else
            {
                this.pingSender.SendAsync();
            }
        }

        private void OnPermanenetConnectionClosed(object sender, EventArgs e)
        {
            // Detaching keeps the closed channel from raising more events here. The reconnect is
            // then scheduled on the one-shot timer between the configured min and max waits.
            RemoveEventHandler();
            EstablishPermanentConnectionDelayed(this.minWaitBeforeReconnect, this.maxWaitBeforeReconnect);
        }

        private void EstablishPermanentConnectionDelayed(TimeSpan minWaitTimeSpan, TimeSpan maxWaitTimeSpan)
        {
            this.randomOneShotTimer.Start(minWaitTimeSpan, maxWaitTimeSpan);
        }

        private void OnRandomOneShotElapsed(object sender, EventArgs eventArgs)
        {
            EstablishConnection();
        }

        private void RefreshPermanentConnection()
        {
            this.acpOauthValidator.RefreshAuthenticationAsync();
        }

        private void SendConnectionFailedMixpanelEvent()
        {
            // Tagged with the scheme of the channel whose open just failed.
            eventTracker.TrackEventAsync("Launcher open permanent connection failed", new Dictionary<string, object>
            {
                { "Connection type", permanentConnection.Uri.Scheme }
            });
        }
    }
}
