/*
 * Tracks which installed desktop applications match service modules for the logged-on user, and
 * reports installs, uninstalls and changes. Start builds registry repositories for the machine's
 * 32-bit uninstall key, for the 64-bit one on 64-bit Windows, and for the current user's key under
 * HKEY_USERS. Their events are mapped through the service matcher into the current user's
 * dictionary of service id to AppInfo and then raised again. A user change, or a change in the
 * stored service models, reloads the matcher rules from that user's models and rebuilds the
 * dictionary from all repositories; GetAppInfo looks up that dictionary by service id and user
 * SID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.ServiceProcess;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using Microsoft.Win32;
using RegistryView = Dalrotia.OE.WinCore.Interface.RegistryView;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof(IServiceModule))]
    [Export(typeof(IDesktopApplications))]
    public class DesktopApplications : IDesktopApplications, IServiceModule, IDisposable
    {
        private const string UninstallRegPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        /// <summary>
        /// Maps a user SID to that user's service-id-to-AppInfo dictionary; each inner dictionary
        /// is also the lock object for its own contents.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, AppInfo>> userAppInfoDictionaries = new Dictionary<string, Dictionary<string, AppInfo>>();
        private readonly IServiceModelListStorage serviceModelListStorage;
        private readonly IAppInfoServiceMatcher appInfoServiceMatcher;
        private readonly IAppInfoRepositoryFactory appInfoRepositoryFactory;
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        private IAppInfoRepository localMachine32BitAppInfoRepository;
        private IAppInfoRepository localMachine64BitAppInfoRepository;
        /// <summary>
        /// Uninstall repository for the current user only; it is replaced whenever a different user
        /// SID becomes current.
        /// </summary>
        private IAppInfoRepository userAppInfoRepository;
        /// <summary>
        /// SID whose dictionary receives repository events; null when no user is logged on, which
        /// makes HandleAppInfoEvent ignore every event.
        /// </summary>
        private string currentUserSid;
        /// <summary>
        /// Set only at the end of a successful Start; ApplicationDictionaryChanged is raised only
        /// once it is true.
        /// </summary>
        private bool started;
        /// <summary>
        /// Set by Stop so Dispose does not stop a second time.
        /// </summary>
        private bool stopped;

        public event EventHandler<DesktopApplicationEventArgs> ApplicationInstalled;
        public event EventHandler<DesktopApplicationEventArgs> ApplicationUninstalled;
        public event EventHandler<DesktopApplicationEventArgs> ApplicationChanged;
        public event EventHandler<EventArgs> ApplicationDictionaryChanged;

        [ImportingConstructor]
        public DesktopApplications(IServiceModelListStorage serviceModelListStorage, IAppInfoServiceMatcher appInfoServiceMatcher, IAppInfoRepositoryFactory appInfoRepositoryFactory)
        {
            this.serviceModelListStorage = serviceModelListStorage;
            this.appInfoServiceMatcher = appInfoServiceMatcher;
            this.appInfoRepositoryFactory = appInfoRepositoryFactory;

            // Subscribed at construction, so a model change before Start reaches
            // OnServiceModelDictionaryChanged, which does nothing while no current user SID is
            // set.
            this.serviceModelListStorage.ServiceModelDictionaryChanged += this.OnServiceModelDictionaryChanged;
        }

        public bool IsStarted
        {
            get { return this.started; }
        }

        public string Name
        {
            get { return "DesktopApplications"; }
        }

        public AppInfo GetAppInfo(string serviceId, string userSid)
        {
            // Nothing is looked up before Start has succeeded, or for a blank SID.
            if (!this.started)
            {
                return null;
            }

            if (StringUtil.IsNullOrWhiteSpace(userSid))
            {
                return null;
            }

            Dictionary<string, AppInfo> appInfoDictionary = this.GetAppInfoDictionary(userSid);
            // An unknown SID makes that user current: a new user repository is created, and the
            // matcher and dictionary are rebuilt for that user before the second lookup.
            if (appInfoDictionary == null)
            {
                this.UpdateOnNewUserSid(userSid);
                appInfoDictionary = this.GetAppInfoDictionary(userSid);
            }

            if (appInfoDictionary == null)
            {
                return null;
            }

            AppInfo appInfo;
            lock (appInfoDictionary)
            {
                appInfoDictionary.TryGetValue(serviceId, out appInfo);
            }

            return appInfo;
        }

        public bool Start()
        {
            if (this.started)
            {
                return true;
            }

            try
            {
                // The 32-bit repository is created first and the 64-bit one only on a 64-bit OS,
                // so localMachine64BitAppInfoRepository stays null on 32-bit Windows and later
                // code checks for that.
                this.localMachine32BitAppInfoRepository = this.appInfoRepositoryFactory.CreateRegistryAppInfoRepository(RegistryHive.LocalMachine, UninstallRegPath, RegistryView.Registry32);
                this.InitializeRepository(this.localMachine32BitAppInfoRepository);

                if (WindowsInfo.Is64BitOperatingSystem())
                {
                    this.localMachine64BitAppInfoRepository = this.appInfoRepositoryFactory.CreateRegistryAppInfoRepository(RegistryHive.LocalMachine, UninstallRegPath, RegistryView.Registry64);
                    this.InitializeRepository(this.localMachine64BitAppInfoRepository);
                }

                // Runs while started is still false, so UpdateOnNewUserSid raises no
                // ApplicationDictionaryChanged; the single event is raised below, after started is
                // set.
                this.UpdateOnNewUserSid(SessionUtils.GetLoggedOnUserSid());

                this.logger.Value.Debug("DesktopApplications started");

                this.started = true;

                this.ApplicationDictionaryChanged.SafeInvoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                // On an exception the failure is only logged: started stays false and Start still
                // returns true.
                this.logger.Value.Warn("Failed to start DesktopApplications. {0} {1}", ex.Message, ex.StackTrace);
            }

            return true;
        }

        private void OnAppInfoAdded(object sender, AppInfoEventArgs appInfoEventArgs)
        {
            this.logger.Value.Debug("AppInfoAdded {0} ({1}) {2}", appInfoEventArgs.AppInfo.DisplayName, appInfoEventArgs.AppInfo.DisplayVersion, appInfoEventArgs.AppInfo.InstallLocation);
            this.HandleAppInfoEvent(this.ApplicationInstalled, appInfoEventArgs.AppInfo, false);
        }

        private void OnAppInfoRemoved(object sender, AppInfoEventArgs appInfoEventArgs)
        {
            this.logger.Value.Debug("AppInfoRemoved {0} ({1}) {2}", appInfoEventArgs.AppInfo.DisplayName, appInfoEventArgs.AppInfo.DisplayVersion, appInfoEventArgs.AppInfo.InstallLocation);
            this.HandleAppInfoEvent(this.ApplicationUninstalled, appInfoEventArgs.AppInfo, true);
        }

        private void OnAppInfoChanged(object sender, AppInfoEventArgs appInfoEventArgs)
        {
            this.logger.Value.Debug("AppInfoChanged {0} ({1}) {2}", appInfoEventArgs.AppInfo.DisplayName, appInfoEventArgs.AppInfo.DisplayVersion, appInfoEventArgs.AppInfo.InstallLocation);
            this.HandleAppInfoEvent(this.ApplicationChanged, appInfoEventArgs.AppInfo, false);
        }

        /// <summary>
        /// Events from every repository land here. An AppInfo with no matching service id is
        /// ignored. A match updates or removes that id in the current user's dictionary only, and
        /// the outward event is raised while that dictionary is locked, so handlers see it already
        /// updated.
        /// </summary>
        private void HandleAppInfoEvent(EventHandler<DesktopApplicationEventArgs> eventHandler, AppInfo appInfo, bool removed)
        {
            string serviceIdentifier = this.appInfoServiceMatcher.GetServiceIdByAppInfo(appInfo);
            if (serviceIdentifier == null)
            {
                return;
            }

            string userSid = this.currentUserSid;
            Dictionary<string, AppInfo> appInfoDictionary = userSid == null ? null : this.GetAppInfoDictionary(userSid);
            if (appInfoDictionary == null)
            {
                return;
            }

            lock (appInfoDictionary)
            {
                if (!removed)
                {
                    appInfoDictionary[serviceIdentifier] = appInfo;
                }
                else
                {
                    appInfoDictionary.Remove(serviceIdentifier);
                }

                eventHandler.SafeInvoke(this, new DesktopApplicationEventArgs(appInfo, serviceIdentifier));
            }

            this.logger.Value.Debug("HandleAppInfoEvent {0} {1} ({2}) {3}", serviceIdentifier, appInfo.DisplayName, appInfo.DisplayVersion, appInfo.InstallLocation);
        }

        /// <summary>
        /// Disposes each repository that was created; the user repository is the one for the latest
        /// user.
        /// </summary>
        public bool Stop()
        {
            if (this.localMachine32BitAppInfoRepository != null)
            {
                this.localMachine32BitAppInfoRepository.Dispose();
            }

            if (this.localMachine64BitAppInfoRepository != null)
            {
                this.localMachine64BitAppInfoRepository.Dispose();
            }

            if (this.userAppInfoRepository != null)
            {
                this.userAppInfoRepository.Dispose();
            }

            this.stopped = true;

            return true;
        }

        /// <summary>
        /// Logoff clears the current SID, so repository events are dropped until the next logon. A
        /// logon or console connect reads the logged-on SID, and because the current SID is null
        /// after a logoff, logging on again as the same user still rebuilds.
        /// </summary>
        public void OnSessionChange(int sessionId, SessionChangeReason reason)
        {
            if (reason == SessionChangeReason.SessionLogoff)
            {
                this.logger.Value.Debug("DesktopApplications session changed - log off");
                this.currentUserSid = null;
            }

            if (reason == SessionChangeReason.ConsoleConnect || reason == SessionChangeReason.SessionLogon)
            {
                string loggedOnUserSid = SessionUtils.GetLoggedOnUserSid();
                if (!String.IsNullOrEmpty(loggedOnUserSid))
                {
                    this.UpdateOnNewUserSid(loggedOnUserSid);
                }
            }
        }

        /// <summary>
        /// Returns null when no dictionary exists for the SID yet.
        /// </summary>
        private Dictionary<string, AppInfo> GetAppInfoDictionary(string userSid)
        {
            Dictionary<string, AppInfo> appInfoDictionary;
            if (!this.userAppInfoDictionaries.TryGetValue(userSid, out appInfoDictionary))
            {
                return null;
            }

            return appInfoDictionary;
        }

        private void OnServiceModelDictionaryChanged(object sender, EventArgs eventArgs)
        {
            // With no current user there is nothing to rebuild; otherwise the new models reset the
            // matcher and the dictionary for that user.
            if (this.currentUserSid != null)
            {
                this.UpdateAppInfoData(this.currentUserSid);

                if (this.started)
                {
                    this.ApplicationDictionaryChanged.SafeInvoke(this, EventArgs.Empty);
                }
            }
        }

        private void UpdateOnNewUserSid(string userSid)
        {
            if (String.IsNullOrEmpty(userSid))
            {
                this.logger.Value.Debug("No active user set.");
                this.currentUserSid = null;
                return;
            }

            // The same SID again is a no-op, so repeated logon notifications do not recreate the
            // user repository.
            if (this.currentUserSid == userSid)
            {
                return;
            }

            this.logger.Value.Debug("Update repository for new user {0}", userSid);

            this.UpdateUserAppInfoRepository(userSid);
            this.UpdateAppInfoData(userSid);

            // Until this assignment, repository events still go to the previous user's dictionary.
            this.currentUserSid = userSid;

            if (this.started)
            {
                this.ApplicationDictionaryChanged.SafeInvoke(this, EventArgs.Empty);
            }
        }

        private void UpdateAppInfoData(string userSid)
        {
            // The matcher rules must be loaded for this user before the dictionary is filled,
            // because filling maps each AppInfo through the matcher.
            this.UpdateMatcher(userSid);
            this.UpdateAppInfoDictionary(userSid);
        }

        private void UpdateAppInfoDictionary(string userSid)
        {
            Dictionary<string, AppInfo> appInfoDictionary;
            // The outer map is locked only to get or create the user's entry; the refill below
            // locks just that user's dictionary.
            lock (this.userAppInfoDictionaries)
            {
                appInfoDictionary = this.GetAppInfoDictionary(userSid);
                if (appInfoDictionary == null)
                {
                    appInfoDictionary = new Dictionary<string, AppInfo>();
                    this.userAppInfoDictionaries[userSid] = appInfoDictionary;
                }
            }

            lock (appInfoDictionary)
            {
                // Clearing and refilling under one lock keeps GetAppInfo and HandleAppInfoEvent
                // from seeing a half-built dictionary. Sources are applied in the order 32-bit
                // machine, 64-bit machine, current user, and later writes win: if service id S
                // matches entries in both the 32-bit key and the user key, the user's AppInfo is
                // kept. The first GetAppInfos call on a repository also triggers its initial
                // registry read.
                appInfoDictionary.Clear();

                this.UpdateAppInfoDictionary(this.localMachine32BitAppInfoRepository.GetAppInfos(), appInfoDictionary);

                if (this.localMachine64BitAppInfoRepository != null)
                {
                    this.UpdateAppInfoDictionary(this.localMachine64BitAppInfoRepository.GetAppInfos(), appInfoDictionary);
                }

                if (this.userAppInfoRepository != null)
                {
                    this.UpdateAppInfoDictionary(this.userAppInfoRepository.GetAppInfos(), appInfoDictionary);
                }
            }
        }

        /// <summary>
        /// Add serviceId / AppInfo entries to appInfoDictionary for each appInfo in appInfos which match to a serviceIdentifier of Service Module.
        /// </summary>
        private void UpdateAppInfoDictionary(IEnumerable<AppInfo> appInfos, Dictionary<string, AppInfo> appInfoDictionary)
        {
            if (appInfos == null)
            {
                return;
            }

            foreach (AppInfo appInfo in appInfos)
            {
                // Several AppInfos that match one service id overwrite each other, and the last
                // one in the sequence stays.
                string serviceIdentifier = this.appInfoServiceMatcher.GetServiceIdByAppInfo(appInfo);
                if (serviceIdentifier != null)
                {
                    appInfoDictionary[serviceIdentifier] = appInfo;
                }
            }
        }

        private void UpdateUserAppInfoRepository(string userSid)
        {
            // The path is relative to HKEY_USERS, the SID followed by the uninstall path, for
            // example "<sid>\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", and it is read
            // in the default registry view.
            this.userAppInfoRepository = this.appInfoRepositoryFactory.CreateRegistryAppInfoRepository(RegistryHive.Users, Path.Combine(userSid, UninstallRegPath),
                RegistryView.Default);
            this.InitializeRepository(this.userAppInfoRepository);
        }

        private void UpdateMatcher(string userSid)
        {
            ServiceModelDictionary serviceModelDictionary = this.serviceModelListStorage.GetServiceModelDictionary(userSid);
            this.appInfoServiceMatcher.UpdateRules(serviceModelDictionary);
        }

        /// <summary>
        /// Routes a repository's three events to the handlers that turn them into
        /// ApplicationInstalled, ApplicationUninstalled and ApplicationChanged.
        /// </summary>
        private void InitializeRepository(IAppInfoRepository appInfoRepository)
        {
            appInfoRepository.AppInfoAdded += this.OnAppInfoAdded;
            appInfoRepository.AppInfoRemoved += this.OnAppInfoRemoved;
            appInfoRepository.AppInfoChanged += this.OnAppInfoChanged;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Skips work when Stop already ran, so repositories are not disposed twice through
            // this path.
            if (!disposing || this.stopped)
            {
                return;
            }

            this.Stop();
        }
    }
}
