/*
 * Watches, through the injected browser product info and a one-shot timer, whether a compatible
 * browser and any of the given extensions are installed. Start takes a baseline reading and arms
 * the timer. Each tick rechecks the browser, then the extension state, and re-arms the timer on
 * every path, so polling continues until Stop or Dispose. Install changes go to the event tracker.
 * Subscribers hear about every definite reading and about losing the compatible browser.
 */
using System;
using System.Collections.Generic;
using Dalrotia.Mixpanel;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.BrowserExtensionConnector
{
    public class ExtensionStatusMonitor : IExtensionStatusMonitor
    {
        private readonly IBrowserProductInfo browserProductInfo;
        private readonly List<string> extensionIds;
        private readonly IOneShotTimer oneShotTimer;
        private readonly IEventTracker eventTracker;
        private readonly string serviceIdentifier;
        private readonly Session userSession;
        private TimeSpan oneShotTimerInterval;
        /// <summary>
        /// This is the baseline from Start. The tick handler replaces it only while it is Unknown,
        /// so that adoption happens at most once.
        /// </summary>
        private ExtensionInstallState initialExtensionStatus;
        private bool disposed;

        public event ExtensionStatusChangedEventHandler OnExtensionStatusChanged;
        public bool ExtensionIsInstalled { get; private set; }
        public bool CompatibleBrowserIsInstalled { get; private set; }

        public ExtensionStatusMonitor(IBrowserProductInfo browserProductInfo, List<string> extensionIds,
            IOneShotTimer oneShotTimer, IEventTracker eventTracker, string serviceIdentifier, Session userSession)
        {
            this.eventTracker = eventTracker;
            this.serviceIdentifier = serviceIdentifier;
            this.userSession = userSession;
            this.browserProductInfo = browserProductInfo;
            this.extensionIds = extensionIds;
            this.oneShotTimer = oneShotTimer;
            // Subscribed once for the object's lifetime. Each tick re-arms the timer itself, so
            // Start only has to arm it the first time.
            this.oneShotTimer.Elapsed += OneShotTimerElapsed;
        }

        public void Start(TimeSpan timeSpan)
        {
            // On Unknown, or NoChange (a restart while the file is unchanged), ExtensionIsInstalled
            // keeps its current value, which is false on a new instance. After an Unknown start the
            // first tick that gets a definite answer takes over as the baseline.
            initialExtensionStatus = browserProductInfo.ExtensionIsInstalled(extensionIds);
            if (initialExtensionStatus != ExtensionInstallState.Unknown &&
                initialExtensionStatus != ExtensionInstallState.NoChange)
                ExtensionIsInstalled = initialExtensionStatus == ExtensionInstallState.Installed;
            CompatibleBrowserIsInstalled = browserProductInfo.IsAbsCompatible();
            oneShotTimerInterval = timeSpan;
            StartTimer();
        }

        private void StartTimer()
        {
            // The timer fires once per start, so every handler path must call this again or
            // polling stops.
            oneShotTimer.Start(oneShotTimerInterval);
        }

        public void Stop()
        {
            oneShotTimer.Stop();
        }

        private void OneShotTimerElapsed(object sender, EventArgs e)
        {
            // Browser compatibility is checked before the extension, so a change in the browser
            // ends the tick early.
            var browserIsInstalled = browserProductInfo.IsAbsCompatible();
            if (browserIsInstalled != CompatibleBrowserIsInstalled)
            {
                CompatibleBrowserIsInstalled = browserIsInstalled;
                // Losing the browser forces the extension to not-installed and notifies. Gaining
                // it only updates the flag and leaves the extension reading to the next tick.
                if (!CompatibleBrowserIsInstalled)
                {
                    ExtensionIsInstalled = false;
                    SendStatusToMixpanel();
                    FireExtensionStatusChangedEvent();
                }
                StartTimer();
                return;
            }

            var extensionInstallState = browserProductInfo.ExtensionIsInstalled(extensionIds);
            // NoChange means the extensions file timestamp has not advanced. Neither NoChange nor
            // Unknown alters any state.
            if (extensionInstallState == ExtensionInstallState.Unknown ||
                extensionInstallState == ExtensionInstallState.NoChange)
            {
                StartTimer();
                return;
            }

            // After an Unknown start, the first definite reading becomes the baseline. That makes
            // the comparison below equal, so no tracker event is sent, though subscribers are
            // still notified.
            if (initialExtensionStatus == ExtensionInstallState.Unknown)
            {
                initialExtensionStatus = extensionInstallState;
                ExtensionIsInstalled = extensionInstallState == ExtensionInstallState.Installed;
            }

            if (ExtensionIsInstalled != (extensionInstallState == ExtensionInstallState.Installed))
            {
                ExtensionIsInstalled = extensionInstallState == ExtensionInstallState.Installed;
                SendStatusToMixpanel();
            }

            // Raised for every definite reading, whether or not it changed. The tracker above is
            // called only on a real change.
            FireExtensionStatusChangedEvent();

            StartTimer();
        }

        private void FireExtensionStatusChangedEvent()
        {
            // Handlers run synchronously before the timer is re-armed, so a slow handler delays
            // the next tick.
            if (OnExtensionStatusChanged != null)
            {
                var arg = new ExtensionStatusChangedEventArgs
                {
                    UserSession = userSession,
                    ExtensionIsInstalled = ExtensionIsInstalled,
                    CompatibleBrowserIsInstalled = CompatibleBrowserIsInstalled
                };
                OnExtensionStatusChanged(this, arg);
            }
        }

        private void SendStatusToMixpanel()
        {
            var mixpanelData = new Dictionary<string, object>
            {
                { "App", serviceIdentifier },
                { "Browser", browserProductInfo.GetBrowserName() },
            };
            // The event name follows ExtensionIsInstalled, so callers set that flag before calling
            // this.
            eventTracker.TrackEventAsync(ExtensionIsInstalled ? "Launcher App Activate" : "Launcher App Deactivate", mixpanelData);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // Only the timer is released, and the flag makes repeated Dispose calls do
                // nothing.
                if (disposing)
                {
                    if (oneShotTimer != null)
                        oneShotTimer.Dispose();
                }
                disposed = true;
            }
        }
    }
}
