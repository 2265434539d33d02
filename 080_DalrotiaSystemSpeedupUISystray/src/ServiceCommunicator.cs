/*
 * Gives the tray code one place to call the background service proxies that Unity injects: licence
 * features, settings, scheduled tasks, boot history, startup state, junk statistics, restart and
 * the buy link. Most calls take the shared _lock and check that their proxy was injected. Feature
 * and setting reads also check that the tray pipe exists through ServiceRunning. Failures come
 * back as a logged message plus a fallback value rather than an exception. ConnectToService and
 * DisconnectFromService walk UnityHelper.Modules to open or shut the pipe connection, so the
 * container must come from UnityHelper.Initialize.
 */
using System;
using Dalrotia.SystemSpeedup.Core.Client.Services;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;
using Dalrotia.SystemSpeedup.UI.ViewModels;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Systray
{
    public class ServiceCommunicator
    {
        /// <summary>
        /// Requests made under this lock go through the shared proxies one at a time;
        /// ServiceRunning and RestartWindows run outside it.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Unity fills the [Dependency] properties when it builds this class, which UnityHelper
        /// registers as one shared instance; an unresolvable required one makes the resolve fail,
        /// while [OptionalDependency] ones stay null.
        /// </summary>
        [Dependency]
        public IUnityContainer Container { get; set; }

        // The built licence, settings, utils and boot time proxies (127's Module) hold their own connection: no Disconnect.
        [Dependency]
        public ILicenseServiceClient LicenseService { get; set; }

        [Dependency]
        public ISettingsServiceClient SettingsService { get; set; }

        // No built proxy serves the older scheduler and statistics contracts; the calls below skip a missing one.
        [OptionalDependency]
        public ISchedulerService SchedulerService { get; set; }

        [Dependency]
        public IBootTimeServiceClient BootOptimizerService { get; set; }

        [Dependency]
        public IStartupGuardService StartupGuardService { get; set; }

        [Dependency]
        public IUtilsServiceClient UtilsService { get; set; }

        [OptionalDependency]
        public IStatisticsService StatisticsService { get; set; }

        /// <summary>
        /// Returns true only when the pipe exists, the licence proxy is present, the reply is
        /// Success and the feature is marked Yes; every other path, exceptions included, yields
        /// false, so an unreachable service reads as a locked feature.
        /// </summary>
        public bool IsFeatureEnabled(LicenseFeature feature)
        {
            try
            {
                lock (_lock)
                {
                    // ServiceRunning logs its own warning when the pipe is gone, so that case logs
                    // twice with the warning after the lock.
                    if (ServiceRunning() &&  LicenseService != null)
                    {
                        var response = LicenseService.GetFeature(new LicenseFeatureArgs() { Feature = feature });

                        if (response.Response == EResponse.Success)
                        {
                            return response.Available == LicenseFeatureAvailable.Yes;
                        }
                    }
                }

                // Reached when the pipe or proxy is missing and also when the reply is not
                // Success.
                Log.Warning(LogModule.Systray, "License service is not available");
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Systray, "Cannot get feature enabled: " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Returns the service's Value on Success; otherwise, or on an exception, returns
        /// defaultValue, which is also sent as the request's Default. Example: with the pipe down,
        /// ReadSetting("s", "k", "1") returns "1".
        /// </summary>
        public string ReadSetting(string section, string key, string defaultValue)
        {
            try
            {
                lock (_lock)
                {
                    if (ServiceRunning() && SettingsService != null)
                    {
                        var response = SettingsService.GetValue(new SettingsGetArgs() { Section = section, Key = key, Default = defaultValue, IgnoreCache = true });

                        if (response.Response == EResponse.Success)
                        {
                            return response.Value;
                        }
                    }
                }

                Log.Warning(LogModule.Systray, "Settings service is not available for reading");
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Systray, "Cannot read setting: " + ex.Message);
            }

            return defaultValue;
        }

        /// <summary>
        /// Unlike ReadSetting, this does not call ServiceRunning: it writes whenever the settings
        /// proxy is present, and the SetValue reply is not read.
        /// </summary>
        public void WriteSetting(string section, string key, string value)
        {
            try
            {
                lock (_lock)
                {
                    if (SettingsService != null)
                    {
                        SettingsService.SetValue(new SettingsSetArgs() { Section = section, Key = key, Value = value });

                        return;
                    }
                }

                Log.Warning(LogModule.Systray, "Settings service is not available for writing");
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Systray, "Cannot write setting: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the reply only on Success and without a pipe check; otherwise a new
        /// LicenseResponse marked Fail comes back, so callers test Response before reading its
        /// other fields.
        /// </summary>
        public LicenseResponse GetLicense()
        {
            try
            {
                lock (_lock)
                {
                    if (LicenseService != null)
                    {
                        var response = LicenseService.GetLicense();

                        if (response.Response == EResponse.Success)
                        {
                            return response;
                        }
                    }
                }

                Log.Warning(LogModule.Systray, "License service is not available");
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Systray, "Cannot get license: " + ex.Message);
            }

            var license = new LicenseResponse();
            license.Response = EResponse.Fail;
            return license;
        }

        /// <summary>
        /// Enables the scheduler only when the add succeeds, then disconnects. An AccessDenied
        /// reply returns at once, before both Enable and Disconnect; other failures still
        /// disconnect. Nothing is returned, so callers cannot tell these outcomes apart.
        /// </summary>
        public void AddScheduledTask(ScheduledTaskArgs task)
        {
            try
            {
                lock (_lock)
                {
                    if (SchedulerService != null)
                    {
                        var response = SchedulerService.AddTask(task);

                        if (response.Response == EResponse.AccessDenied)
                        {
                            return;
                        }

                        if (response.Response == EResponse.Success)
                        {
                            SchedulerService.Enable();
                        }

                        SchedulerService.Disconnect();

                        return;
                    }
                }

                Log.Warning(LogModule.Systray, "Scheduler service is not available");
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Systray, "Cannot add scheduled task: " + ex.Message);
            }
        }

        /// <summary>
        /// Same shape as AddScheduledTask without Enable: AccessDenied returns before Disconnect,
        /// any other reply disconnects.
        /// </summary>
        public void RemoveScheduledTask(ScheduledTaskRemoveArgs task)
        {
            try
            {
                lock (_lock)
                {
                    if (SchedulerService != null)
                    {
                        var response = SchedulerService.RemoveTask(task);

                        if (response.Response == EResponse.AccessDenied)
                        {
                            return;
                        }

                        SchedulerService.Disconnect();

                        return;
                    }
                }

                Log.Warning(LogModule.Systray, "Scheduler service is not available");
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Systray, "Cannot remove scheduled task: " + ex.Message);
            }
        }

        /// <summary>
        /// Asks for the last nrLastItems boots and flattens them into two index-aligned lists,
        /// HistoryKeys[i] a date and HistoryVals[i] its duration as uint. Example: items (d1, 30)
        /// and (d2, 45) give keys [d1, d2] and vals [30, 45], with LastOptimizedIndex copied from
        /// the reply.
        /// </summary>
        public BootOptimizerHistoryResponse GetBootHistory(int nrLastItems)
        {
            try
            {
                lock (_lock)
                {
                    if (BootOptimizerService != null)
                    {
                        var history = BootOptimizerService.GetHistory(new BootTimeGetHistoryArgs() { NumOfLastItems = nrLastItems });

                        if (history.Response == EResponse.Success)
                        {
                            // The boot time service lists the boots (newest first) with their durations.
                            var response = new BootOptimizerHistoryResponse { Response = history.Response, LastOptimizedIndex = history.LastOptimizationIndex };
                            history.Items.ForEach(item => { response.HistoryKeys.Add(item.Date); response.HistoryVals.Add((uint)item.Duration); });
                            return response;
                        }
                    }
                }

                Log.Warning(LogModule.Systray, "BootOptimizer service is not available");
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Systray, "Cannot get boot history: " + ex.Message);
            }

            // On this path LastOptimizedIndex and the lists are not filled, so callers must check
            // Response.
            var result = new BootOptimizerHistoryResponse();
            result.Response = EResponse.Fail;
            return result;
        }

        /// <summary>
        /// Like the scheduler calls: AccessDenied returns before Disconnect, any other reply
        /// disconnects, and nothing is returned.
        /// </summary>
        public void RememberCurrentStartupState(StartupGuardRememberCurrentStateArgs args)
        {
            try
            {
                lock (_lock)
                {
                    if (StartupGuardService != null)
                    {
                        var response = StartupGuardService.RememberCurrentState(args);

                        if (response.Response == EResponse.AccessDenied)
                        {
                            return;
                        }

                        StartupGuardService.Disconnect();

                        return;
                    }
                }

                Log.Warning(LogModule.Systray, "StartupGuard service is not available");
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Systray, "Cannot remember current startup state: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the reply only on Success; a missing proxy, another reply or an exception yields
        /// a new response marked Fail.
        /// </summary>
        public StartupGuardGetChangesResponse GetStartupChanges(int sessionId)
        {
            try
            {
                lock (_lock)
                {
                    if (StartupGuardService != null)
                    {
                        var response = StartupGuardService.GetChanges(new StartupGuardGetChangesArgs() { SessionId = sessionId });
                        // Disconnecting before the check releases the proxy on success and failure
                        // alike, since the reply is already in hand.
                        StartupGuardService.Disconnect();

                        if (response.Response == EResponse.Success)
                        {
                            return response;
                        }
                    }
                }

                Log.Warning(LogModule.Systray, "StartupGuard service is not available");
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Systray, "Cannot get startup changes: " + ex.Message);
            }

            var result = new StartupGuardGetChangesResponse();
            result.Response = EResponse.Fail;
            return result;
        }

        /// <summary>
        /// Calls the utils proxy without _lock or a pipe check; an exception is logged, not thrown.
        /// </summary>
        public void RestartWindows()
        {
            try
            {
                if (UtilsService != null)
                {
                    UtilsService.RestartWindows();

                    return;
                }

                Log.Warning(LogModule.Systray, "Utils service is not available");
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Systray, "Cannot restart Windows: " + ex.Message);
            }
        }

        /// <summary>
        /// Asks for junk status across all filters, disconnects before checking the reply and
        /// returns it only on Success; the fallback is marked Fail with Size 0, so a caller reading
        /// Size alone sees 0.
        /// </summary>
        public StatisticsGetJunkStatusResponse GetJunkStatus(bool cleaned)
        {
            try
            {
                lock (_lock)
                {
                    if (StatisticsService != null)
                    {
                        var response = StatisticsService.GetJunkStatus(new StatisticsGetJunkStatusArgs()
                                                                          {
                                                                              Cleaned = cleaned, 
                                                                              Filter = StatisticsFilter.All // the RegisterySystemDisk filter is declared nowhere (119 StatisticsFilter)
                                                                          });

                        StatisticsService.Disconnect();

                        if (response.Response == EResponse.Success)
                        {
                            return response;
                        }
                    }
                }

                Log.Warning(LogModule.Systray, "Statistics service is not available");
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Systray, "Cannot get junk status: " + ex.Message);
            }

            var result = new StatisticsGetJunkStatusResponse();
            result.Response = EResponse.Fail;
            result.Size = 0;
            return result;
        }

        /// <summary>
        /// Holds _lock while ProductUrl.OpenBuyUrl runs, so proxy calls wait for it; exceptions are
        /// only logged.
        /// </summary>
        public void OpenBuyUrl()
        {
            try
            {
                lock (_lock)
                {
                    ProductUrl.OpenBuyUrl(Container);
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Systray, "Cannot open buy url: " + ex.Message);
            }
        }

        /// <summary>
        /// Checks only for the named pipe, with no lock and no catch; IsFeatureEnabled and
        /// ReadSetting call it while holding _lock. A false result logs a warning each time.
        /// </summary>
        public bool ServiceRunning()
        {
            var result = PipeServiceHelper.PipeExists("TrayConnectionServicePipe", 0u);

            if (!result)
            {
                Log.Warning(LogModule.Systray, "Tray communication pipe is not available");
            }

            return result;
        }

        /// <summary>
        /// Resolves each type in UnityHelper.Modules by its full name, the name LoadModules
        /// registered it under, and has each TrayModule connect on the tray pipe. Returns true
        /// whenever nothing throws, even if no TrayModule was found.
        /// </summary>
        public bool ConnectToService()
        {
            try
            {
                lock (_lock)
                {
                    foreach (Type type in UnityHelper.Modules)
                    {
                        IModule module = Container.Resolve<IModule>(type.FullName);

                        if (module is TrayModule)
                        {
                            (module as TrayModule).ConnectClientConnectionService("TrayConnectionServicePipe");
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Systray, "Cannot connect to service: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Mirror of ConnectToService: each TrayModule found is shut down through
        /// IClientServicesModule; errors are logged and swallowed.
        /// </summary>
        public void DisconnectFromService()
        {
            try
            {
                lock (_lock)
                {
                    foreach (Type type in UnityHelper.Modules)
                    {
                        IModule module = Container.Resolve<IModule>(type.FullName);

                        if (module is TrayModule)
                        {
                            (module as IClientServicesModule).ShutDown();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Systray, "Cannot disconnect from service: " + ex.Message);
            }
        }
    }
}
