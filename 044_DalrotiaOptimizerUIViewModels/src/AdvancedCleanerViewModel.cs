/*
 * Backs the cleaner start page: starting a scan, jumping to the system care settings, and two
 * license-gated options for repairing after a scan and shutting down after repair. Both options
 * are stored as "1" or "0" strings in the Scanner section of the settings service. They are read
 * through GetSetting and written through SetSetting, which also raises the property change and
 * broadcasts a Scanner RefreshSettingsMessage. Each feature flag is asked of the license service
 * on every read, and a License RefreshSettingsMessage makes the view re-read all three flags. When
 * an option's feature is unavailable, setting it stores nothing and runs ProBadgeCommand to
 * request the upgrade prompt instead.
 */
using System.Windows;
using Localization = Dalrotia.Optimizer.UI.Resources.Text.Localization;
using System.Windows.Input;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Resources.Text;
using Dalrotia.Optimizer.UI.Styles.Standard;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    public class AdvancedCleanerViewModel : ViewModel2
    {
        /// <summary>
        /// Backing field for ScanPopupIsOpen; ProBadgeCommand sets it to false before broadcasting
        /// the upgrade request.
        /// </summary>
        private bool _scanPopupIsOpen;

        [Dependency]
        public ISettingsServiceClient SettingsService { get; set; }

        [Dependency]
        public ILicenseServiceClient LicenseService { get; set; }

        [Dependency]
        public IMasterCleanerServiceClient MasterCleanerService { get; set; }

        public AdvancedCleanerViewModel()
        {
            // The registration is made once per instance. Only License messages are acted on, so
            // the Scanner messages this class sends through SetSetting are ignored by its own
            // handler.
            Messenger.Default.Register<RefreshSettingsMessage>(this, OnRefreshSettings);
        }

        public ICommand StartScan
        {
            get
            {
                return GetCommand("StartScan", () =>
                                                   {
                                                       var mainViewModel =
                                                           Container.Resolve<object>("MainWindowViewModel")
                                                               as MainWindowViewModel;
                                                       // If the master cleaner reports it is still
                                                       // cleaning, the optimizing view is shown and no
                                                       // scanning view is opened.
                                                       if (OptimizeIsRunning())
                                                       {
                                                           mainViewModel.SetContentView("CleanerOptimizing",
                                                                                        PanelAnimationInfo.Animation.
                                                                                            Slide,
                                                                                        PanelAnimationInfo.Direction.
                                                                                            Right, 0.5, 0, 0.5, true,
                                                                                        true, true);
                                                           return;
                                                       }
                                                       // Otherwise slides to the scanning view, using the
                                                       // same animation values as the optimizing branch.
                                                       mainViewModel.SetContentView("CleanerScanning",
                                                                                    PanelAnimationInfo.Animation.Slide,
                                                                                    PanelAnimationInfo.Direction.Right,
                                                                                    0.5, 0, 0.5, true, true, true);
                                                   });
            }
        }

        public ICommand GoToSettings
        {
            get
            {
                return GetCommand("GoToSettings", () =>
                                                      {
                                                          var mainWindowViewModel =
                                                              Container.Resolve<object>("MainWindowViewModel") as
                                                              MainWindowViewModel;
                                                          // The main window switches to the settings tab
                                                          // first, then the settings view model selects the
                                                          // system care page inside that tab.
                                                          mainWindowViewModel.SetActiveTab(MainPages.Settings);
                                                          var settingsViewModel =
                                                              Container.Resolve<object>("SettingsViewModel") as
                                                              SettingsViewModel;
                                                          settingsViewModel.SetActiveTab(
                                                              SettingsPages.SystemCareSettingsPage);
                                                      });
            }
        }

        public ICommand ProBadgeCommand
        {
            get
            {
                return GetCommand("ProBadgeCommand", () =>
                                                         {
                                                             // Closes the scan popup, raising its change
                                                             // notification, before the upgrade request goes out.
                                                             ScanPopupIsOpen = false;
                                                             Messenger.Default.Send(new ShowUpgradeNowMessage
                                                                                        {
                                                                                            Origin = ShowUpgradeNowMessageOrigin.CleanerAutorepeat
                                                                                        });
                                                         });
            }
        }

        public object Texts
        {
            get { return Container.Resolve<Localization>(); }
        }

        /// <summary>
        /// Raises a change notification on every set, even when the value has not changed.
        /// </summary>
        public bool ScanPopupIsOpen
        {
            get { return _scanPopupIsOpen; }
            set
            {
                _scanPopupIsOpen = value;
                Update("ScanPopupIsOpen");
            }
        }

        public bool RepairAfterScan
        {
            // Reads false whenever the license lacks the auto-repair feature, whatever is stored:
            // a stored "1" still shows as false while the feature is unavailable.
            get { return RepairAfterScanFeatureEnabled ? GetSetting("RepairAfterScan", false) : false; }
            set
            {
                if (!RepairAfterScanFeatureEnabled)
                {
                    // Update the UI from preference but the actual value shoudn't change
                    Update("RepairAfterScan");

                    // Requests the upgrade prompt, which also closes the scan popup, after the
                    // control has been told to re-read the unchanged value. The request is only
                    // made if the command reports it can execute.
                    if (ProBadgeCommand.CanExecute(null))
                    {
                        ProBadgeCommand.Execute(null);
                    }
                }
                else
                {
                    // SetSetting stores the value, notifies the binding under the same name and
                    // broadcasts a Scanner settings message.
                    SetSetting("RepairAfterScan", value);
                }
            }
        }

        /// <summary>
        /// Asks the license service on each read without caching, so bindings pick up a license
        /// change once OnRefreshSettings raises this notification.
        /// </summary>
        public bool RepairAfterScanFeatureEnabled
        {
            get
            {
                var response = LicenseService.GetFeature(new LicenseFeatureArgs { Feature = LicenseFeature.CleanerAutoRepairFeature });
                return response.Available == LicenseFeatureAvailable.Yes;
            }
        }

        public bool ShutdownAfterRepair
        {
            // Follows the same pattern as RepairAfterScan, but gated by the auto-shutdown feature.
            get { return ShutdownAfterRepairFeatureEnabled ? GetSetting("ShutdownAfterRepair", false) : false; }
            set
            {
                if (!ShutdownAfterRepairFeatureEnabled)
                {
                    // Update the UI from preference but the actual value shoudn't change
                    Update("ShutdownAfterRepair");

                    if (ProBadgeCommand.CanExecute(null))
                    {
                        ProBadgeCommand.Execute(null);
                    }
                }
                else
                {
                    SetSetting("ShutdownAfterRepair", value);
                }
            }
        }

        public bool ShutdownAfterRepairFeatureEnabled
        {
            get
            {
                var response = LicenseService.GetFeature(new LicenseFeatureArgs { Feature = LicenseFeature.CleanerAutoShutdownFeature});
                return response.Available == LicenseFeatureAvailable.Yes;
            }
        }

        /// <summary>
        /// Not used inside this class; it is refreshed together with the other two feature flags
        /// when a License message arrives.
        /// </summary>
        public bool OptimizeFeatureEnabled
        {
            get
            {
                var response = LicenseService.GetFeature(new LicenseFeatureArgs { Feature = LicenseFeature.OptimizerFeature });
                return response.Available == LicenseFeatureAvailable.Yes;
            }
        }

        /// <summary>
        /// Any stored value other than "1", including an unexpected string, reads as false. The
        /// default is passed as "1" or "0" so that a missing key follows defaultValue.
        /// </summary>
        private bool GetSetting(string name, bool defaultValue)
        {
            var response = SettingsService.GetValue(new SettingsGetArgs
                                                        {
                                                            Section = "Scanner",
                                                            Key = name,
                                                            Default = defaultValue ? "1" : "0"
                                                        });
            return response.Value == "1";
        }

        /// <summary>
        /// The property name doubles as the settings key, so Update(name) notifies the matching
        /// property; renaming either one breaks that link.
        /// </summary>
        private void SetSetting(string name, bool value)
        {
            SettingsService.SetValue(new SettingsSetArgs
                                         {
                                             Section = "Scanner",
                                             Key = name,
                                             Value = value ? "1" : "0"
                                         });
            Update(name);
            SendSettingsChangedMessage();
        }

        private void SendSettingsChangedMessage()
        {
            Messenger.Default.Send(new RefreshSettingsMessage(RefreshSettingsMessageName.Scanner));
        }

        /// <summary>
        /// True only when a status comes back and it reports EResponse.Clean; a null response
        /// counts as not running.
        /// </summary>
        private bool OptimizeIsRunning()
        {
            var masterCleanerServiceClient = MasterCleanerService;
            var response = masterCleanerServiceClient.GetStatus();
            return (response != null && response.Response == EResponse.Clean);
        }

        private void OnRefreshSettings(RefreshSettingsMessage msg)
        {
            // Messages with any other name are ignored, since only a license change can alter the
            // three feature flags.
            if (msg.Name == RefreshSettingsMessageName.License)
            {
                Update("RepairAfterScanFeatureEnabled");
                Update("ShutdownAfterRepairFeatureEnabled");
                Update("OptimizeFeatureEnabled");
            }
        }
    }
}
