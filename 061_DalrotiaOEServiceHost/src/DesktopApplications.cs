/*
 * Maintains a lookup from service id and user SID to installed-app entries. It is built from
 * registry repositories for the 32-bit and, on 64-bit Windows, the 64-bit machine uninstall keys,
 * plus one repository per logged-on user's hive. Start creates the machine repositories and user
 * repositories for active sessions, builds the lookup, then subscribes to manifest updates.
 * Afterwards, repository events patch the lookup, while session logon or logoff and manifest
 * updates rebuild it. A matcher whose rules come from the manifest reader maps each entry to a
 * service id, and entries it cannot map are left out. Each lookup change raises
 * ApplicationDictionaryChanged with the affected session.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using Microsoft.Win32;
using System.ServiceProcess;
using RegistryView = Dalrotia.OE.WinCore.Interface.RegistryView;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof(IServiceModule))]
    [Export(typeof(IDesktopApplications))]
    public class DesktopApplications : IDesktopApplications, IServiceModule, IDisposable
    {
        /// <summary>
        /// Used as is under the local machine hive. For a user, the SID and a backslash are
        /// prefixed and the path is read under the users hive.
        /// </summary>
        private const string UninstallRegPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        private readonly IManifestReader manifestReader;
        private readonly IAppInfoServiceMatcher appInfoServiceMatcher;
        private readonly IAppInfoRepositoryFactory appInfoRepositoryFactory;
        private readonly ISessionManager sessionManager;

        private IAppInfoRepository localMachine32BitAppInfoRepository;
        /// <summary>
        /// Stays null on a 32-bit operating system, which is why every use of it is null-checked.
        /// </summary>
        private IAppInfoRepository localMachine64BitAppInfoRepository;

        /// <summary>
        /// Keys have the form serviceId:userSid, with an empty SID part for machine-wide entries.
        /// The object also serves as the lock for every read and write of the lookup.
        /// </summary>
        private readonly AppInfoCollection appInfoCollection = new AppInfoCollection();
        /// <summary>
        /// One repository per user SID, created on first logon or at Start and removed on logoff.
        /// </summary>
        private readonly Dictionary<string, IAppInfoRepository> userRepositories = new Dictionary<string, IAppInfoRepository>();

        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        /// <summary>
        /// Set by Stop so that a later Dispose does not stop a second time.
        /// </summary>
        private bool stopped;
        /// <summary>
        /// The SID the lookup was last rebuilt for. It is null before any user is seen and after
        /// that user logs off.
        /// </summary>
        private string lastUserSid;

        [ImportingConstructor]
        public DesktopApplications(IManifestReader manifestReader, IAppInfoServiceMatcher appInfoServiceMatcher, IAppInfoRepositoryFactory appInfoRepositoryFactory, ISessionManager sessionManager)
        {
            this.manifestReader = manifestReader;
            this.appInfoServiceMatcher = appInfoServiceMatcher;
            this.appInfoRepositoryFactory = appInfoRepositoryFactory;
            this.sessionManager = sessionManager;
        }

        public event EventHandler<DesktopApplicationDictionaryChangedEventArgs>  ApplicationDictionaryChanged;

        public bool IsStarted { get; private set; }

        public string Name
        {
            get { return "DesktopApplications"; }
        }



        /// <summary>
        /// Tries the user-specific key first and then the machine-wide one. For example, service
        /// "svc" and SID s look up "svc:s", then "svc:". Before Start has completed, this returns
        /// null.
        /// </summary>
        public AppInfo GetAppInfo(string serviceId, string userSid)
        {
            if (!IsStarted)
            {
                return null;
            }

            lock (appInfoCollection)
            {
                AppInfo appInfo;
                if (appInfoCollection.TryGetValue(GetKey(serviceId, userSid), out appInfo))
                {
                    return appInfo;
                }

                if (appInfoCollection.TryGetValue(GetKey(serviceId, null), out appInfo))
                {
                    return appInfo;
                }
            }

            return null;
        }

        public bool IsApplicationInstalled(string serviceId, string userSid)
        {
            return GetAppInfo(serviceId, userSid) != null;
        }

        public bool Start()
        {
            if (IsStarted)
            {
                return true;
            }

            try
            {
                // The 32-bit machine repository is always created. Handlers are attached before
                // any read, so later changes reach the lookup.
                localMachine32BitAppInfoRepository = appInfoRepositoryFactory.CreateRegistryAppInfoRepository(RegistryHive.LocalMachine, UninstallRegPath, RegistryView.View32);
                InitializeRepository(localMachine32BitAppInfoRepository);

                if (WindowsInfo.Is64BitOperatingSystem())
                {
                    localMachine64BitAppInfoRepository = appInfoRepositoryFactory.CreateRegistryAppInfoRepository(RegistryHive.LocalMachine, UninstallRegPath, RegistryView.View64);
                    InitializeRepository(localMachine64BitAppInfoRepository);
                }

                var sessions = sessionManager.GetActiveSessions();

                // Each active session's user triggers a full rebuild for that user only. Because
                // every rebuild clears the lookup, after the loop it reflects the last session
                // whose SID differed from the one before.
                if (sessions.Any())
                {
                    foreach (var session in sessions)
                    {
                        var userSid = sessionManager.GetUserSidBySessionId((int)session);
                        UpdateOnNewUserSid(userSid);
                    }
                }

                // When no session produced a SID, the lookup is built from the machine
                // repositories alone.
                if (lastUserSid == null)
                {
                    InitializeWithoutUser();
                }

                // IsStarted is still false during the session loop above, so those rebuilds raise
                // no event. A single event for the active session is raised below instead.
                IsStarted = true;

                manifestReader.ManifestUpdated += OnManifestUpdated;

                var activeSession = sessionManager.GetActiveSession();
                if (activeSession.IsValid)
                {
                    ApplicationDictionaryChanged.SafeInvoke(this, new DesktopApplicationDictionaryChangedEventArgs(activeSession));
                }
            }
            catch (Exception e)
            {
                // Any exception during startup is logged and reported as false. If it happens
                // before IsStarted is set, GetAppInfo keeps returning null.
                logger.Value.Warn("Failed to start DesktopApplications. {0} {1}", e.Message, e.StackTrace);
                return false;
            }

            return true;
        }

        private void OnAppInfoAdded(object sender, AppInfoEventArgs eventArgs)
        {
            // Machine-wide entries have no SID and are logged as all users.
            var userSidToDisplay = string.IsNullOrEmpty(eventArgs.AppInfo.UserSid) ? "(All users)" : eventArgs.AppInfo.UserSid;
            logger.Value.Debug("AppInfoAdded {0} {1} for {2}", eventArgs.AppInfo, eventArgs.AppInfo.InstallLocation, userSidToDisplay);
            HandleAppInfoAddedEvent(eventArgs.AppInfo);
        }

        private void OnAppInfoRemoved(object sender, AppInfoEventArgs eventArgs)
        {
            var userSidToDisplay = string.IsNullOrEmpty(eventArgs.AppInfo.UserSid) ? "(All users)" : eventArgs.AppInfo.UserSid;
            logger.Value.Debug("AppInfoRemoved {0} {1} for {2}", eventArgs.AppInfo, eventArgs.AppInfo.InstallLocation, userSidToDisplay);
            HandleAppInfoRemovedEvent(eventArgs.AppInfo);
        }

        private void OnAppInfoChanged(object sender, AppInfoChangeEventArgs appInfoEventArgs)
        {
            logger.Value.Debug("AppInfoChanged from {0} to {1} {2}", appInfoEventArgs.OldAppInfo, appInfoEventArgs.NewAppInfo, appInfoEventArgs.NewAppInfo.InstallLocation);
            HandleAppInfoChangedEvent(appInfoEventArgs.OldAppInfo, appInfoEventArgs.NewAppInfo);
        }

        private void HandleAppInfoAddedEvent(AppInfo appInfo)
        {
            // Entries the matcher cannot map to a service are ignored, and no change event is
            // raised for them.
            var serviceId = appInfoServiceMatcher.GetServiceIdByAppInfo(appInfo);

            if (serviceId == null)
            {
                return;
            }

            lock (appInfoCollection)
            {
                // When a per-user install of the current user is recorded, the machine-wide entry
                // for the same service is dropped. This lets the user-specific info win.
                appInfoCollection.Add(GetKey(serviceId, appInfo.UserSid), appInfo);

                if (!string.IsNullOrEmpty(appInfo.UserSid) && appInfo.UserSid == lastUserSid)
                {
                    appInfoCollection.RemoveAll(GetKey(serviceId, null));
                }
            }

            ApplicationDictionaryChanged.SafeInvoke(this, new DesktopApplicationDictionaryChangedEventArgs(sessionManager.GetSessionByUserSid(appInfo.UserSid)));

            logger.Value.Debug("HandleAppInfoAddedEvent {0} {1} {2}", serviceId, appInfo, appInfo.InstallLocation);
        }

        private void HandleAppInfoRemovedEvent(AppInfo appInfo)
        {
            var serviceId = appInfoServiceMatcher.GetServiceIdByAppInfo(appInfo);

            if (serviceId == null)
            {
                return;
            }

            lock (appInfoCollection)
            {
                // Removes only this entry under its key, passing the entry itself as well as the
                // key.
                appInfoCollection.Remove(GetKey(serviceId, appInfo.UserSid), appInfo);
            }

            ApplicationDictionaryChanged.SafeInvoke(this, new DesktopApplicationDictionaryChangedEventArgs(sessionManager.GetSessionByUserSid(appInfo.UserSid)));
            logger.Value.Debug("HandleAppInfoRemovedEvent {0} {1} {2}", serviceId, appInfo, appInfo.InstallLocation);
        }

        private string GetKey(string serviceId, string userSid)
        {
            // A null SID concatenates as empty, so "svc" with null gives "svc:".
            return serviceId + ":" + userSid;
        }

        private void HandleAppInfoChangedEvent(AppInfo oldAppInfo, AppInfo newAppInfo)
        {
            // Old and new entries are matched separately, because a change can move an entry to
            // another service or make it gain or lose a match. For example, if the old entry
            // matched "a" and the new one matches nothing, only the removal under "a" happens.
            var newServiceId = appInfoServiceMatcher.GetServiceIdByAppInfo(newAppInfo);
            var oldServiceId = appInfoServiceMatcher.GetServiceIdByAppInfo(oldAppInfo);

            if (newServiceId == null && oldServiceId == null)
            {
                return;
            }

            // A set, so a change that keeps the same SID raises one event for that user instead of
            // two.
            var updatedUserSids = new HashSet<string>();

            lock (appInfoCollection)
            {
                if (oldServiceId != null)
                {
                    appInfoCollection.Remove(GetKey(oldServiceId, oldAppInfo.UserSid), oldAppInfo);
                    updatedUserSids.Add(oldAppInfo.UserSid);
                    logger.Value.Debug("HandleAppInfoChangedEvent removed {0} {1} {2}", oldServiceId, oldAppInfo, oldAppInfo.InstallLocation);
                }

                if (newServiceId != null)
                {
                    appInfoCollection.Add(GetKey(newServiceId, newAppInfo.UserSid), newAppInfo);
                    updatedUserSids.Add(newAppInfo.UserSid);
                    logger.Value.Debug("HandleAppInfoChangedEvent added {0} {1} {2}", newServiceId, newAppInfo, newAppInfo.InstallLocation);
                }
            }

            foreach (var userSid in updatedUserSids)
            {
                ApplicationDictionaryChanged.SafeInvoke(this, new DesktopApplicationDictionaryChangedEventArgs(sessionManager.GetSessionByUserSid(userSid)));
            }
        }

        /// <summary>
        /// Detaches the handlers from every repository and disposes each one, then forgets the user
        /// repositories.
        /// </summary>
        public bool Stop()
        {
            manifestReader.ManifestUpdated -= OnManifestUpdated;

            if (localMachine32BitAppInfoRepository != null)
            {
                UninitializeRepository(localMachine32BitAppInfoRepository);
                localMachine32BitAppInfoRepository.Dispose();
            }

            if (localMachine64BitAppInfoRepository != null)
            {
                UninitializeRepository(localMachine64BitAppInfoRepository);
                localMachine64BitAppInfoRepository.Dispose();
            }

            foreach (IAppInfoRepository appInfoRepository in userRepositories.Values)
            {
                UninitializeRepository(appInfoRepository);
                appInfoRepository.Dispose();
            }

            userRepositories.Clear();

            // Lets Dispose skip calling Stop again.
            stopped = true;

            return true;
        }

        /// <summary>
        /// Logoff stops and releases the user's repository. A new one is created if the same user
        /// logs on again.
        /// </summary>
        public void OnSessionChange(int sessionId, SessionChangeReason reason)
        {
            // Only logoff and logon are handled; all other session change reasons are ignored.
            if (reason == SessionChangeReason.SessionLogoff)
            {
                var userSid = sessionManager.GetUserSidBySessionId(sessionId);
                logger.Value.Debug("Remove app repositories for logged off user {0}", userSid);
                StopUserRepositories(userSid);
            }
            else if (reason == SessionChangeReason.SessionLogon)
            {
                var userSid = sessionManager.GetUserSidBySessionId(sessionId);
                logger.Value.Debug("Update app repositories for connected user {0}", userSid);
                UpdateOnNewUserSid(userSid);
            }
        }

        private void OnManifestUpdated(object sender, ManifestUpdatedEventArgs eventArgs)
        {
            // Manifest updates without a SID are ignored. Otherwise the matcher rules are reloaded
            // and the lookup is rebuilt for that user.
            if (eventArgs.UserSid != null)
            {
                UpdateAppInfoData(eventArgs.UserSid);
                ApplicationDictionaryChanged.SafeInvoke(this, new DesktopApplicationDictionaryChangedEventArgs(sessionManager.GetSessionByUserSid(eventArgs.UserSid)));
            }
        }

        /// <summary>
        /// Rebuilds the lookup for the given user. Switching back to the same SID as last time is a
        /// no-op, and a user's repository is created only once per logon.
        /// </summary>
        private void UpdateOnNewUserSid(string userSid)
        {
            // A null or empty SID leaves the lookup unchanged.
            if (string.IsNullOrEmpty(userSid))
            {
                logger.Value.Debug("No active user set.");
                return;
            }

            if (userSid == lastUserSid)
            {
                return;
            }

            logger.Value.Debug("Update repository for new user {0}", userSid);

            if (!userRepositories.ContainsKey(userSid))
            {
                // Handlers are attached before the first read, so changes after this point reach
                // the lookup through the event handlers.
                var repository = CreateUserRepository(userSid);
                InitializeRepository(repository);
                userRepositories[userSid] = repository;
            }

            // Rebuilds the whole lookup for this user, replacing whatever user the lookup held
            // before.
            UpdateAppInfoData(userSid);

            lastUserSid = userSid;

            // During Start, IsStarted is false, so no event fires here; Start raises one at its
            // end.
            if (IsStarted)
            {
                ApplicationDictionaryChanged.SafeInvoke(this, new DesktopApplicationDictionaryChangedEventArgs(sessionManager.GetSessionByUserSid(userSid)));
            }
        }

        private void InitializeWithoutUser()
        {
            UpdateAppInfoData(null);
        }

        private IAppInfoRepository CreateUserRepository(string userSid)
        {
            // For a SID s, the path is s, a backslash, and then the uninstall path.
            var uninstallRegistryPath = userSid + @"\" + UninstallRegPath;
            // User hives are always read through the 32-bit view, and the SID is handed to the
            // factory.
            return appInfoRepositoryFactory.CreateRegistryAppInfoRepository(RegistryHive.Users, uninstallRegistryPath, RegistryView.View32, userSid);
        }

        private void StopUserRepositories(string userSid)
        {
            IAppInfoRepository repository;

            // An unknown SID leaves the repositories untouched but still clears lastUserSid if it
            // matches.
            if (userRepositories.TryGetValue(userSid, out repository))
            {
                repository.Stop();
                UninitializeRepository(repository);
                repository.Dispose();
                userRepositories.Remove(userSid);
            }

            // Clearing lastUserSid means the same user's next logon is not skipped and rebuilds
            // the lookup.
            if (userSid == lastUserSid)
            {
                lastUserSid = null;
            }
        }

        private void UpdateAppInfoData(string userSid)
        {
            // Matcher rules are reloaded first, so the rebuild maps entries with the current
            // manifest.
            UpdateMatcher();
            UpdateAppInfoDictionary(userSid);
        }

        private void UpdateAppInfoDictionary(string userSid)
        {
            var appInfos = new List<AppInfo>();

            // This requires the 32-bit machine repository to exist, which Start creates before any
            // rebuild.
            appInfos.AddRange(localMachine32BitAppInfoRepository.GetAppInfos());

            if (localMachine64BitAppInfoRepository != null)
            {
                appInfos.AddRange(localMachine64BitAppInfoRepository.GetAppInfos());
            }

            // Machine entries that also appear in this user's hive are removed by AppInfo.Same, so each
            // app is listed once, with the user entry kept.
            Exclude(appInfos, userRepositories.Where(pair => pair.Key == userSid).Select(pair => pair.Value));

            // User entries are appended after the exclusion. With a null SID, none are added.
            appInfos.AddRange(GetAppInfosForUser(userSid));

            lock (appInfoCollection)
            {
                // Clearing and refilling happen inside one lock, so GetAppInfo never sees a
                // half-built lookup.
                appInfoCollection.Clear();
                UpdateAppInfoDictionary(appInfos);
            }
        }

        private void Exclude(List<AppInfo> appInfos, IEnumerable<IAppInfoRepository> reposToExclude)
        {
            foreach (var reposToExclude1 in reposToExclude)
            {
                foreach (var app in reposToExclude1.GetAppInfos())
                {
                    // Only the first machine entry that is Same as each user entry is removed. If
                    // two machine entries match one user entry, one of them stays.
                    var info = appInfos.FirstOrDefault(i => i.Same(app));

                    if (info != null)
                    {
                        appInfos.Remove(info);
                    }
                }
            }
        }

        private IEnumerable<AppInfo> GetAppInfosForUser(string userSid)
        {
            var appInfos = new List<AppInfo>();

            IAppInfoRepository repository;
            // A null SID or a SID without a repository yields an empty list.
            if (userSid != null && userRepositories.TryGetValue(userSid, out repository))
            {
                appInfos.AddRange(repository.GetAppInfos());
            }

            return appInfos;
        }

        private void UpdateAppInfoDictionary(IEnumerable<AppInfo> appInfos)
        {
            if (appInfos == null)
            {
                return;
            }

            foreach (var appInfo in appInfos)
            {
                // Entries the current rules cannot map to a service are skipped.
                var serviceId = appInfoServiceMatcher.GetServiceIdByAppInfo(appInfo);
                if (serviceId != null)
                {
                    appInfoCollection.Add(GetKey(serviceId, appInfo.UserSid), appInfo);
                }
            }
        }

        private void UpdateMatcher()
        {
            var appInfoDictionary = manifestReader.GetServiceModelDictionary();
            appInfoServiceMatcher.UpdateRules(appInfoDictionary);
        }

        /// <summary>
        /// Every repository created here is attached to the same three handlers, and
        /// UninitializeRepository detaches exactly these.
        /// </summary>
        private void InitializeRepository(IAppInfoRepository appInfoRepository)
        {
            appInfoRepository.AppInfoAdded += OnAppInfoAdded;
            appInfoRepository.AppInfoRemoved += OnAppInfoRemoved;
            appInfoRepository.AppInfoChanged += OnAppInfoChanged;
        }

        private void UninitializeRepository(IAppInfoRepository appInfoRepository)
        {
            appInfoRepository.AppInfoAdded -= OnAppInfoAdded;
            appInfoRepository.AppInfoRemoved -= OnAppInfoRemoved;
            appInfoRepository.AppInfoChanged -= OnAppInfoChanged;
        }


        #region IDisposable implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Does nothing when called with false or after Stop has already run.
            if (!disposing || stopped)
            {
                return;
            }

            Stop();
        }

        #endregion IDisposable implementation
    }
}
