/*
 * Backs the system tools board: buttons that launch a separate tools executable with a mode
 * switch, live CPU and network tiles, and a three-tile power mode selector. CPU and network data
 * come from service clients whose completion events feed UpdateProcessList and
 * UpdateNetworkTraffic. Each of these handlers starts the next request itself, so OnShowView and
 * OnHideView turn a self-repeating poll on and off through _isCpuActive and _isActive. Power modes
 * start in OnContainerSet: the scheme query's reply triggers a current-mode query, and the first
 * reply to that builds the tiles. A mode switch sets InProgress and runs on a background task, and
 * the service's progress and completion events, marshalled to the dispatcher, drive ProgressValue
 * and clear InProgress.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class SystemToolsBoardViewModel : ViewModel2, IViewModelEvents
    {
        /// <summary>
        /// Glyph characters used as the Icon of the Eco, Windows and Speed tiles built in
        /// InitializePowerModes.
        /// </summary>
        private const char IconEco = '\ue026';
        private const char IconWindows = '\ue027';
        private const char IconSpeed = '\ue028';

        /// <summary>
        /// Status text shown during a switch; the constructor sets it to the init text, and
        /// progress events replace it with a prefix plus the first log line.
        /// </summary>
        private string _serviceInformation;
        /// <summary>
        /// Pairs of scheme GUID (Key) and display name (Value), replaced as a whole on the
        /// dispatcher when the scheme list arrives.
        /// </summary>
        private ObservableCollection<KeyValuePair<string, string>> _powerSchemes;
        /// <summary>
        /// Last mode reported by or requested from the power service; the tiles' selection is
        /// recomputed from it in UpdatePowerModes.
        /// </summary>
        private PowerMode _powerMode;
        /// <summary>
        /// GUID of the active scheme, used to find the SelectedPowerScheme name and sent with every
        /// switch request.
        /// </summary>
        private string _schemeGuid;
        /// <summary>
        /// Set after the first current-mode reply, so the tiles are built once and OnShowView only
        /// re-queries after that.
        /// </summary>
        private bool _initialized;
        private bool _inProgress;
        private double _progressValue;
        private bool _switchingEnabled;
        /// <summary>
        /// PIDs of the processes shown in the CPU tile, stored in the order their names were first
        /// added, so CloseProcessCommand can map an item's position to a PID.
        /// </summary>
        private List<int> _processIds;
        private NetworkTrafficInfo _networkTrafficInfo;
        private ProcessManagerInfo _processManagerInfo;
        /// <summary>
        /// Keeps network polling going: UpdateNetworkTraffic only requests the next sample while
        /// this is true.
        /// </summary>
        private bool _isActive { get; set; }
        /// <summary>
        /// Keeps CPU polling going: UpdateProcessList publishes results and requests again only
        /// while this is true.
        /// </summary>
        private bool _isCpuActive { get; set; }

        /// <summary>
        /// Each tool command below builds its action through GetCommand under a name, sends a
        /// screen event to Mixpanel and launches the tools executable next to this assembly with a
        /// switch that picks the tool.
        /// </summary>
        public ICommand ContextMenuManagerCommand
        {
            get
            {
                return GetCommand("ContextMenuManager", () =>
                                                            {
                                                                MixpanelHelper.SendShowScreenEvent(MixpanelService, "tools context menu manager");
                                                                ProcessLauncher.StartAsFromAssemblyLocation("Dalrotia.SystemSpeedUp.Tools.exe", "-ContextMenu");
                                                            });
            }
        }

        public ICommand ServiceManagerCommand
        {
            get
            {
                return GetCommand("ServiceManager", () =>
                                                        {
                                                            MixpanelHelper.SendShowScreenEvent(MixpanelService, "tools service manager");
                                                            ProcessLauncher.StartAsFromAssemblyLocation("Dalrotia.SystemSpeedUp.Tools.exe", "-ServiceManager");
                                                        });
            }
        }

        public ICommand InternetExplorerManagerCommand
        {
            get
            {
                return GetCommand("InternetExplorerManagerCommand", () =>
                                                                        {
                                                                            MixpanelHelper.SendShowScreenEvent(MixpanelService, "tools internet explorer manager");
                                                                            ProcessLauncher.StartAsFromAssemblyLocation("Dalrotia.SystemSpeedUp.Tools.exe", "-IEManager");
                                                                        });
            }
        }

        public ICommand DriversCommand
        {
            get
            {
                return GetCommand("DriversCommand", () =>
                                                        {
                                                            MixpanelHelper.SendShowScreenEvent(MixpanelService, "tools drivers");
                                                            ProcessLauncher.StartAsFromAssemblyLocation("Dalrotia.SystemSpeedUp.Tools.exe", "-Drivers");
                                                        });
            }
        }

        public ICommand RegDefragCommand
        {
            get
            {
                return GetCommand("RegDefragCommand", () =>
                                                          {
                                                              MixpanelHelper.SendShowScreenEvent(MixpanelService, "tools drivers");
                                                              ProcessLauncher.StartAsFromAssemblyLocation("Dalrotia.SystemSpeedUp.Tools.exe", "-RegDefrag");
                                                          });
            }
        }

        public ICommand CloseProcessCommand
        {
            get
            {
                // The parameter is the process name from the CPU tile; anything that is not a
                // string is ignored.
                return GetCommand<object>("CloseProcessCommand", obj =>
                                                                    {
                                                                        if (obj is string)
                                                                        {
                                                                            int processIndex = -1;
                                                                            var iter = 0;
                                                                            // Finds the name's position among Items, which
                                                                            // relies on Items enumerating in the order
                                                                            // UpdateProcessList added the names, the same order
                                                                            // as _processIds; for example the third name listed
                                                                            // closes _processIds[2].
                                                                            foreach (var kvp in ProcessManagerInfo.Items)
                                                                            {
                                                                                if (kvp.Key == (string)obj)
                                                                                {
                                                                                    processIndex = iter;
                                                                                    break;
                                                                                }
                                                                                iter++;
                                                                            }
                                                                            // A name that is no longer listed leaves the index
                                                                            // at -1, and nothing is closed.
                                                                            if (processIndex != -1)
                                                                            {
                                                                                CpuUsageService.CloseProcess(new CloseProcessArgs { ProcessId = _processIds[processIndex] });
                                                                            }
                                                                        }
                                                                    });
            }
        }

        public ICommand StopProcessPollingCommand
        {
            // Clearing the flag makes the next process-list reply return without publishing or
            // requesting again, which ends the CPU poll loop.
            get { return GetCommand("StopProcessPollingCommand", () => _isCpuActive = false); }
        }
        public ICommand StartProcessPollingCommand
        {
            get
            {
                // Sets the flag before requesting, so the reply passes the _isCpuActive check in
                // UpdateProcessList and keeps the loop going.
                return GetCommand("StartProcessPollingCommand", () =>
                                                                {
                                                                    _isCpuActive = true;
                                                                    CpuUsageService.StartGetProcessList();
                                                                });
            }
        }

        public ICommand UninstallerCommand
        {
            get
            {
                return GetCommand("UninstallerCommand", () =>
                                                            {
                                                                MixpanelHelper.SendShowScreenEvent(MixpanelService, "tools uninstaller");
                                                                ProcessLauncher.StartAsFromAssemblyLocation("Dalrotia.SystemSpeedUp.Tools.exe", "-Uninstaller");
                                                            });
            }
        }

        [Dependency]
        public IPowerModeServiceClient PowerModeService { get; set; }
        /// <summary>
        /// The three tiles from InitializePowerModes; null until the first current-mode reply
        /// arrives.
        /// </summary>
        public List<SelectableItemInfo> PowerModes { get; set; }

        public object ServiceInformation
        {
            get { return _serviceInformation; }
        }

        /// <summary>
        /// Callbacks write _progressValue and raise the change themselves; this setter raises no
        /// notification.
        /// </summary>
        public double ProgressValue
        {
            get { return _progressValue; }
            set { _progressValue = value; }
        }

        /// <summary>
        /// The selected tile is derived from the IsSelected flags that UpdatePowerModes keeps in
        /// step with _powerMode; null before the tiles exist.
        /// </summary>
        public SelectableItemInfo SelectedPowerMode
        {
            get
            {
                if (PowerModes != null)
                {
                    return PowerModes.FirstOrDefault(mode => mode.IsSelected);
                }
                return null;
            }
            set
            {
                if (value == null)
                {
                    return;
                }

                // The Windows tile carries PowerMode.Custom, so choosing it goes through this
                // branch.
                if (value.PowerMode == PowerMode.Custom)
                {
                    switch (_powerMode)
                    {
                        // Already on a Windows-managed scheme, so picking the same tile changes
                        // nothing.
                        case PowerMode.Windows:
                            return;

                        case PowerMode.Custom:
                            ChangePowerScheme(_schemeGuid);
                            return;

                        // Leaving Eco or Speed for the Windows tile: the scheme saved when that
                        // mode was entered is restored into _schemeGuid, so
                        // ChangePowerMode(Custom) sends it back.
                        default:
                            _schemeGuid = ReadWindowsModeFromRegistry();
                            break;
                    }
                }

                // ChangePowerMode ignores a mode that is already active, a blocked mode without
                // the license, or any request made while a switch is running.
                ChangePowerMode(value.PowerMode);
            }
        }

        public List<string> PowerSchemes
        {
            get
            {
                if (_powerSchemes != null)
                {
                    // Only the display names are exposed to the list; the GUIDs stay in
                    // _powerSchemes for lookups.
                    return _powerSchemes.Select(scheme => scheme.Value).ToList();
                }
                return null;
            }
        }

        public string SelectedPowerScheme
        {
            get
            {
                if (_powerSchemes != null)
                {
                    // KeyValuePair is a struct, so when no scheme matches _schemeGuid,
                    // FirstOrDefault gives a default pair and the getter returns null.
                    var scheme = _powerSchemes.FirstOrDefault(s => s.Key.Equals(_schemeGuid));
                    return scheme.Value;
                }
                return null;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                // Maps the chosen display name back to its GUID; ChangePowerScheme then drops it
                // if it equals the current scheme or a mode switch is running.
                var scheme = _powerSchemes.FirstOrDefault(s => s.Value.Equals(value));
                var guid   = scheme.Key;

                ChangePowerScheme(guid);
            }
        }

        public ICommand GoToSettings
        {
            get
            {
                // Does nothing during a mode switch; otherwise it switches the main window to
                // Settings and opens the power schemes page.
                return GetCommand("GoToSettings", () =>
                    {
                        if (_inProgress)
                        {
                            return;
                        }

                        // The view models are resolved by their registration names and cast to
                        // concrete types, so those registrations must exist under exactly these
                        // names.
                        var mainWindowModel = (MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel");
                        mainWindowModel.SetActiveTab(MainPages.Settings);

                        var settingsModel = (SettingsViewModel)Container.Resolve<object>("SettingsViewModel");
                        settingsModel.SetActiveTab(SettingsPages.PowerSchemes);

                        var powerSchemes = (SettingsPowerSchemesPageViewModel)Container.Resolve<object>("SettingsPowerSchemesPageViewModel");
                        // Opens profile 1 when Speed mode is active and profile 0 for every other
                        // mode.
                        powerSchemes.ChangeSelectedProfile(_powerMode == PowerMode.HighPerformance ? 1 : 0);
                    });
            }
        }

        public bool InProgress
        {
            get
            {
                return _inProgress;
            }
            set
            {
                // Besides blocking new switches, the flag gates PowerModeServiceOnProgress and
                // PowerModeServiceOnSwitchCurrentMode, which return early while it is false.
                _inProgress = value;
                Update("InProgress");
            }
        }

        private void PowerModesInit()
        {
            // Initial status text, shown until progress events replace it.
            _serviceInformation = Localization.ProcessingServicesInit;
        }

        private void PowerModesOnContainerSet()
        {
            // The handlers are subscribed before QuerySchemes so its reply cannot be missed; that
            // reply then starts the current-mode query.
            PowerModeService.OnQueryPowerSchemes += PowerModeServiceOnQueryPowerSchemes;
            PowerModeService.OnQueryCurrentMode  += PowerModeServiceOnQueryCurrentMode;
            PowerModeService.OnProgress          += PowerModeServiceOnProgress;
            PowerModeService.OnSwitchCurrentMode += PowerModeServiceOnSwitchCurrentMode;
            PowerModeService.QuerySchemes();
            // A second RefreshSettingsMessage registration, separate from the one in
            // OnContainerSet, recomputes the license-dependent badges.
            Messenger.Default.Register<RefreshSettingsMessage>(this, PowerModesRefreshSettings);
        }

        private void PowerModesOnShowView()
        {
            // Before the first reply the query chain from PowerModesOnContainerSet is still
            // pending, so a second query is only sent once the tiles exist.
            if (_initialized)
            {
                QueryCurrentPowerModeAndUpdate();
            }

            // Recomputed on every show so a license change made elsewhere updates the badges and
            // the switch guard in ChangePowerMode.
            _switchingEnabled = LicenseService.GetFeature(new LicenseFeatureArgs { Feature = LicenseFeature.ModeSwitching }).Available == LicenseFeatureAvailable.Yes;
            UpdatePowerModes();
        }

        private void QueryCurrentPowerModeAndUpdate()
        {
            PowerModeService.QueryCurrentMode();
        }

        /// <summary>
        /// Windows and Custom both count as the Windows tile, whose scheme is worth saving before
        /// moving to Eco or Speed.
        /// </summary>
        private bool IsCustomPowerMode()
        {
            return _powerMode == PowerMode.Custom || _powerMode == PowerMode.Windows;
        }

        private void SaveWindowsModeToRegistry(string guid)
        {
            // Root is set on the shared settings client before each access, so the call below goes
            // to HKLM whatever root another caller left.
            SettingsService.Root = SettingsServiceRoot.HKLM;
            // Stores under the same section and key that ReadWindowsModeFromRegistry reads, so
            // leaving the Windows tile and coming back restores the same scheme.
            SettingsService.SetValue(new SettingsSetArgs { Section = "Power Profiles", Key = "WindowsMode", Value = guid });
        }

        private void InitializePowerModes()
        {
            // Clears any switch state left over, which also raises the InProgress change.
            InProgress = false;
            // Windows mode and Custom both select the middle tile, and only Eco and Speed get a
            // pro badge when mode switching is not licensed.
            PowerModes = new List<SelectableItemInfo>
                {
                    new SelectableItemInfo 
                        {
                            Caption        = Localization.EcoModeTitle,
                            Text           = Localization.EcoModeDescr,
                            IsSelected     = _powerMode == PowerMode.PowerSaver,
                            Icon           = IconEco,
                            ShowProBadge   = !_switchingEnabled,
                            ProBadgeOrigin = ShowUpgradeNowMessageOrigin.ModeSwitching,
                            PowerMode      = PowerMode.PowerSaver
                        },
                    new SelectableItemInfo 
                        {
                            Caption        = Localization.WindowsModeTitle,
                            Text           = Localization.WindowsModeDescr,
                            IsSelected     = _powerMode == PowerMode.Windows || _powerMode == PowerMode.Custom,
                            Icon           = IconWindows,
                            ShowProBadge   = false,
                            ProBadgeOrigin = ShowUpgradeNowMessageOrigin.None,
                            PowerMode      = PowerMode.Custom
                        },
                    new SelectableItemInfo 
                        {
                            Caption        = Localization.SpeedModeTitle,
                            Text           = Localization.SpeedModeDescr,
                            IsSelected     = _powerMode == PowerMode.HighPerformance,
                            Icon           = IconSpeed,
                            ShowProBadge   = !_switchingEnabled,
                            ProBadgeOrigin = ShowUpgradeNowMessageOrigin.ModeSwitching,
                            PowerMode      = PowerMode.HighPerformance
                        }
                };

            Update("PowerModes");
        }

        private void UpdatePowerModes()
        {
            // Runs before the first current-mode reply has built the tiles, so there is nothing to
            // update yet.
            if (PowerModes == null)
            {
                return;
            }

            foreach (var mode in PowerModes)
            {
                // Example: with _powerMode Windows no tile's mode is Windows, so the check below
                // selects the Custom tile, and with _powerMode Custom that tile matches directly.
                mode.IsSelected = mode.PowerMode == _powerMode;
                if (mode.PowerMode == PowerMode.Custom)
                {
                    if (_powerMode == PowerMode.Windows)
                    {
                        mode.IsSelected = true;
                    }
                }
                else
                {
                    // The Windows tile's badge is never changed here and stays false from
                    // initialization.
                    mode.ShowProBadge = !_switchingEnabled;
                }
            }
        }

        private string ReadWindowsModeFromRegistry()
        {
            SettingsService.Root = SettingsServiceRoot.HKLM;

            // The default is the GUID that PowerModeServiceOnQueryPowerSchemes labels as Balanced;
            // it is also returned when the read gives no result.
            var result = SettingsService.GetValue(new SettingsGetArgs { Section = "Power Profiles", Key = "WindowsMode", Default = "{381B4222-F694-41F0-9685-FF5BB260DF2E}" });
            if( result != null )
                return result.Value;
            else
                return "{381B4222-F694-41F0-9685-FF5BB260DF2E}";
        }

        private void PowerModeServiceOnQueryPowerSchemes(List<PowerScheme> result)
        {
            var schemeList = new ObservableCollection<KeyValuePair<string, string>>();
            // A null result leaves the scheme list unchanged, but the current-mode query below
            // still runs.
            if (result != null)
            {
                foreach (var scheme in result)
                {
                    var friendlyName = scheme.FriendlyName;
                    // Three known GUIDs get localized names matching the Power saver, Balanced and
                    // High performance labels; any other scheme keeps its own friendly name.
                    switch( scheme.Guid )
                    {
                        case "{A1841308-3541-4FAB-BC81-F71556F20B4A}":
                            friendlyName = Localization.PowerSchemePowerSaver;
                            break;

                        case "{381B4222-F694-41F0-9685-FF5BB260DF2E}":
                            friendlyName = Localization.PowerSchemeBalanced;
                            break;

                        case "{8C5E7FDA-E8BF-4A96-9A85-A6E23A8C635C}":
                            friendlyName = Localization.PowerSchemeHighPerformance;
                            break;
                    }
                    schemeList.Add(new KeyValuePair<string, string>(scheme.Guid, friendlyName));
                }

                var dispatcher = Container.Resolve<System.Windows.Threading.Dispatcher>();
                // The list is built on the calling thread, but the field and its change
                // notification are set on the UI dispatcher, because the bound list is read there.
                dispatcher.Invoke(() =>
                                      {
                                          _powerSchemes = schemeList;
                                          Update("PowerSchemes");
                                      });
            }

            // Chains to the current-mode query, whose reply builds the tiles the first time.
            QueryCurrentPowerModeAndUpdate();
        }

        private void PowerModeServiceOnQueryCurrentMode(PowerMode powerMode, string schemeGuid)
        {
            // Both values come from the service; the tiles and the two Selected properties are
            // refreshed from them below.
            _powerMode  = powerMode;
            _schemeGuid = schemeGuid;
            if (!_initialized)
            {
                // Built only on the first reply, so the tiles and the selection bindings are
                // created once and only updated later.
                InitializePowerModes();
                _initialized = true;
            }

            UpdatePowerModes();
            Update("SelectedPowerMode");
            Update("SelectedPowerScheme");
        }

        private void PowerModeServiceOnProgress(SwitchServicesProgress serviceProgress)
        {
            // Only switches started by ChangePowerMode set InProgress; progress for any other
            // switch is ignored here.
            if (!_inProgress)
            {
                return;
            }

            var dispatcher = Container.Resolve<System.Windows.Threading.Dispatcher>();
            dispatcher.Invoke(() =>
                                  {
                                      if (serviceProgress != null)
                                      {
                                          // The first log entry, if any, is appended to the
                                          // localized prefix; for example a log of two lines shows
                                          // only the first.
                                          if (serviceProgress.Log.Count > 0)
                                          {
                                              _serviceInformation = Localization.ProcessingServices + serviceProgress.Log[0];
                                              Update("ServiceInformation");
                                          }

                                          // Percentage is passed through as is to the progress
                                          // bar.
                                          _progressValue = serviceProgress.Percentage;
                                          Update("ProgressValue");
                                      }
                                  });
        }

        private void PowerModeServiceOnSwitchCurrentMode(NotificationResult result)
        {
            if (!_inProgress)
            {
                return;
            }

            var dispatcher = Container.Resolve<System.Windows.Threading.Dispatcher>();
            dispatcher.Invoke(() =>
            {
                // Progress jumps to 100 on completion whatever the last reported percentage was.
                _progressValue = 100.0;
                Update("ProgressValue");

                // Goes through the property so the InProgress change is raised, which lets new
                // switches run again.
                InProgress = false;

                switch (result)
                {
                    case NotificationResult.GpoOverrideError:
                        break;
                    case NotificationResult.RestartRequired:
                        break;
                    case NotificationResult.Completed:
                        break;
                }
            });
        }

        private void PowerModesRefreshSettings(RefreshSettingsMessage msg)
        {
            // Only license refreshes matter: they decide whether Eco and Speed are allowed and
            // badged.
            if (msg.Name == RefreshSettingsMessageName.License)
            {
                _switchingEnabled = LicenseService.GetFeature(new LicenseFeatureArgs { Feature = LicenseFeature.ModeSwitching }).Available == LicenseFeatureAvailable.Yes;
                UpdatePowerModes();
            }
        }

        private void ChangePowerScheme(string schemeGuid)
        {
            // The same GUID or a running mode switch makes the call a no-op.
            if (_schemeGuid == schemeGuid || _inProgress)
            {
                return;
            }

            // Stored before the task starts, so SelectedPowerScheme already reports the new scheme
            // while the request is sent.
            _schemeGuid = schemeGuid;

            // The task is named after the current method, and the request is sent as Windows mode
            // with the given GUID and the flag set to true, unlike ChangePowerMode.
            TaskFactory.Start(System.Reflection.MethodBase.GetCurrentMethod().Name, () =>
            {
                // This path never sets InProgress, so the progress and completion callbacks return
                // early for it.
                PowerModeService.SwitchCurrentMode(new SwitchModeRequest(PowerMode.Windows, _schemeGuid, true));
            });
        }

        private void ChangePowerMode(PowerMode powerMode)
        {
            // Without the license only the Windows tile (Custom) may be chosen; for example a
            // Speed request then returns here with nothing changed.
            if (_powerMode == powerMode || ((!_switchingEnabled && powerMode != PowerMode.Custom) || _inProgress))
            {
                return;
            }

            // Set first, so a second selection arriving during the switch is rejected by the guard
            // above.
            InProgress = true;

            if (IsCustomPowerMode())
            {
                // _powerMode still holds the old mode here, so the scheme being left is what gets
                // saved.
                SaveWindowsModeToRegistry(_schemeGuid);
            }

            // The tiles show the new mode at once, before the service confirms it.
            _powerMode = powerMode;
            UpdatePowerModes();

            _progressValue = 0.0;
            Update("ProgressValue");

            TaskFactory.Start(System.Reflection.MethodBase.GetCurrentMethod().Name, () =>
            {
                // Outside the Windows tile (Custom), the target GUID is derived from the new mode
                // on the background task. SelectedPowerScheme is refreshed on the UI thread once
                // the request has been sent.
                if (_powerMode != PowerMode.Custom)
                {
                    // For Eco and Speed the GUID comes from the mode; for Custom, the GUID that
                    // the SelectedPowerMode setter restored from the registry is kept.
                    _schemeGuid = PowerModeConsts.PowerModeToGuid(_powerMode);
                }
                PowerModeService.SwitchCurrentMode(new SwitchModeRequest(_powerMode, _schemeGuid, false));

                var dispatcher = Container.Resolve<System.Windows.Threading.Dispatcher>();
                // The scheme name binding is refreshed on the UI thread after the request has been
                // sent.
                dispatcher.Invoke(() =>
                                      {
                                          Update("SelectedPowerScheme");
                                      });
            });
        }

        [Dependency]
        public IMixpanelServiceClient MixpanelService { get; set; }

        [Dependency]
        public ICpuUsageServiceClient CpuUsageService { get; set; }

        [Dependency]
        public INetworkTrafficServiceClient NetworkService { get; set; }

        [Dependency]
        public ISettingsServiceClient SettingsService { get; set; }

        [Dependency]
        public IDialogService DialogService { get; set; }

        [Dependency]
        public ILicenseServiceClient LicenseService { get; set; }

        public object Texts
        {
            // Resolved on each get, so bindings read the localized strings from the container's
            // instance.
            get { return Container.Resolve<Localization>(); }
        }

        public NetworkTrafficInfo NetworkTrafficInfo
        {
            get
            {
                return _networkTrafficInfo;
            }

            set
            {
                _networkTrafficInfo = value;
                Update("NetworkTrafficInfo");
            }
        }

        public ProcessManagerInfo ProcessManagerInfo
        {
            get
            {
                return _processManagerInfo;
            }

            set
            {
                _processManagerInfo = value;
                Update("ProcessManagerInfo");
            }
        }

        public bool ToolsArePro
        {
            get
            {
                // True when the SystemtoolsBoard feature is not available; it is recomputed on
                // every read, and OnRefreshSettingsMessage raises its change.
                return !(LicenseService.GetFeature(new LicenseFeatureArgs { Feature = LicenseFeature.SystemtoolsBoard }).Available == LicenseFeatureAvailable.Yes);
            }
        }

        public SystemToolsBoardViewModel()
        {
            // Only sets the status text; services are injected later, and their events are wired
            // in OnContainerSet.
            PowerModesInit();
        }

        #region IViewModelEvents Members

        /// <summary>
        /// Stops polling CPU usage and network traffic in the background.
        /// </summary>
        public void OnHideView()
        {
            // Leaves any request in flight to finish; its reply then sees the flags cleared and
            // does not request again.
            _isCpuActive = false;
            _isActive    = false;
        }

        /// <summary>
        /// Starts polling CPU usage and network traffic in the background.
        /// </summary>
        public bool OnShowView()
        {
            _isCpuActive = true;
            _isActive = true;
            //starts polling
            CpuUsageService.StartGetProcessList();

            PowerModesOnShowView();

            // Network polling starts half a second after CPU polling, on a background task.
            TaskFactory.Start("StartGetNetwork", () =>
                                                     {
                                                         Thread.Sleep(500);
                                                         NetworkService.StartGetNetworkTraffic();
                                                     });

            // Always reports true.
            return true;
        }

        #endregion

        protected override void OnContainerSet()
        {
            base.OnContainerSet();
            // This registration refreshes ToolsArePro; PowerModesOnContainerSet adds a second one
            // for the power-mode badges.
            Messenger.Default.Register<RefreshSettingsMessage>(this, OnRefreshSettingsMessage);

            // Both handlers are subscribed before OnShowView sends the first requests, so the
            // first replies are handled.
            CpuUsageService.OnProcessUsageCalculated += UpdateProcessList;

            NetworkService.OnTrafficCalculated       += UpdateNetworkTraffic;

            // The tiles exist before any reply arrives; the handlers also rebuild them if they are
            // null.
            CreateProcessManagerInfo();
            CreateNetworkTrafficInfo();
            PowerModesOnContainerSet();
        }

        private void CreateNetworkTrafficInfo()
        {
            //create item for Network Traffic Manager
            NetworkTrafficInfo = new NetworkTrafficInfo
            {
                Command = GetCommand("SystemInformation", () => ProcessLauncher.StartAsFromAssemblyLocation("Dalrotia.SystemSpeedUp.Tools.exe", "-NetworkManager"))
            };
        }

        private void CreateProcessManagerInfo()
        {
            //create item for Process manager
            ProcessManagerInfo = new ProcessManagerInfo
            {
                Command = GetCommand("ProcessManager", () =>
                                                           {
                                                               MixpanelHelper.SendShowScreenEvent(MixpanelService, "tools process manager");
                                                               ProcessLauncher.StartAsFromAssemblyLocation("Dalrotia.SystemSpeedUp.Tools.exe", "-ProcessManager");
                                                           })
            };
        }

        private void UpdateNetworkTraffic(NetworkTrafficResponse response)
        {
            // A failed or empty reply asks again at once, even after OnHideView, so the loop keeps
            // going until a valid reply arrives.
            if (response == null ||
                response.Response == EResponse.Failure ||
                response.Traffic == null)
            {
                NetworkService.StartGetNetworkTraffic();
                return;
            }

            if (NetworkTrafficInfo == null)
            {
                CreateNetworkTrafficInfo();
            }

            KeyValuePair<string, List<double>> interval;
            KeyValuePair<string, List<double>> output;

            // With no graphs yet, the two series start with the localized In and Out labels and
            // this sample.
            if (NetworkTrafficInfo.Graphs == null)
            {
                #region creating new structure for traffic interval
                interval = new KeyValuePair<string, List<double>>(Localization.NetworkTrafficManagerIn, new List<double>());
                output        = new KeyValuePair<string, List<double>>(Localization.NetworkTrafficManagerOut, new List<double>());

                interval.Value.Add(response.Traffic.BytesReceived);
                output.Value.Add(response.Traffic.BytesSend);
                #endregion
            }
            else
            {
                #region update existing traffic interval
                // Assumes Graphs holds the incoming series at index 0 and the outgoing one at 1,
                // as built below.
                var inputInterval = NetworkTrafficInfo.Graphs[0];
                var outputInterval = NetworkTrafficInfo.Graphs[1];

                // Copies the arrays into new lists so the previously published arrays are not
                // changed.
                interval = new KeyValuePair<string, List<double>>(inputInterval.Key, inputInterval.Value.ToList());
                output = new KeyValuePair<string, List<double>>(outputInterval.Key, outputInterval.Value.ToList());
                #endregion
            }

            interval.Value.Add(response.Traffic.BytesReceived);
            output.Value.Add(response.Traffic.BytesSend);

            // Keeps a sliding window: once a series passes 40 points, the oldest point of both
            // series is dropped together.
            if (interval.Value.Count > 40)
            {
                interval.Value.Remove(interval.Value.First());
                output.Value.Remove(output.Value.First());
            }

            var newIntervalList = new ObservableCollection<KeyValuePair<string, double[]>>();
            newIntervalList.Add(new KeyValuePair<string, double[]>(interval.Key, interval.Value.ToArray()));
            newIntervalList.Add(new KeyValuePair<string, double[]>(output.Key, output.Value.ToArray()));
            // A new collection is assigned, and the change is raised below, so bound graphs see a
            // replaced object.
            NetworkTrafficInfo.Graphs = newIntervalList;
            Update("NetworkTrafficInfo");
            // Asks for the next sample only while the view is shown; this is what keeps the
            // network poll running.
            if (_isActive)
            {
                NetworkService.StartGetNetworkTraffic();
            }
        }

        private void UpdateProcessList(ProcessListResponse response)
        {
            if (response == null ||
                response.Response == EResponse.Failure ||
                response.ProcessList == null)
            {
                // Retries at once on a failed or empty reply, even when polling has been stopped.
                CpuUsageService.StartGetProcessList();
                return;
            }

            if( ProcessManagerInfo == null )
            {
                CreateProcessManagerInfo();
            }

            // After the stop command or OnHideView the results are dropped and no new request is
            // made, which ends the loop.
            if (!_isCpuActive)
            {
                return;
            }
            var processList = new Dictionary<string, double>();
            var i           = 0;

            double totalUsage = 0.0;
            // Rebuilt on each reply so positions match the Items dictionary built alongside it.
            _processIds = new List<int>();
            foreach (var process in response.ProcessList)
            {
                // The entry named "total" gives the overall CPU figure rather than a row; for
                // example a usage of 37.6 shows as "38%".
                if (process.ProcessName == "total")
                {
                    totalUsage = Math.Round(process.Usage);
                    continue;
                }

                // At most four distinct names are kept (i runs 0 to 3); later entries are skipped,
                // except the "total" entry handled above.
                if (i > 3)
                    continue;

                if (processList.ContainsKey(process.ProcessName))
                {
                    // Entries with the same name are summed after rounding each one, for example
                    // 10.4 and 2.2 give 12, and only the first entry's PID is kept.
                    processList[process.ProcessName] += Math.Round(process.Usage);
                }
                else
                {
                    processList.Add(process.ProcessName, Math.Round(process.Usage));
                    _processIds.Add(process.ProcessId);
                    i++;
                }
            }
            if (_isCpuActive)
            {
                // The next request is started on a background task before the results are
                // published.
                TaskFactory.Start(System.Reflection.MethodBase.GetCurrentMethod().Name,
                                  () => CpuUsageService.StartGetProcessList());
            }
            ProcessManagerInfo.Items = processList;
            // The total is rounded, so the text never has decimals, for example "12%".
            ProcessManagerInfo.CpuUsage = totalUsage + "%";
            Update("ProcessManagerInfo");
        }

        /// <summary>
        /// Updates the System tools board when the license changes.
        /// </summary>
        private void OnRefreshSettingsMessage(RefreshSettingsMessage msg)
        {
            // A license change can flip ToolsArePro, so its binding is refreshed.
            if (msg.Name == RefreshSettingsMessageName.License)
            {
                Update("ToolsArePro");
            }
        }
    }
}
