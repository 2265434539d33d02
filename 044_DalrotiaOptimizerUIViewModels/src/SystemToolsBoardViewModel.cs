/*
 * Backs a tools board view with three live parts: buttons that launch a separate tools executable,
 * a CPU process list and a network traffic graph fed by polling service clients, and a power mode
 * picker over the machine's power schemes. OnContainerSet subscribes to service events and starts
 * the power chain: QuerySchemes, whose handler queries the current mode, whose handler builds
 * PowerModes once. OnShowView and OnHideView set the _isCpuActive and _isActive flags, which
 * decide whether each poll response requests the next one. Power switches run on TaskFactory
 * workers and report progress through service events while InProgress is true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using Localization = Dalrotia.Optimizer.UI.Resources.Text.Localization;
using System.Windows.Input;
using System.Windows.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Resources.Text;
using Microsoft.Practices.Unity;
using ProcessLauncher = Dalrotia.Optimizer.Core.Common.Library.ProcessLauncher;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    /// <summary>
    /// Services arrive through [Dependency] property injection after construction, so the
    /// constructor touches none of them and all service wiring waits for OnContainerSet.
    /// </summary>
    public class SystemToolsBoardViewModel : ViewModel2, IViewModelEvents
    {
        /// <summary>
        /// Glyph characters used as the Icon of the three power mode cards in InitializePowerModes.
        /// </summary>
        private const char IconEco = '\uE026';
        private const char IconWindows = '\uE027';
        private const char IconSpeed = '\uE028';

        /// <summary>
        /// Status line shown during a switch: it starts as the localized init text and is replaced
        /// by the first progress log entry.
        /// </summary>
        private string _serviceInformation;
        /// <summary>
        /// Pairs of scheme GUID (Key) and display name (Value); PowerSchemes exposes only the
        /// names, and SelectedPowerScheme maps between the two.
        /// </summary>
        private ObservableCollection<KeyValuePair<string, string>> _powerSchemes;
        /// <summary>
        /// Last mode reported by the service or requested here; Custom stands for a user-picked
        /// scheme and is shown as the Windows card.
        /// </summary>
        private PowerMode _powerMode;
        /// <summary>
        /// GUID of the active scheme; it is saved to settings when leaving Windows or Custom mode
        /// so a later return to the Windows card can restore it.
        /// </summary>
        private string _schemeGuid;
        /// <summary>
        /// Becomes true after the first current-mode answer builds PowerModes; until then
        /// OnShowView leaves the mode query to the schemes handler chain.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// While true, new switches and GoToSettings are refused, and only then do the progress and
        /// completion handlers update the view.
        /// </summary>
        private bool _inProgress;
        private double _progressValue;
        /// <summary>
        /// License flag for PowerModeSwitching; when false, only the Windows card can be switched
        /// to, and the Eco and Speed cards show a pro badge.
        /// </summary>
        private bool _switchingEnabled;
        /// <summary>
        /// Process ids in the same order as the names added to ProcessManagerInfo.Items by
        /// UpdateProcessList; CloseProcessCommand looks ids up by that position.
        /// </summary>
        private List<int> _processIds;
        private NetworkTrafficInfo _networkTrafficInfo;
        private ProcessManagerInfo _processManagerInfo;

        #region Commands

        /// <summary>
        /// Each tool command sends an analytics screen event and starts the tools executable from
        /// this assembly's folder with the argument named after the tool.
        /// </summary>
        public ICommand ContextMenuManagerCommand
        {
            get
            {
                return GetCommand("ContextMenuManager", () =>
                {
                                    MixpanelHelper.SendShowScreenEvent(MixpanelService, "tools context menu manager");
                                    ProcessLauncher.StartAsFromAssemblyLocation("Dalrotia.Optimizer.Tools.exe", "-ContextMenu");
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
                                    ProcessLauncher.StartAsFromAssemblyLocation("Dalrotia.Optimizer.Tools.exe", "-ServiceManager");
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
                                    ProcessLauncher.StartAsFromAssemblyLocation("Dalrotia.Optimizer.Tools.exe", "-IEManager");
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
                    ProcessLauncher.StartAsFromAssemblyLocation("Dalrotia.Optimizer.Tools.exe", "-Drivers");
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
                    ProcessLauncher.StartAsFromAssemblyLocation("Dalrotia.Optimizer.Tools.exe", "-RegDefrag");
                });
            }
        }

        /// <summary>
        /// Takes the process name shown in the list and closes the process whose id sits at that
        /// name's position; a non-string parameter or a name not in Items does nothing.
        /// </summary>
        public ICommand CloseProcessCommand
        {
            get
            {
                return GetCommand<object>("CloseProcessCommand", (obj) =>
                {
                    if (obj is string)
                    {
                        int chosenItem = -1;
                        int itemCount = 0;
                        // Items and _processIds are filled in the same loop in UpdateProcessList,
                        // one id per new name, so counting positions here finds the matching id.
                        foreach (KeyValuePair<string, double> kv in ProcessManagerInfo.Items)
                        {
                            if (kv.Key == (string)obj)
                            {
                                chosenItem = itemCount;
                                break;
                            }
                            ++itemCount;
                        }
                        if (chosenItem != -1)
                            CpuUsageService.CloseProcess(new CloseProcessArgs() { ProcessId = _processIds[chosenItem] });
                    }
                });
            }
        }

        /// <summary>
        /// Only clears the flag; the pending request still completes, and UpdateProcessList then
        /// drops it without asking for the next list, which ends the chain.
        /// </summary>
        public ICommand StopProcessPollingCommand
        {
            get
            {
                return GetCommand("StopProcessPollingCommand", () =>
                {
                                     _isCpuActive = false;
                });
            }
        }


        /// <summary>
        /// The flag is set before the request so that UpdateProcessList processes the response and
        /// keeps the polling chain going.
        /// </summary>
        public ICommand StartProcessPollingCommand
        {
            get
            {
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
                    ProcessLauncher.StartAsFromAssemblyLocation("Dalrotia.Optimizer.Tools.exe", "-Uninstaller");
                });
            }
        }

        #endregion Commands

        #region Service

        /// <summary>
        /// Power mode client; its four events are subscribed in PowerModesOnContainerSet.
        /// </summary>
        [Dependency]
        public IPowerModeServiceClient PowerModeService { get; set; }

        #endregion Service

        #region Properties

        /// <summary>
        /// Three cards built once by InitializePowerModes; selection and badges are afterwards
        /// changed in place by UpdatePowerModes.
        /// </summary>
        public List<SelectableItemInfo> PowerModes { get; set; }

        /// <summary>
        /// Read-only for bindings; PowerModeServiceOnProgress writes the field and raises the
        /// notification itself.
        /// </summary>
        public object ServiceInformation
        {
            get { return _serviceInformation; }
        }

        /// <summary>
        /// The setter raises no notification; the progress and switch handlers assign the field and
        /// call Update("ProgressValue") explicitly.
        /// </summary>
        public double ProgressValue
        {
            get { return _progressValue; }
            set { _progressValue = value; }
        }


        /// <summary>
        /// Selection is derived from the IsSelected flags, so the getter returns the first selected
        /// card, or null before PowerModes exists.
        /// </summary>
        public SelectableItemInfo SelectedPowerMode
        {
            get
            {
                return PowerModes != null
                           ? PowerModes.FirstOrDefault(mode => mode.IsSelected)
                           : null;
            }

            set
            {
                if (value == null)
                {
                    return;
                }

                // Picking the Windows card has three cases by current mode: from Custom nothing
                // happens, keeping the user's scheme; from Windows, ChangePowerScheme exits at
                // once because the GUID equals _schemeGuid; from Eco or Speed the saved Windows
                // scheme GUID is loaded first so the switch restores it.
                if (value.PowerMode == PowerMode.Windows)
                {

                    if (_powerMode == PowerMode.Custom)
                    {
                        return;
                    }
                    else
                    {
                        if (_powerMode == PowerMode.Windows)
                        {
                              ChangePowerScheme(_schemeGuid);
                              return;
                        }
                        else
                        {

                            _schemeGuid = ReadWindowsModeFromRegistry();
                        }
                    }
                }
                // Eco and Speed picks, and Windows picked from Eco or Speed, are checked and
                // started by ChangePowerMode.
                ChangePowerMode(value.PowerMode);

            }
        }

        /// <summary>
        /// Display names only, in the order the service listed the schemes; a new list is built on
        /// every read.
        /// </summary>
        public List<string> PowerSchemes
        {
            get
            {
                if (_powerSchemes != null)
                {
                    return _powerSchemes.Select(scheme => scheme.Value).ToList();
                }
                else
                {
                    return null;
                }
            }
        }

        public string SelectedPowerScheme
        {
            get
            {
                // A GUID not in the list yields a default pair whose Value is null, so the getter
                // returns null.
                return _powerSchemes != null
                           ? _powerSchemes.FirstOrDefault(scheme => scheme.Key.Equals(_schemeGuid)).Value
                           : null;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                // Maps the display name back to its GUID; with duplicate names the first pair
                // wins.
                ChangePowerScheme(_powerSchemes.FirstOrDefault(scheme => scheme.Value.Equals(value)).Key);
            }
        }


        /// <summary>
        /// Opens the power schemes settings page by resolving the named view models from the
        /// container in order: the main window tab, then the settings sub-tab, then the page's
        /// profile. Ignored while a switch is running.
        /// </summary>
        public ICommand GoToSettings
        {
            get
            {
                return GetCommand("GoToSettings", () => {
                    if (_inProgress)
                    {
                        return;
                    }

                    var mainWindowVM = (MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel");

                    mainWindowVM.SetActiveTab(MainPages.Settings);

                    var settingsVM = (SettingsViewModel)Container.Resolve<object>("SettingsViewModel");

                    settingsVM.SetActiveTab(SettingsPages.PowerSchemes);

                    var settingsPageVm = (SettingsPowerSchemesPageViewModel)Container.Resolve<object>("SettingsPowerSchemesPageViewModel");

                    // Profile 1 is chosen only in Performance mode; every other mode, Eco and
                    // Windows included, opens profile 0.
                    settingsPageVm.ChangeSelectedProfile(_powerMode == PowerMode.Performance ? 1 : 0);
                });
            }
        }

        /// <summary>
        /// Set through this property rather than the field so the view is notified when a switch
        /// starts and ends.
        /// </summary>
        public bool InProgress
        {
            get
            {
                return _inProgress;
            }
            set
            {
                _inProgress = value;
                Update("InProgress");
            }
        }


    

        /// <summary>
        /// Gates the CPU polling chain: UpdateProcessList handles a response and requests the next
        /// list only while this is true.
        /// </summary>
        private bool _isCpuActive { get; set; }
        /// <summary>
        /// Gates the network polling chain in UpdateNetworkTraffic; cleared by OnHideView.
        /// </summary>
        private bool _isActive { get; set; }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Runs from the constructor, before injection, so it only sets the text shown until the
        /// first progress event arrives.
        /// </summary>
        private void PowerModesInit()
        {
            _serviceInformation = Localization.ProcessingServicesInit;
        }


        
        /// <summary>
        /// Handlers are attached before QuerySchemes so they are in place when the answer comes;
        /// the schemes handler then issues the current-mode query.
        /// </summary>
        private void PowerModesOnContainerSet()
        {
            // Register to service events.
            PowerModeService.OnQueryPowerSchemes += PowerModeServiceOnQueryPowerSchemes;
            PowerModeService.OnQueryCurrentMode += PowerModeServiceOnQueryCurrentMode;
            PowerModeService.OnProgress += PowerModeServiceOnProgress;
            PowerModeService.OnSwitchCurrentMode += PowerModeServiceOnSwitchCurrentMode;

            // Get power schemes.
            PowerModeService.QuerySchemes();

            // Register to settings events
            Messenger.Default.Register<RefreshSettingsMessage>(this, PowerModesRefreshSettings);
        }

        /// <summary>
        /// On the first show the schemes handler chain has already asked for the mode; only after
        /// the cards exist does each show ask again. The license is re-read on every show.
        /// </summary>
        private void PowerModesOnShowView()
        {
            // Query the current power mode again
            if (_initialized)
            {
                QueryCurrentPowerModeAndUpdate();
            }

            // Update data and view
            _switchingEnabled = LicenseService.GetFeature(new LicenseFeatureArgs { Feature = LicenseFeature.PowerModeSwitching }).Available == LicenseFeatureAvailable.Yes;
            UpdatePowerModes();
        }
     
        /// <summary>
        /// The answer arrives in PowerModeServiceOnQueryCurrentMode.
        /// </summary>
        private void QueryCurrentPowerModeAndUpdate()
        {
            PowerModeService.QueryCurrentMode();
        }



        /// <summary>
        /// Windows and Custom both count here, matching the Windows card being selected for either.
        /// </summary>
        private bool IsCustomPowerMode()
        {
            return _powerMode == PowerMode.Windows || _powerMode == PowerMode.Custom;
        }


        /// <summary>
        /// Root is a property on the settings client rather than part of the request, so it is set
        /// before SetValue; the GUID goes to section Power Profiles, key WindowsMode.
        /// </summary>
        private void SaveWindowsModeToRegistry(string guid)
        {
            SettingsService.Root = SettingsServiceRoot.LocalMachine;
            SettingsService.SetValue(new SettingsSetArgs
            {
                Section = "Power Profiles",
                Key = "WindowsMode",
                Value = guid
            });
        }

        /// <summary>
        /// Builds the three cards from the current _powerMode and _switchingEnabled, with Index 0
        /// to 2 matching list order; the Windows card never shows a pro badge and is selected for
        /// both Windows and Custom. Also resets InProgress, which notifies the view.
        /// </summary>
        private void InitializePowerModes()
        {
              
            InProgress = false;
            PowerModes = new List<SelectableItemInfo>
                             {
                                 new SelectableItemInfo()
                                     {
                                         Caption = Localization.EcoModeTitle,
                                         Text = Localization.EcoModeDescr,
                                         IsSelected = _powerMode == PowerMode.Eco,
                                         Icon = IconEco,
                                         ShowProBadge = !_switchingEnabled,
                                         ProBadgeOrigin = ShowUpgradeNowMessageOrigin.PowerModesView,
                                         PowerMode = PowerMode.Eco,
                                         Index = 0
                                     },
                                 new SelectableItemInfo()
                                     {
                                         Caption = Localization.WindowsModeTitle,
                                         Text = Localization.WindowsModeDescr,
                                         IsSelected = _powerMode == PowerMode.Custom || _powerMode == PowerMode.Windows,
                                         Icon = IconWindows,
                                         ShowProBadge = false,
                                         ProBadgeOrigin = ShowUpgradeNowMessageOrigin.None,
                                         PowerMode = PowerMode.Windows,
                                         Index = 1
                                     },
                                 new SelectableItemInfo()
                                     {
                                         Caption = Localization.SpeedModeTitle,
                                         Text = Localization.SpeedModeDescr,
                                         IsSelected = _powerMode == PowerMode.Performance,
                                         Icon = IconSpeed,
                                         ShowProBadge = !_switchingEnabled,
                                         ProBadgeOrigin = ShowUpgradeNowMessageOrigin.PowerModesView,
                                         PowerMode = PowerMode.Performance,
                                         Index = 2
                                     }
                             };
            Update("PowerModes");
        }

        /// <summary>
        /// Called after every mode or license change; it changes the existing cards rather than
        /// rebuilding them, and does nothing until the first current-mode answer creates them.
        /// </summary>
        private void UpdatePowerModes()
        {
            if (PowerModes == null)
            {
                return;
            }

            foreach (var mode in PowerModes)
            {
                mode.IsSelected = mode.PowerMode == _powerMode;
                // The Windows card is also selected in Custom mode, and its badge is left as
                // built.
                if (mode.PowerMode == PowerMode.Windows)
                {
                    if (_powerMode == PowerMode.Custom)
                    {
                        mode.IsSelected = true;
                    }
                }

                else
                {
                    // Eco and Speed badges follow the license: with _switchingEnabled false both
                    // show a badge.
                    mode.ShowProBadge = !_switchingEnabled; 
                }
            }
        }

        /// <summary>
        /// Returns the GUID saved by SaveWindowsModeToRegistry; when nothing is stored, or the
        /// response is null, it falls back to the GUID that PowerModeServiceOnQueryPowerSchemes
        /// labels as Balanced.
        /// </summary>
        private string ReadWindowsModeFromRegistry()
        {
            SettingsService.Root = SettingsServiceRoot.LocalMachine;
            var response = SettingsService.GetValue(new SettingsGetArgs()
                {
                    Section = "Power Profiles",
                    Key = "WindowsMode",
                    Default = "{381B4222-F694-41F0-9685-FF5BB260DF2E}"
                });

            return response == null ? "{381B4222-F694-41F0-9685-FF5BB260DF2E}" : response.Value;
        }

        #endregion Methods

        #region Event handlers

        /// <summary>
        /// Builds GUID and name pairs, using localized names for three known GUIDs and the
        /// service's friendly name for all others. The list is assigned on the dispatcher because
        /// PowerSchemes is bound. A null result keeps the previous list but still goes on to the
        /// current-mode query, so the cards are built even without schemes.
        /// </summary>
        private void PowerModeServiceOnQueryPowerSchemes(List<PowerScheme> result)
        {
            // Build power schemes list
            var schemeList = new ObservableCollection<KeyValuePair<string, string>>();       
            if (result != null)
            {
                foreach (var scheme in result)
                {
                    var friendlyName = scheme.FriendlyName;
                    switch (scheme.Guid)
                    {
                        case "{381B4222-F694-41F0-9685-FF5BB260DF2E}":
                            friendlyName = Localization.PowerSchemeBalanced;
                            break;
                        case "{A1841308-3541-4FAB-BC81-F71556F20B4A}":
                            friendlyName = Localization.PowerSchemePowerSaver;
                            break;
                        case "{8C5E7FDA-E8BF-4A96-9A85-A6E23A8C635C}":
                            friendlyName = Localization.PowerSchemeHighPerformance;
                            break;
                    }
                    schemeList.Add(new KeyValuePair<string, string>(scheme.Guid, friendlyName));
                }
             
                Container.Resolve<Dispatcher>().Invoke(() =>
                    {
                        _powerSchemes = schemeList;
                        Update("PowerSchemes");                     
                    });
            }

            // Query the current mode and set up view
            QueryCurrentPowerModeAndUpdate();
        }

        /// <summary>
        /// Stores the answer, builds the cards on the first call only, then syncs selection and
        /// refreshes both selected values.
        /// </summary>
        private void PowerModeServiceOnQueryCurrentMode(PowerMode powerMode, string schemeGuid)
        {
            _powerMode = powerMode;
            _schemeGuid = schemeGuid;

            // Create power modes
            if (!_initialized)
            {
                InitializePowerModes();
                _initialized = true;
            }

            UpdatePowerModes();
             
            Update("SelectedPowerMode");
            Update("SelectedPowerScheme");
        }

        /// <summary>
        /// Ignores progress unless a switch was started through ChangePowerMode; ChangePowerScheme
        /// never sets InProgress, so switches of the scheme alone show no progress.
        /// </summary>
        private void PowerModeServiceOnProgress(SwitchServicesProgress serviceProgress)
        {
            if (!_inProgress)
            {
                return;
            }

            Container.Resolve<Dispatcher>().Invoke(() =>
                {
                    if (serviceProgress != null)
                    {
                        if (serviceProgress.Log.Count > 0)
                        {
                            // Only the first log entry is shown, after the localized processing
                            // text.
                            _serviceInformation = Localization.ProcessingServices + serviceProgress.Log[0];
                            Update("ServiceInformation");
                        }

                        _progressValue = serviceProgress.Percentage;
                        Update("ProgressValue");
                    }
                });
        }

        /// <summary>
        /// Completion sets the bar to 100 and clears InProgress on the dispatcher, which lets new
        /// switches and GoToSettings run again.
        /// </summary>
        private void PowerModeServiceOnSwitchCurrentMode(NotificationResult result)
        {
            if (!_inProgress)
            {
                return;
            }

            Container.Resolve<Dispatcher>().Invoke(() =>
                {
                    _progressValue = 100;
                    Update("ProgressValue");
                    InProgress = false;
                });
        }

        /// <summary>
        /// Registered alongside OnRefreshSettingsMessage; on a license refresh this one re-reads
        /// PowerModeSwitching and updates the card badges, while the other updates the tool badges.
        /// </summary>
        private void PowerModesRefreshSettings(RefreshSettingsMessage msg)
        {
            if (msg.Name == RefreshSettingsMessageName.License)
            {
                _switchingEnabled = LicenseService.GetFeature(new LicenseFeatureArgs { Feature = LicenseFeature.PowerModeSwitching }).Available == LicenseFeatureAvailable.Yes;
                UpdatePowerModes();
            }         
        }

        #endregion Event handlers

        #region Power modes methods

        /// <summary>
        /// Applies a user-picked scheme as Custom mode, with the request flag true; returns when
        /// the GUID is unchanged or a switch is running. _schemeGuid is set before the task starts,
        /// so the worker and SelectedPowerScheme read the new value; _powerMode is not changed
        /// here.
        /// </summary>
        private void ChangePowerScheme(string schemeGuid)
        {
            if (_schemeGuid == schemeGuid || _inProgress)
            {
                return;
            }
            _schemeGuid = schemeGuid;
            TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
                {
                    PowerModeService.SwitchCurrentMode(new SwitchModeRequest(PowerMode.Custom, _schemeGuid, true));
                });
        }


        /// <summary>
        /// Refuses when the mode is already active, when the license blocks Eco or Speed, or while
        /// a switch runs. Example: an unlicensed user picking Speed changes nothing, while picking
        /// Windows from Eco proceeds.
        /// </summary>
        private void ChangePowerMode(PowerMode powerMode)
        {
            if ((_powerMode == powerMode) 
                || (!_switchingEnabled && powerMode != PowerMode.Windows) 
                || _inProgress)
            {
                return;
            }

            // Set up parameters
            InProgress = true;
            // Leaving Windows or Custom saves the current scheme GUID first, so that
            // ReadWindowsModeFromRegistry can restore it on a later return to the Windows card.
            if (IsCustomPowerMode())
            {
                SaveWindowsModeToRegistry(_schemeGuid);
            }
            // State and cards change before the service call, so the view shows the new mode at
            // once while the worker runs.
            _powerMode = powerMode;
            UpdatePowerModes();

            _progressValue = 0;
            Update("ProgressValue");

            // Call service to change power mode.
            TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
                {
                    // Outside Windows mode, _schemeGuid is overwritten on the worker thread with
                    // the GUID for the new mode. SelectedPowerScheme is refreshed on the
                    // dispatcher only after the switch call.
                    if (_powerMode != PowerMode.Windows)
                    {
                        _schemeGuid = PowerModeConsts.PowerModeToGuid(_powerMode);
                    }
                    // Mode switches pass false where ChangePowerScheme passes true; progress and
                    // completion come back through the service events handled above.
                    PowerModeService.SwitchCurrentMode(new SwitchModeRequest(_powerMode, _schemeGuid, false));

                    Container.Resolve<Dispatcher>().Invoke(() =>
                    {                       
                        Update("SelectedPowerScheme");
                    });

            });
        }

        #endregion Power modes methods

        /// <summary>
        /// Resolves the localization object from the container on every read.
        /// </summary>
        public object Texts
        {
            get { return Container.Resolve<Localization>(); }
        }

        #region Services

        /// <summary>
        /// Like PowerModeService, these clients are injected after construction; OnContainerSet is
        /// the first place they are used.
        /// </summary>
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

        
        #endregion Services

        #region Properties

        /// <summary>
        /// The setter notifies, but UpdateNetworkTraffic replaces Graphs on the existing object and
        /// raises the notification itself.
        /// </summary>
        public NetworkTrafficInfo NetworkTrafficInfo
        {
            get { return _networkTrafficInfo; }
            set
            {
                _networkTrafficInfo = value;
                Update("NetworkTrafficInfo");
            }
        }

        public ProcessManagerInfo ProcessManagerInfo
        {
            get { return _processManagerInfo; }
            set
            {
                _processManagerInfo = value;
                Update("ProcessManagerInfo");
            }
        }

        /// <summary>
        /// A new list is built on each read so the badges reflect the current license;
        /// OnRefreshSettingsMessage raises notifications for it after license changes.
        /// </summary>
        public List<ToolInfo> SoftwareTools
        {
            get
            {
                return new List<ToolInfo>
                               {
                                   new ToolInfo {Name = Localization.Uninstaller, Description = Localization.UninstallerText, Command = UninstallerCommand, ShowProBadge = ToolsArePro},
                                   new ToolInfo {Name = Localization.ServiceManager, Description = Localization.ServiceManagerText, Command = ServiceManagerCommand, ShowProBadge = ToolsArePro},
                                   new ToolInfo {Name = Localization.Drivers, Description = Localization.DriversText, Command = DriversCommand, ShowProBadge = ToolsArePro}
                               };
            }
        }

        public List<ToolInfo> WindowsExtensionsTools
        {
            get
            {
                return new List<ToolInfo>
                            {
                                 new ToolInfo {Name = Localization.InternetExplorerManager, Description = Localization.InternetExplorerManagerText, Command = InternetExplorerManagerCommand, ShowProBadge = ToolsArePro},
                                 new ToolInfo {Name = Localization.ContextMenuManager, Description = Localization.ContextMenuManagerText, Command = ContextMenuManagerCommand, ShowProBadge = ToolsArePro}
                            };
            }
        }

        /// <summary>
        /// True means the tools show a pro badge: any AccessProTools availability other than Yes
        /// counts. The license service is queried on each read.
        /// </summary>
        public bool ToolsArePro
        {
            get
            {
                if (LicenseService.GetFeature(new LicenseFeatureArgs() { Feature = LicenseFeature.AccessProTools }).Available != LicenseFeatureAvailable.Yes)
                {
                    return true;
                }
                return false;
            }
        }
        #endregion Properties

        #region Constructors

        public SystemToolsBoardViewModel()
        {
            PowerModesInit();
        }

        #endregion Constructors

        #region Event handlers

        /// <summary>
        /// Clears both flags; requests already made still complete, and their handlers then stop
        /// asking for more.
        /// </summary>
        public void OnHideView()
        {
            _isCpuActive = false;
            _isActive = false;
        }

        /// <summary>
        /// Flags are set before the requests so the first responses continue both chains; network
        /// polling starts on a worker after a 500 ms sleep. Always returns true.
        /// </summary>
        public bool OnShowView()
        {
            _isCpuActive = true;

            _isActive = true;

            CpuUsageService.StartGetProcessList();

            PowerModesOnShowView();
            TaskFactory.Start("StartGetNetwork", () =>
            {
                Thread.Sleep(500);
                NetworkService.StartGetNetworkTraffic();
            });

            return true;
        }

        /// <summary>
        /// base.OnContainerSet runs first so the container is ready; events are attached before the
        /// info objects are created and before the power chain starts.
        /// </summary>
        protected override void OnContainerSet()
        {
            base.OnContainerSet();

            // Register to settings events
            Messenger.Default.Register<RefreshSettingsMessage>(this, OnRefreshSettingsMessage);

            CpuUsageService.OnProcessUsageCalculated += UpdateProcessList;            
            NetworkService.OnTrafficCalculated += UpdateNetworkTraffic;
            CreateProcessManagerInfo();
            CreateNetworkTrafficInfo();

            // Initialize services for power modes based view
            PowerModesOnContainerSet();
        }

        /// <summary>
        /// Replaces the whole info object, dropping any graph data; UpdateNetworkTraffic calls it
        /// only when NetworkTrafficInfo is null.
        /// </summary>
        private void CreateNetworkTrafficInfo()
        {
            NetworkTrafficInfo = new NetworkTrafficInfo()
            {
                Command = GetCommand("SystemInformation", () =>
                {
                    ProcessLauncher.StartAsFromAssemblyLocation("Dalrotia.Optimizer.Tools.exe", "-NetworkManager");
                })
            };
        }

        private void CreateProcessManagerInfo()
        {
            ProcessManagerInfo = new ProcessManagerInfo()
            {
                Command = GetCommand("ProcessManager", () =>
                {
                    MixpanelHelper.SendShowScreenEvent(MixpanelService, "tools process manager");
                    ProcessLauncher.StartAsFromAssemblyLocation("Dalrotia.Optimizer.Tools.exe", "-ProcessManager");
                })
            };            
        }
        #endregion Event handlers

        #region Method

        /// <summary>
        /// Handles one traffic sample. Null or Failed ends polling, and a response without Traffic
        /// asks again without updating. Otherwise received and sent bytes are appended to the in
        /// and out series, which are trimmed to 40 points and published as new arrays, and the next
        /// sample is requested while the view is active.
        /// </summary>
        private void UpdateNetworkTraffic(NetworkTrafficResponse response)
        {
            if (response == null || response.Response == EResponse.Failed)
            {
                return;
            }
            if (response.Traffic == null)
            {
                NetworkService.StartGetNetworkTraffic();
                return;
            }
            if (NetworkTrafficInfo == null)
            {
                CreateNetworkTrafficInfo();
            }
       
            KeyValuePair<string, List<double>> inData;
            KeyValuePair<string, List<double>> outData;

            if (NetworkTrafficInfo.Graphs == null)
            {
                inData = new KeyValuePair<string, List<double>>(Localization.NetworkTrafficManagerIn, new List<double>());
                outData = new KeyValuePair<string, List<double>>(Localization.NetworkTrafficManagerOut, new List<double>());

                inData.Value.Add(response.Traffic.BytesReceived);
                outData.Value.Add(response.Traffic.BytesSend);
            }
            else
            {
                // Graphs[0] holds the in series and Graphs[1] the out series; ToList copies them
                // so the arrays already published are not changed while the new ones are built.
                var graphs = NetworkTrafficInfo;
                inData = new KeyValuePair<string, List<double>>(graphs.Graphs[0].Key, graphs.Graphs[0].Value.ToList());
                outData = new KeyValuePair<string, List<double>>(graphs.Graphs[1].Key, graphs.Graphs[1].Value.ToList());
            }

            inData.Value.Add(response.Traffic.BytesReceived);
            outData.Value.Add(response.Traffic.BytesSend);

            // Both series grow together, so the in count is enough to check: 40 points plus one
            // new gives 41, and the oldest of each is removed, leaving 40.
            if (inData.Value.Count > 40)
            {
                inData.Value.Remove(inData.Value.First());
                outData.Value.Remove(outData.Value.First());
            }
            // A new collection is assigned, then NetworkTrafficInfo is raised so the view redraws.
            var data = new ObservableCollection<KeyValuePair<string, double[]>>();
            data.Add( new KeyValuePair<string, double[]>(inData.Key, inData.Value.ToArray()));
            data.Add(new KeyValuePair<string, double[]>(outData.Key, outData.Value.ToArray()));
            NetworkTrafficInfo.Graphs = data;
            Update("NetworkTrafficInfo");

            // The next sample is requested only while the view is shown; after OnHideView the
            // chain ends here.
            if (_isActive)
            {
                NetworkService.StartGetNetworkTraffic();
            }
        }

        /// <summary>
        /// Handles one process list. Null or Failed ends polling, and a null list asks again; when
        /// polling has been stopped, the list is dropped and the chain ends.
        /// </summary>
        private void UpdateProcessList(ProcessListResponse response)
        {
            if (response == null || response.Response == EResponse.Failed)
            {
                return;
            }
            if (response.ProcessList == null)
            {
                CpuUsageService.StartGetProcessList();
                return;
            }
            if (ProcessManagerInfo == null)
            {
                CreateProcessManagerInfo();
            }
            if (!_isCpuActive)
            {                
                return;
            }

            // Example: total 37.6, a 10.4, a 5.6, b 3.2 gives CpuUsage "38%", Items a=16 (10+6)
            // and b=3, and _processIds with a's first id, then b's. Each usage is rounded with
            // Math.Round, which rounds halves to even, before summing.
            var items = new Dictionary<string, double>();
            int itemsCount = 0; 
            double totalCpuUsage = 0;
            _processIds = new List<int>();
            foreach (var process in response.ProcessList)
            {                
                if(process.ProcessName == "total")
                {
                    totalCpuUsage = Math.Round(process.Usage);                   
                }
                else if (itemsCount <= 3)
                {
                    if (items.ContainsKey(process.ProcessName))
                    {
                        items[process.ProcessName] += Math.Round(process.Usage);
                    }
                    else
                    {                    
                        items.Add(process.ProcessName, Math.Round(process.Usage));
                        _processIds.Add(process.ProcessId);
                        ++itemsCount;
                    }
                }
            }
            // The next request is queued on a worker before this list is published.
            if (_isCpuActive)
            {
                TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () => CpuUsageService.StartGetProcessList());
            }
            ProcessManagerInfo.Items = items;
            ProcessManagerInfo.CpuUsage = totalCpuUsage.ToString() + "%";
            Update("ProcessManagerInfo");                       
        }

        #endregion Method

        /// <summary>
        /// On a license refresh, raises notifications so the view re-reads ToolsArePro and the two
        /// tool lists, which are rebuilt with current badges.
        /// </summary>
        private void OnRefreshSettingsMessage(RefreshSettingsMessage msg)
        {
            if (msg.Name == RefreshSettingsMessageName.License)
            {
                // Update tools pro badge
                Update("ToolsArePro");
                Update("SoftwareTools");
                Update("WindowsExtensionsTools");
            }         
        }
    }
}
