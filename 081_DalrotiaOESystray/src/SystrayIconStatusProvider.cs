/*
 * Works out which tray icon to show (open, closed or a custom icon) from two sources: antivirus
 * app-status notifications arriving through the ACP broker, and an external provider that can ask
 * for a custom icon. Both feeds update SystrayIconStatus under one shared lock and raise
 * SystrayIconStatusChanged after the lock is released, so handlers never run while it is held. The
 * constructor starts at Open and subscribes to both feeds. Initialize then reads the external
 * status once without raising the event. A notification saying the tray is not ok forces Closed,
 * and external updates are ignored while it stays Closed.
 */
using System;
using Dalrotia.Acp;
using Dalrotia.Acp.Resources.Antivirus;
using Dalrotia.Acp.Resources.ConnectClient;
using Dalrotia.OE.UiCore.AcpMessageRepository;
using Dalrotia.OE.WinCore;

namespace Dalrotia.OE.Systray
{
    public class SystrayIconStatusProvider : ISystrayIconStatusProvider
    {
        private readonly object systrayIconStatusLockObject = new object();
        private readonly IAcpMessageBroker acpMessageBroker;
        private readonly IExternalSystrayIconStatusProvider externalSystrayIconStatusProvider;
        public event EventHandler SystrayIconStatusChanged;

        public SystrayIconStatus SystrayIconStatus { get; private set; }

        public string SystrayIconIdentifier
        {
            get
            {
                if (SystrayIconStatus == SystrayIconStatus.Custom)
                {
                    // If the external status is null the whole chain gives null, so a Custom state
                    // with no external status yields no identifier.
                    return externalSystrayIconStatusProvider.ExternalSystrayIconStatus?.CustomIcon.Identifier;
                }
                
                if (SystrayIconStatus == SystrayIconStatus.Open)
                {
                    return "Open";
                }
                
                // Any state other than Custom, Open or Closed maps to a null identifier.
                return SystrayIconStatus == SystrayIconStatus.Closed ? "Closed" : null;
            }
        }
        
        public SystrayIconStatusProvider(IAcpMessageBroker acpMessageBroker, IExternalSystrayIconStatusProvider externalSystrayIconStatusProvider)
        {
            this.acpMessageBroker = acpMessageBroker;
            this.externalSystrayIconStatusProvider = externalSystrayIconStatusProvider;
            SystrayIconStatus = SystrayIconStatus.Open;
            
            // Antivirus app-status notifications from this host and path feed
            // OnReceiveAvStatusNotification for the provider's lifetime.
            this.acpMessageBroker.CreateSubscription<AvAppStatus>(new ResourceLocation
            {
                Host = "launcher.proxy.antivirus",
                Path = "/app-statuses"
            }, OnReceiveAvStatusNotification);
            
            this.externalSystrayIconStatusProvider.Updated += (sender, args) =>
            {
                ExternalSystrayIconStatusProviderUpdated();
            };
        }

        public void Initialize()
        {
            lock (systrayIconStatusLockObject)
            {
                // Raises no SystrayIconStatusChanged, so subscribers must read the status
                // themselves after calling this.
                SystrayIconStatus = GetExternalIconStatus();
            }
        }

        private void OnReceiveAvStatusNotification(Acp.Messages.JsonApi.Notification<AvAppStatus> notification)
        {
            var fireEvent = false;

            lock (systrayIconStatusLockObject)
            {
                // A payload whose section value is not an AppStateModel, or whose attributes are
                // null, leaves the status unchanged and raises nothing.
                if (!(notification.Payload.Data.Attributes?.SectionValue is AppStateModel appState))
                {
                    return;
                }
                
                var newSystrayIconStatus = SystrayIconStatus.Open;
                
                // Any SystrayState other than exactly "ok", including null, gives Closed; only
                // "ok" lets the external provider choose between Custom and Open.
                if (appState.SystrayState != "ok")
                {
                    newSystrayIconStatus = SystrayIconStatus.Closed;
                }
                else
                {
                    newSystrayIconStatus = GetExternalIconStatus();
                }

                // The event fires only on a real change, so a repeated "ok" notification with the
                // same external state stays silent.
                if (newSystrayIconStatus != SystrayIconStatus)
                {
                    SystrayIconStatus = newSystrayIconStatus;
                    fireEvent = true;
                }
            }

            if (fireEvent)
            {
                SystrayIconStatusChanged.SafeInvoke(this, System.EventArgs.Empty);
            }
        }

        private SystrayIconStatus GetExternalIconStatus()
        {
            // Comparing with true treats a null provider, a null status or a false flag alike, all
            // giving Open.
            return externalSystrayIconStatusProvider?.ExternalSystrayIconStatus?.ShowCustomIcon == true
                ? SystrayIconStatus.Custom
                : SystrayIconStatus.Open;
        }

        private void ExternalSystrayIconStatusProviderUpdated()
        {
            lock (systrayIconStatusLockObject)
            {
                // Closed set by the antivirus feed takes priority: external updates cannot reopen
                // the icon, and an external status that became null keeps the current state.
                if (SystrayIconStatus == SystrayIconStatus.Closed || externalSystrayIconStatusProvider.ExternalSystrayIconStatus == null)
                {
                    return;
                }
                
                var newSystrayIconStatus = GetExternalIconStatus();
                SystrayIconStatus = newSystrayIconStatus;
            }
            
            // Unlike the notification path, this raises the event even when the recomputed status
            // equals the old one.
            SystrayIconStatusChanged.SafeInvoke(this, System.EventArgs.Empty);
        }
    }
}
