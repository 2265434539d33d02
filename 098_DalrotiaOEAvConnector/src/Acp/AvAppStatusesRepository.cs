/*
 * Serves the antivirus app status as a list of four resources (last scan, modules, about, app
 * state), built from a status reporter, the event reader and the restart monitor, and caches that
 * list until a change makes it stale. Start subscribes to antivirus activity notifications and
 * attaches to the restart monitor. Both sources call one throttled handler, which clears the
 * cache, re-reads through ReadAll and raises OnUpdated for each resource. A failed re-read doubles
 * the throttle interval and schedules another try; a successful one resets the interval to its
 * default. Stop detaches both sources and clears the started flag, so later throttled calls do
 * nothing.
 */
namespace Dalrotia.OE.AvConnector.Acp
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Net;

    using Dalrotia.Acp;
    using Dalrotia.Acp.Extensions;
    using Dalrotia.Acp.Messages.JsonApi;
    using Dalrotia.OE.AvConnector.Interface;
    using Dalrotia.OE.AvConnector.Interface.Acp;
    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.AcpMessageProvider;
    using Dalrotia.OE.WinCore.AcpSubstitute.InstalledApplication;
    using Dalrotia.OE.WinCore.Extensions;
    using Dalrotia.OE.WinCore.Interface;
    using Dalrotia.OE.WinCore.Utility;

    using Models;

    using ILogger = Dalrotia.OE.WinCore.Interface.ILogger;
    using Path = System.IO.Path;

    /// <summary>
    /// The attributes export the class for composition under IAvAppStatusesRepository and tie it to
    /// the "antivirus" host, the "/app-statuses" path and a version-bounded registration condition.
    /// </summary>
    [Export(typeof(IAvAppStatusesRepository))]
    [SubstituteRepository(Host = "antivirus", Path = "/app-statuses")]
    [SubstituteRegistrationCondition(AppPrototype = "antivirus", MaxVersion = "15.0.26.999999")]
    public class AvAppStatusesRepository : BaseResourceRepository<AvAppStatus>, IAvAppStatusesRepository
    {
        /// <summary>
        /// The logger is created only when Value is first read.
        /// </summary>
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        private readonly IAcpMessageBroker acpMessageBroker;

        private readonly IAvEventReader avEventReader;

        private readonly IAvStatusReporterFactory avStatusReporterFactory;

        private readonly IAvAvailabiliyProvider avAvailabiliyProvider;

        /// <summary>
        /// Watches the product configuration directory. It is created in the constructor, started
        /// lazily by TryStartRestartMonitor and disposed only in Dispose.
        /// </summary>
        private readonly AvRestartPendingMonitor restartMonitor;

        private readonly IAvInstallLocationProvider avInstallLocationProvider;

        /// <summary>
        /// Called with the current interval both by activity notifications and by restart-required
        /// changes; it eventually runs OnAvStatusChange.
        /// </summary>
        private readonly Action<TimeSpan> throttledStatusChangedEventHandler;

        /// <summary>
        /// Value that currentThrottleInterval returns to after a successful refresh: two seconds
        /// through the public constructor.
        /// </summary>
        private readonly TimeSpan defaultThrottleInterval;

        /// <summary>
        /// The most recent non-firewall activity event. It is loaded from the event reader on the
        /// first read if still null. Without it the app_state section is omitted, and the read then
        /// fails the four-section check.
        /// </summary>
        private WinAvEvent lastAvEvent;

        /// <summary>
        /// Kept so that Stop can remove the same subscription that Start created.
        /// </summary>
        private string avActivitiesSubscriptionId;

        /// <summary>
        /// Null means stale. It is assigned only after a read that yields exactly four sections, so
        /// failed reads leave it null and the next call reads again.
        /// </summary>
        private List<Resource<AvAppStatus>> resultCache;

        /// <summary>
        /// Serializes the actual status read so concurrent ReadAll calls on a stale cache perform
        /// only one read.
        /// </summary>
        private readonly object avReadStatusInProgressLockObject = new object();

        /// <summary>
        /// Set only after the file watcher starts successfully. Until then every Start and ReadAll
        /// attempts it again.
        /// </summary>
        private bool monitorsStarted;

        /// <summary>
        /// Doubles on each failed refresh, for example 2s, then 4s, then 8s, and returns to the
        /// default after a success.
        /// </summary>
        private TimeSpan currentThrottleInterval;

        private bool disposed;

        /// <summary>
        /// Gates OnAvStatusChange so throttled calls arriving after Stop, or before Start, are
        /// ignored.
        /// </summary>
        private bool started;

        /// <summary>
        /// Initializes a new instance of the <see cref="AvAppStatusesRepository" /> class.
        /// </summary>
        /// <param name="acpMessageBroker">The acp message broker.</param>
        /// <param name="avEventReader">The av event reader.</param>
        /// <param name="avStatusReporterFactory">av status reporter factory.</param>
        /// <param name="avAvailabiliyProvider">av availability provider.</param>
        /// <param name="avInstallLocationProvider">av install location provider</param>
        [ImportingConstructor]
        public AvAppStatusesRepository(IAcpMessageBroker acpMessageBroker, IAvEventReader avEventReader, IAvStatusReporterFactory avStatusReporterFactory, IAvAvailabiliyProvider avAvailabiliyProvider, IAvInstallLocationProvider avInstallLocationProvider)
            : this(acpMessageBroker, avEventReader, avStatusReporterFactory, avAvailabiliyProvider, avInstallLocationProvider, TimeSpan.FromSeconds(2))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AvAppStatusesRepository" /> class.
        /// </summary>
        /// <param name="acpMessageBroker">The acp message broker.</param>
        /// <param name="avEventReader">The av event reader.</param>
        /// <param name="avStatusReporterFactory">av status reporter factory.</param>
        /// <param name="avAvailabiliyProvider">av availability provider.</param>
        /// <param name="avInstallLocationProvider">av install location provider</param>
        /// <param name="throttleTimeSpan">Throttle time span.</param>
        internal AvAppStatusesRepository(IAcpMessageBroker acpMessageBroker, IAvEventReader avEventReader, IAvStatusReporterFactory avStatusReporterFactory, IAvAvailabiliyProvider avAvailabiliyProvider, IAvInstallLocationProvider avInstallLocationProvider, TimeSpan throttleTimeSpan)
        {
            this.acpMessageBroker = acpMessageBroker;
            this.avEventReader = avEventReader;
            this.avStatusReporterFactory = avStatusReporterFactory;
            this.avAvailabiliyProvider = avAvailabiliyProvider;
            this.avInstallLocationProvider = avInstallLocationProvider;

            // The monitor is built here but its file watcher is not started, because the directory
            // may not exist before the product is installed.
            this.restartMonitor = new AvRestartPendingMonitor(AvProductInfo.ConfigurationDirectory);

            this.defaultThrottleInterval = throttleTimeSpan;
            this.currentThrottleInterval = this.defaultThrottleInterval;

            // The parameterless status handler is wrapped into a throttled delegate that takes its
            // interval per call, which allows the back-off to change the interval at run time.
            this.throttledStatusChangedEventHandler = new Action(this.OnAvStatusChange).Throttle();
        }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        public void Start()
        {
            // Activity notifications are subscribed before the restart event is hooked; both lead
            // to the same throttled refresh.
            this.SubscribeForAvActivities();
            this.restartMonitor.RestartRequired += this.OnRestartRequiredStateChanged;

            // This does nothing if the product is not installed or the watcher fails; ReadAll
            // retries later.
            this.TryStartRestartMonitor();
            this.started = true;
        }

        /// <summary>
        /// Stops this instance.
        /// </summary>
        public void Stop()
        {
            // Only the handler is detached; the file watcher keeps running until Dispose.
            this.restartMonitor.RestartRequired -= this.OnRestartRequiredStateChanged;
            this.UnsubscribeFromResources();
            this.started = false;
        }

        /// <summary>
        /// Reads all resources from the AV.
        /// </summary>
        /// <param name="filter">The filter to be applied.</param>
        /// <returns>A list of AV app status resources.</returns>
        public override List<Resource<AvAppStatus>> ReadAll(string filter)
        {
            // When the availability provider denies access, the method fails with Forbidden before
            // touching the cache or the monitor.
            if (!this.CanGetAvState())
            {
                throw new ResourceReadException(HttpStatusCode.Forbidden);
            }

            this.TryStartRestartMonitor();

            // Checked outside the lock to skip locking on cache hits and checked again inside it
            // so a thread that waited does not repeat a read another thread just completed.
            if (this.resultCache == null)
            {
                lock (this.avReadStatusInProgressLockObject)
                {
                    if (this.resultCache == null)
                    {
                        var resultSections = this.ReadAppStatusFromAv();

                        // Sections are added conditionally, so a null result from an invalid
                        // status, or any missing section, gives a count other than four and throws
                        // Forbidden. In the null case the count is null, which is also not equal
                        // to four.
                        if (resultSections?.Count != 4)
                        {
                            var resultException = new ResourceReadException(HttpStatusCode.Forbidden, new Error
                            {
                                Title = "App Status is empty or incomplete",
                                Detail = $"Excepted 4 sections, but got {resultSections?.Count}"
                            });
                            throw resultException;
                        }

                        this.resultCache = resultSections;
                    }
                }
            }

            // Every caller receives the same cached list instance until ClearCache runs.
            return this.resultCache;
        }

        /// <summary>
        /// A new id is issued on each wrap, so resource ids differ after every re-read.
        /// </summary>
        private static Resource<AvAppStatus> WrapAvAppStatusInResource(AvAppStatus avAppStatus)
        {
            var result = new Resource<AvAppStatus>
                         {
                             Type = avAppStatus.GetAcpTypeName(),
                             Id = UniqueIdProvider.Get(),
                             Attributes = avAppStatus
                         };

            return result;
        }

        private void TryStartRestartMonitor()
        {
            // This skips when the watcher already runs or the product is absent, so at most one
            // successful start happens.
            if (this.monitorsStarted || !AvProductInfo.IsInstalled())
            {
                return;
            }

            try
            {
                this.restartMonitor.StartFileWatcher();
                this.monitorsStarted = true;
            }
            catch (Exception e)
            {
                // The failure is only logged, and monitorsStarted stays false so a later call
                // tries again.
                this.logger.Value.Error($"Av restart monitor failed to start . Possibly directory does not exist: \"{AvProductInfo.ConfigurationDirectory}\"", e);
            }
        }

        private void OnRestartRequiredStateChanged(object sender, EventArgs<bool> e)
        {
            // The changed restart state affects the app_state status text, so a refresh is
            // scheduled.
            this.throttledStatusChangedEventHandler(this.currentThrottleInterval);
        }

        private void ClearCache()
        {
            this.resultCache = null;
        }

        /// <summary>
        /// Returns null for invalid status data. Otherwise it returns the sections in the order
        /// last scan, modules, about and app state, each present only when its source data exists.
        /// </summary>
        private List<Resource<AvAppStatus>> ReadAppStatusFromAv()
        {
            var appStatuses = new List<Resource<AvAppStatus>>();
            ServiceStatus<AvStatusData> statusData;
            // The reporter is created for the current install location and disposed as soon as the
            // status is read; the event repository is initialized with it first because
            // initialization needs its product id.
            using (var statusReporter = this.avStatusReporterFactory.Create(this.avInstallLocationProvider.GetInstallLocation()))
            {
                this.InitializeAvEventRepository(statusReporter);
                statusData = statusReporter.GetStatus();
            }

            if (!this.IsStatusDataValid(statusData))
            {
                return null;
            }

            // Loaded from the reader only once; after that, lastAvEvent changes only through
            // activity notifications.
            if (this.lastAvEvent == null)
            {
                this.lastAvEvent = this.avEventReader.GetLastAppStatusRelevantEvent();
            }

            var lastScanSection = this.CreateLastScanSection();
            if (lastScanSection != null)
            {
                appStatuses.Add(WrapAvAppStatusInResource(lastScanSection));
            }

            if (statusData.Status.Services != null)
            {
                var modulesAcp = this.CreateModulesSection(statusData.Status.Services);
                appStatuses.Add(WrapAvAppStatusInResource(modulesAcp));
            }

            if (statusData.Status.GeneralInfoData != null)
            {
                var aboutAcp = this.CreateAboutSection(statusData.Status.GeneralInfoData);
                appStatuses.Add(WrapAvAppStatusInResource(aboutAcp));
            }

            // App state needs both an event for its display text and the services data for its
            // systray and overall status.
            if (this.lastAvEvent != null && statusData.Status.Services != null)
            {
                var appStateAcp = this.CreateAppStateSection(this.lastAvEvent, statusData.Status.Services);
                appStatuses.Add(WrapAvAppStatusInResource(appStateAcp));
            }

            return appStatuses;
        }

        private bool IsStatusDataValid(ServiceStatus<AvStatusData> statusData)
        {
            if (statusData?.Status.GeneralInfoData == null || statusData.Status.GeneralInfoData.VDFVersion == "0.0.0.0")
            {
                return false;
            }

            return true;
        }

        private void InitializeAvEventRepository(IAvStatusReporter statusReporter)
        {
            // Resolved from the composition container on every read; a null result skips
            // initialization silently.
            var avEventRepo = DiContainer.CompositionContainer.GetExportedValue<IAvEventRepository>();
            // It passes the event database path, a "Dalrotia" folder under the common application
            // data folder, the reporter's product id and the install location.
            avEventRepo?.Initialize(AvProductInfo.EventDatabaseFilePath, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalrotia"), statusReporter.GetProductId(), this.avInstallLocationProvider.GetInstallLocation());
        }

        private bool CanGetAvState()
        {
            return this.avAvailabiliyProvider.CanGetAvState();
        }

        private AvAppStatus CreateAboutSection(AvGeneralInfoData avGeneralInfoData)
        {
            return new AvAppStatus("about")
                   {
                       Source = "connect_client_fallback",
                       SectionValue = new AvAboutModel
                                      {
                                          InstallDir = this.avInstallLocationProvider.GetInstallLocation(),
                                          IsServerOs = WindowsInfo.OsType == OsType.Server,
                                          LastUpdate = AvStatusConverter.DateTimeFromUnixTime(avGeneralInfoData.LastUpdateDate),
                                          LicenseExpirationDate = AvStatusConverter.DateTimeFromUnixTime(avGeneralInfoData.LicenseExpirationDate),
                                          LicenseSerial = avGeneralInfoData.SerialNumber,
                                          LicenseType = AvStatusConverter.GetLicenseTypeString(avGeneralInfoData.LicenseType),
                                          ProductId = avGeneralInfoData.ProductId,
                                          VdfDate = AvStatusConverter.DateTimeFromUnixTime(avGeneralInfoData.VDFLastUpdate),
                                          Version = avGeneralInfoData.ProductVersion
                                      }
                   };
        }

        private AvAppStatus CreateModulesSection(AvServicesStatusData servicesStatusData)
        {
            // Update and License are always reported as "unknown", because they are passed a fixed
            // Unknown value instead of service data.
            return new AvAppStatus("modules")
                   {
                       Source = "connect_client_fallback",
                       SectionValue = new AvModulesModel
                                      {
                                          Guard = this.GetModuleStatusAsString(servicesStatusData.GuardStatus),
                                          Update = this.GetModuleStatusAsString((int)AvModuleStatus.Unknown),
                                          License = this.GetModuleStatusAsString((int)AvModuleStatus.Unknown),
                                          MailGuard = this.GetModuleStatusAsString(servicesStatusData.MailguardStatus),
                                          Firewall = this.GetModuleStatusAsString(servicesStatusData.FirewallStatus),
                                          WebGuard = this.GetModuleStatusAsString(servicesStatusData.WebGuardStatus),
                                      }
                   };
        }

        private AvAppStatus CreateLastScanSection()
        {
            // A null scan result makes this section absent, which in turn fails ReadAll's
            // four-section check.
            var lastScanResult = this.avEventReader.GetLastScanResult();

            if (lastScanResult == null)
            {
                return null;
            }

            var lastScanSection = new LastScanSection
                                {
                                    Date = AvStatusConverter.DateTimeFromUnixTime(lastScanResult.Date),
                                    Result = new AvScanResultModel()
                                             {
                                                 Files = lastScanResult.ScanResult.Files,
                                                 Errors = lastScanResult.ScanResult.Errors,
                                                 Folders = lastScanResult.ScanResult.Folders,
                                                 Malware = lastScanResult.ScanResult.Malware
                                             }
                                };

            return new AvAppStatus("last_scan")
                   {
                       Source = "connect_client_fallback",
                       SectionValue = lastScanSection
                   };
        }

        private AvAppStatus CreateAppStateSection(WinAvEvent winAvEvent, AvServicesStatusData servicesStatusData)
        {
            return new AvAppStatus("app_state")
                   {
                       Source = "connect_client_fallback",
                       SectionValue = new AvAppStateModel
                                      {
                                          DisplayText = $"{this.FormatEventDateTime(winAvEvent.DateTime)}: {winAvEvent.Title}",
                                          SystrayState = servicesStatusData.SystrayStatus == 0 ? "not_ok" : "ok",
                                          Status = this.GetAvStatus(servicesStatusData),
                                          LastEventId = winAvEvent.EventId,
                                          LastEventDate = winAvEvent.Date
                                      }
                   };
        }

        private string GetModuleStatusAsString(int statusAsInt)
        {
            // Any integer without a matching case, including Unknown, falls through to "unknown".
            var status = (AvModuleStatus)statusAsInt;
            switch (status)
            {
                case AvModuleStatus.Installed:
                    return "enabled";
                case AvModuleStatus.Disabled:
                    return "disabled";
                case AvModuleStatus.NotInstalled:
                    return "not_installed";
                case AvModuleStatus.Stopped:
                    return "stopped";
                default:
                    return "unknown";
            }
        }

        private string GetAvStatus(AvServicesStatusData servicesStatusData)
        {
            // A pending reboot overrides everything else: with a reboot pending and SystrayStatus
            // 1 the result is still "restart_required".
            if (this.restartMonitor.IsRebootPending())
            {
                return "restart_required";
            }

            // Any non-zero systray status counts as ok; only zero yields "action_required".
            if (servicesStatusData.SystrayStatus != 0)
            {
                return "ok";
            }

            return "action_required";
        }

        private string FormatEventDateTime(DateTime eventDateTime)
        {
            // Events from today use the short-time pattern "t", for example only the clock time,
            // and older events use the month-day pattern "M", both in the current UI culture.
            return eventDateTime.ToString(eventDateTime.Date == DateTime.Now.Date ? "t" : "M", System.Globalization.CultureInfo.CurrentUICulture);
        }

        private void SubscribeForAvActivities()
        {
            this.avActivitiesSubscriptionId = this.acpMessageBroker.CreateSubscription<WinAvEvent>(
                                              new ResourceLocation
                                              {
                                                  Host = "antivirus",
                                                  Path = "/activities"
                                              },
                                              notification =>
                                                  {
                                                      // Only the attributes of the notification's resource
                                                      // are forwarded.
                                                      this.OnAvActivitiesNotification(notification.Payload.Data.Attributes);
                                                  });
        }

        private void UnsubscribeFromResources()
        {
            this.acpMessageBroker.RemoveSubscription(this.avActivitiesSubscriptionId);
        }

        private void OnAvActivitiesNotification(WinAvEvent winAvEvent)
        {
            // Firewall events are neither stored nor used to trigger a refresh, so they never
            // become the app_state text.
            if (winAvEvent.ModuleId == (int)AvModuleId.Firewall)
            {
                return;
            }

            this.lastAvEvent = winAvEvent;
            this.throttledStatusChangedEventHandler(this.currentThrottleInterval);
        }

        private void OnAvStatusChange()
        {
            // Throttled calls can still arrive after Stop; this check discards them.
            if (!this.started)
            {
                return;
            }

            // The cache is cleared first so that ReadAll performs a fresh read instead of
            // returning the stale list.
            this.ClearCache();

            try
            {
                var allResources = this.ReadAll(string.Empty);

                foreach (var resource in allResources)
                {
                    this.OnUpdated(new UpdatedEventArgs<AvAppStatus>(resource.Attributes, resource.Id, resource.Attributes.GetAcpTypeName()));
                }

                // Reached only when all four sections were read and every update was raised.
                this.currentThrottleInterval = this.defaultThrottleInterval;
            }
            catch (ResourceReadException)
            {
                // ResourceReadException covers both a denied availability check and incomplete
                // sections. The interval doubles, for example from 2s to 4s, and the refresh is
                // rescheduled, so retries continue with growing delays until a read succeeds or
                // Stop takes effect.
                this.currentThrottleInterval = this.currentThrottleInterval.Add(this.currentThrottleInterval);

                this.throttledStatusChangedEventHandler(this.currentThrottleInterval);
            }
            catch (Exception e)
            {
                // Other failures are only logged. The interval is left unchanged and no retry is
                // scheduled.
                this.logger.Value.Error(e, "Unable to trigger OnUpdated event.");
            }
        }

        /// <summary>
        /// Disposes this instance an releases the ressources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the unmanaged ressources.
        /// </summary>
        /// <param name="disposing">Indicates wether to dispose managed ressources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing after the first one.
            if (this.disposed)
            {
                return;
            }

            if (disposing)
            {
                // The restart monitor is the only owned object released here; it is left alone
                // when called with disposing false.
                this.restartMonitor.Dispose();
            }

            this.disposed = true;
        }
    }
}
