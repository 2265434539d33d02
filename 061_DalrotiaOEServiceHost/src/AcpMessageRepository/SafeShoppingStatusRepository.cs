/*
 * Publishes the safe shopping client's per-user "Paused" registry setting as an app status
 * resource, read under the active session's user SID in HKEY_USERS. ReadAll reads the value on
 * demand. Start sets up a delayed registry monitor for the active session and pushes the current
 * status, and while started an active-session change rebuilds the monitor for the new session.
 * Each key change re-reads the value, sends a Mixpanel enable/disable event when it differs from
 * the value last stored for that session, and then raises an update. UpdateStatus writes
 * pausedStates and the tracking check reads it.
 */
using Dalrotia.Acp.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Dalrotia.Acp;
using Dalrotia.Acp.Extensions;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.Acp.Resources.Common;
using Dalrotia.OE.ServiceHost.Properties;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.AcpSubstitute.InstalledApplication;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using Microsoft.Win32;
using ILogger = Dalrotia.OE.WinCore.Interface.ILogger;
using RegistryView = Dalrotia.OE.WinCore.Interface.RegistryView;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    [Export(typeof (ISafeShoppingStatusRepository))]
    [SubstituteRepository(Host = "asfclient", Path = "/app-statuses")]
    [SubstituteRegistrationCondition(AppPrototype = "asfclient")]
    public class SafeShoppingStatusRepository : BaseResourceRepository<AppStatus>, ISafeShoppingStatusRepository, IStartStopable
    {
        private const string RegistryKey = "Paused";
        private const string RegistryPath = @"SOFTWARE\Dalrotia\Safe Shopping\Config";

        private readonly IDelayedRegistryMonitorFactory delayedRegistryMonitorFactory;
        private readonly IRegistryAccess registryAccess;
        private readonly ISessionManager sessionManager;
        /// <summary>
        /// Null whenever no watcher is running; StopRegistryWatcher resets it before each new
        /// watcher is created.
        /// </summary>
        private IMonitor delayedRegistryMonitor;
        private bool isStarted;
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        /// <summary>
        /// Last published paused value per session id, used to tell a real transition from a
        /// repeated write.
        /// </summary>
        private readonly Dictionary<int, bool> pausedStates = new Dictionary<int, bool>();

        [ImportingConstructor]
        public SafeShoppingStatusRepository(IDelayedRegistryMonitorFactory delayedRegistryMonitorFactory,
            IRegistryAccess registryAccess, ISessionManager sessionManager)
        {
            this.delayedRegistryMonitorFactory = delayedRegistryMonitorFactory;
            this.registryAccess = registryAccess;
            this.sessionManager = sessionManager;
            // Subscribed at construction, but OnActiveSessionChanged ignores events until Start
            // sets isStarted.
            this.sessionManager.ActiveSessionChanged += OnActiveSessionChanged;
        }

        /// <summary>
        /// The filter is not used; the result holds one resource when the value can be read and is
        /// empty otherwise.
        /// </summary>
        public override List<Resource<AppStatus>> ReadAll(string filter)
        {
            bool paused;

            if (TryGetPausedValue(sessionManager.GetActiveSession(), out paused))
            {
                return new List<Resource<AppStatus>>
                {
                    new Resource<AppStatus>
                    {
                        Attributes = CreateAppStatus(paused)
                    }
                };
            }

            return new List<Resource<AppStatus>>();
        }

        public void Start()
        {
            isStarted = true;
            Start(sessionManager.GetActiveSession());
        }

        /// <summary>
        /// The old watcher is stopped first so at most one monitor is subscribed; if the value
        /// can't be read, the new watcher still runs but no update is raised.
        /// </summary>
        private void Start(Session session)
        {
            StopRegistryWatcher();
            CreateAndStartRegistryWatcher(session);
            bool paused;

            if (!TryGetPausedValue(session, out paused))
            {
                return;
            }

            UpdateStatus(session, paused);
        }

        public void Stop()
        {
            isStarted = false;
            StopRegistryWatcher();
        }

        private void OnActiveSessionChanged(object sender, ActiveSessionChangedEventArgs activeSessionChangedEventArgs)
        {
            if (isStarted)
            {
                Start(activeSessionChangedEventArgs.NewActiveSession);
            }
        }

        private void StopRegistryWatcher()
        {
            if (delayedRegistryMonitor != null)
            {
                // Unsubscribing before Stop and Dispose keeps a late notification from reaching
                // OnKeyChanged.
                delayedRegistryMonitor.KeyChanged -= OnKeyChanged;
                delayedRegistryMonitor.Stop();
                delayedRegistryMonitor.Dispose();
                delayedRegistryMonitor = null;
            }
        }

        private void CreateAndStartRegistryWatcher(Session session)
        {
            // For an invalid session no watcher is created, and the field stays null from the
            // preceding StopRegistryWatcher.
            if (!session.IsValid)
            {
                return;
            }

            try
            {
                // Watches HKEY_USERS\<sid>\SOFTWARE\Dalrotia\Safe Shopping\Config with a one-second
                // delay, so quick successive writes raise a single KeyChanged.
                delayedRegistryMonitor = delayedRegistryMonitorFactory.Create(RegistryHive.Users,
                    string.Format(@"{0}\{1}", session.UserSid, RegistryPath), RegistryView.Default, false, false,
                    TimeSpan.FromSeconds(1));
                // Subscribe to the KeyChanged event.
                delayedRegistryMonitor.KeyChanged += OnKeyChanged;
                // Start watching.
                delayedRegistryMonitor.Start();
            }
            catch (Exception e)
            {
                logger.Value.Error(e, "Faild to start registry watcher for safe shopping client.");
                // The monitor may exist if Create succeeded but subscribing or starting threw, so
                // it is disposed; the null-conditional covers a failure inside Create.
                delayedRegistryMonitor?.Dispose();
                delayedRegistryMonitor = null;
            }
        }

        private void OnKeyChanged(object sender, EventArgs eventArgs)
        {
            Session session = sessionManager.GetActiveSession();
            bool paused;

            if (!TryGetPausedValue(session, out paused))
            {
                // An unreadable value (missing key, non-boolean text, invalid session) calls Stop,
                // which clears isStarted, so later session changes do nothing until Start is
                // called again.
                Stop();
                return;
            }

            // Tracking must run before UpdateStatus, which overwrites the stored value; in the
            // other order the comparison would always find them equal.
            TrackMixpanelEvent(session, paused);
            UpdateStatus(session, paused);
        }

        private void UpdateStatus(Session session, bool paused)
        {
            pausedStates[session.SessionId] = paused;
            OnUpdated(CreateUpdatedEventArgs(paused));
        }

        private void TrackMixpanelEvent(Session session, bool paused)
        {
            bool oldPaused;

            // The first value seen for a session is always tracked; with stored false and new
            // true, "Launcher App Disabled" is sent.
            if (!pausedStates.TryGetValue(session.SessionId, out oldPaused))
            {
                TrackMixpanelEvent(paused);
                return;
            }

            if (paused != oldPaused)
            {
                TrackMixpanelEvent(paused);
            }
        }

        private void TrackMixpanelEvent(bool paused)
        {
            const string eventDisabled = "Launcher App Disabled";
            const string eventEnabled = "Launcher App Enabled";

            // Paused maps to the disabled event, not paused to the enabled event.
            var eventName = paused ? eventDisabled : eventEnabled;
            var properties = new Dictionary<string, object>
            {
                {"App", "asfclient"}
            };
            OeMixpanelEventTracker.Instance.TrackEventAsync(eventName, properties);
        }

        private bool TryGetPausedValue(Session session, out bool paused)
        {
            if (!session.IsValid)
            {
                paused = false;
                return false;
            }

            try
            {
                // The hive is set on the shared registryAccess object on every read, so that
                // object keeps this setting afterwards.
                registryAccess.RegistryHive = RegistryHive.Users;
                string registryPath = string.Format(@"{0}\{1}", session.UserSid, RegistryPath);

                if (registryAccess.KeyExists(registryPath, RegistryView.Registry64))
                {
                    // bool.TryParse accepts only "True" or "False" in any case, with surrounding
                    // whitespace allowed; text such as "1" makes this return false with paused
                    // false.
                    return bool.TryParse(registryAccess.GetValue(registryPath, RegistryKey), out paused);
                }
            }
            catch (Exception e)
            {
                logger.Value.Error(e, "Faild to get safe shopping paused registry value.");
            }

            paused = false;
            return false;
        }

        private UpdatedEventArgs<AppStatus> CreateUpdatedEventArgs(bool paused)
        {
            var status = CreateAppStatus(paused);
            // Every update uses resource id "1" and the ACP type name of the status.
            return new UpdatedEventArgs<AppStatus>(status, "1", status.GetAcpTypeName());
        }

        private AppStatus CreateAppStatus(bool paused)
        {
            // The status holds only the "app_state" section with a single "display_text" entry.
            return new AppStatus {Section = "app_state", Value = new Dictionary<string, string>
            {
                {"display_text", GetDisplayText(paused)}
            }};
        }

        private string GetDisplayText(bool paused)
        {
            // The text comes from the service host's resource strings, picked by the paused flag.
            return paused ? ResourcesEvreBexServiceHost.SafeShoppingDisabled : ResourcesEvreBexServiceHost.SafeShoppingEnabled;
        }
    }
}
