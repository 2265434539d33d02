/*
 * Drives the boot optimizer's mode-selection screen: it offers a Normal and a High mode entry,
 * gates them by license, and runs the optimization through the boot apply service. Apply checks
 * the license and, for High mode, the defragmenter state, then calls StartOptimize on a background
 * task. StartOptimize subscribes OnProgress and OnOptimizeFinished to BootApply before calling
 * Optimize, and OnOptimizeFinished removes both handlers again, clears the run state and moves the
 * parent BootOptimizerViewModel to its next page. Messenger messages from elsewhere supply the
 * items to optimize, resume a run at a given stage, or refresh the license flags. The license
 * flags start false and are only filled in by OnShowView or a license refresh message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;
using MessageBoxButton = Dalrotia.SystemSpeedup.UI.Common.MessageBoxButton;
using MessageBoxImage = Dalrotia.SystemSpeedup.UI.Common.MessageBoxImage;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    /// <summary>
    /// Keeps the selected mode, the license flags and the running flag shared between the command
    /// handlers, the mode entries' change handler and the BootApply callbacks.
    /// </summary>
    public class BootOptimizerModesViewModel : ViewModel2, IViewModelEvents
    {
        #region Service-Dependencies

        [Dependency]
        public IBootApplyServiceClient BootApply { get; set; }

        [Dependency]
        public ILicenseServiceClient LicenseService { get; set; }

        [Dependency]
        public IDefragmenterServiceClient DefragmenterService { get; set; }

        [Dependency]
        public ISettingsServiceClient SettingsService { get; set; }

        [Dependency]
        public IMixpanelServiceClient MixpanelService { get; set; }

        [Dependency]
        public IMessageBox MessageBox { get; set; }

        #endregion

        /// <summary>
        /// Registers the three messenger handlers once the container is available, because the
        /// container-based members are not usable from the constructor.
        /// </summary>
        protected override void OnContainerSet()
        {
            base.OnContainerSet();

            Messenger.Default.Register<RefreshSettingsMessage>(this, RefreshSettings);
            Messenger.Default.Register<BootOptimizerOptimizationResumeMessage>(this, OnOptimizationResumeMessage);
            Messenger.Default.Register<BootOptimizerOptimizationUpdateItemsMessage>(this, OnOptimizationUpdateItemsMessage);

            //Initialize progress view model
            Container.Resolve<object>(typeof(BootOptimizerProgressViewModel).Name);
        }

        /// <summary>
        /// Resolves the localization object from the container on every read, so bindings get the
        /// container's current instance.
        /// </summary>
        public object Texts
        {
            get { return Container.Resolve<Localization>(); }
        }

        #region - Fields -

        /// <summary>
        /// Last stage reported by BootApply or set by StartOptimize; OnProgress compares against it
        /// to choose between a full stage update and a progress-only update.
        /// </summary>
        private BootOptimizationStage _stage;

        /// <summary>
        /// Tracks the mode entry most recently checked, and is changed by StartOptimize when a run
        /// is resumed or High mode is not licensed.
        /// </summary>
        private BootOptimizerMode _selectedMode;
        /// <summary>
        /// True only when the base optimize feature is licensed as Full; false until
        /// UpdateFeaturesEnabled has run.
        /// </summary>
        private bool _featureEnabled;
        /// <summary>
        /// True only when High boot optimization is licensed as Full, and forced false whenever the
        /// base feature is not.
        /// </summary>
        private bool _highModeEnabled;
        /// <summary>
        /// Items supplied by the update-items message; in Normal mode Apply stays disabled while
        /// this is null or empty, and it is set to null after every finished run.
        /// </summary>
        private List<BootApplyOptimizeItem> _itemsToOptimize;
        private string _modeExplanation;

        /// <summary>
        /// Set while a run is in progress so Apply cannot start a second run.
        /// </summary>
        private bool _optimizationRunning;
        private ObservableCollection<BootOptimizerModeInfo> _bootOptimizerModes;

        #endregion

        #region Commands

        public ICommand ApplyCommand
        {
            get
            {
                // Apply can execute when no run is in progress and either High mode is selected or
                // there is at least one item; for example, Normal mode with null items is
                // disabled, while High mode with null items is enabled.
                return GetCommand("ApplyCommand",
                                  () =>
                                  {
                                      //Cancel operation if the feature is not available
                                      if (!_featureEnabled)
                                      {
                                          // Without the base feature license, the user is sent to
                                          // the upgrade offer instead of starting anything.
                                          Messenger.Default.Send(new ShowUpgradeNowMessage {Origin = ShowUpgradeNowMessageOrigin.BootOptimizer});
                                          return;
                                      }

                                      //Check if the defragmenter is currently active
                                      if (_selectedMode == BootOptimizerMode.High)
                                      {
                                          // Only High mode asks the defragmenter for its status;
                                          // if it is already active, a warning naming the
                                          // requester is shown and the run is not started.
                                          var response = DefragmenterService.GetStatus();
                                          if (response.Response == EResponse.AlreadyActive)
                                          {
                                              MessageBox.Show(
                                                  CustomTextHelper.GetDefragmenterIsRunningText(response.Requester),
                                                  Localization.QuaneTo, MessageBoxButton.OK,
                                                  MessageBoxImage.Warning);
                                              return;
                                          }
                                      }


                                      // The run is started off the calling thread; StartOptimize
                                      // sets the running flag and refreshes the command state
                                      // again once the run begins.
                                      TaskFactory.Start("Start boot optimization",
                                                        () =>
                                                        {
                                                            ApplyCommand.UpdateCommand();
                                                            // Passing Initializing marks the run as started by
                                                            // the user, so StartOptimize keeps the chosen mode
                                                            // and records the click event.
                                                            StartOptimize(BootOptimizationStage.Initializing,
                                                                          _itemsToOptimize);
                                                        });
                                  },
                                  () =>
                                  !_optimizationRunning &&
                                  (_selectedMode != BootOptimizerMode.Normal || (_itemsToOptimize != null && _itemsToOptimize.Any())));
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                // Resets the results filter and sends the parent view model back to its start
                // page; OnOptimizeFinished also runs this on the dispatcher after a cancelled run.
                return GetCommand("CancelCommand",
                                  () =>
                                  {
                                      Messenger.Default.Send(new BootOptimizerResultsResetFilterMessage());
                                      var bootOptimizerViewModel = Container.Resolve<object>(typeof (BootOptimizerViewModel).Name) as BootOptimizerViewModel;
                                      if (bootOptimizerViewModel != null)
                                      {
                                          bootOptimizerViewModel.SetActivePage("BootOptimizerStartPage");
                                      }
                                  });
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Derived from Apply's can-execute rather than stored, so every place that changes mode or
        /// state raises its change notification by hand.
        /// </summary>
        public bool NothingToOptimize
        {
            get { return !ApplyCommand.CanExecute(null); }
        }

        public string ModeExplanation
        {
            get { return _modeExplanation; }
            set
            {
                _modeExplanation = value;
                Update("ModeExplanation");
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The license flags are still false here, so the High entry is created disabled until
        /// OnShowView or a license refresh updates the list.
        /// </summary>
        public BootOptimizerModesViewModel()
        {
            ModeExplanation = Localization.BootOptimizerModeNormalDescription;
            _selectedMode = BootOptimizerMode.Normal;

            InitBootModes();
        }

        #endregion

        /// <summary>
        /// Builds the two mode entries with Normal checked, turns the literal backslash-n in the
        /// boot time text into real line breaks, and gives each entry an upgrade command whose
        /// origin differs by mode.
        /// </summary>
        private void InitBootModes()
        {
            var modes = new ObservableCollection<BootOptimizerModeInfo>()
                {
                    new BootOptimizerModeInfo
                        {
                            Mode = BootOptimizerMode.Normal,
                            BootTime = Localization.BootOptimizerModeDescBootTime.Replace("\\n", Environment.NewLine),
                            Caption = Localization.BootOptimizerModeNormal,
                            Description = Localization.BootOptimizerModeNormalDescription,
                            DescriptionListing = new string[]
                                {
                                    Localization.BootOptimizerNormalModeDesc1,
                                    Localization.BootOptimizerNormalModeDesc1Line2
                                },
                            IsChecked = true,
                            Enabled = true,
                            ProBadgeText = Localization.ProBadgeText,
                            ProBadgeCommand = GetCommand("ProBadgeBootOptimizerCommand", () => Messenger.Default.Send(new ShowUpgradeNowMessage { Origin = ShowUpgradeNowMessageOrigin.BootOptimizer }))
                        },
                    new BootOptimizerModeInfo
                        {

                            Mode = BootOptimizerMode.High,
                            BootTime = Localization.BootOptimizerModeDescBootTime.Replace("\\n", Environment.NewLine),
                            Caption = Localization.BootOptimizerModeHigh,
                            Description = Localization.BootOptimizerModeHighDescription,
                            DescriptionListing = new string[]
                                {
                                    Localization.BootOptimizerHighModeDesc1,
                                    Localization.BootOptimizerHighModeDesc2,
                                    Localization.BootOptimizerHighModeDesc3
                                },
                            IsChecked = false,
                            Enabled = _highModeEnabled,
                            ProBadgeText = Localization.ProBadgeText,
                            ProBadgeCommand = GetCommand("ProBadgeUltraBootOptimizerCommand", () => Messenger.Default.Send(new ShowUpgradeNowMessage { Origin = ShowUpgradeNowMessageOrigin.BootOptimizerUltra }))
                        }
                };
            _bootOptimizerModes = modes;

            // Watching each entry's changes lets the check boxes in the view drive _selectedMode.
            foreach (var item in modes)
            {
                item.PropertyChanged += OnBootOptimizerModeChanged;
            }
        }

        /// <summary>
        /// Only IsChecked changes matter; an entry being unchecked leaves _selectedMode alone, so
        /// the selection follows whichever entry was last turned on.
        /// </summary>
        private void OnBootOptimizerModeChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            switch (propertyChangedEventArgs.PropertyName)
            {
                case "IsChecked":
                    var changedItem = sender as BootOptimizerModeInfo;
                    if (changedItem != null && changedItem.IsChecked)
                    {
                        _selectedMode = changedItem.Mode;

                        //we try to select the high mode, but it's not available, so we set the selected item back to the Normal mode and revert the checkbox state
                        if (changedItem.Mode == BootOptimizerMode.High && !_highModeEnabled)
                        {
                            _selectedMode = BootOptimizerMode.Normal;
                            changedItem.IsChecked = false;
                            var normalModeItem =
                                _bootOptimizerModes.FirstOrDefault(item => item.Mode == BootOptimizerMode.Normal);
                            if (normalModeItem != null)
                            {
                                normalModeItem.IsChecked = true;
                            }
                            Messenger.Default.Send(new ShowUpgradeNowMessage { Origin = ShowUpgradeNowMessageOrigin.BootOptimizerUltra });
                        }

                    }
                    // Runs for every IsChecked change, because Apply's can-execute depends on
                    // _selectedMode.
                    ApplyCommand.UpdateCommand();
                    Update("NothingToOptimize");
                    break;
            }

        }

        #region - Overrides -

        /// <summary>
        /// Reloads the license flags first, because UpdateModesList reads them to enable or disable
        /// the entries; returning true lets the view be shown.
        /// </summary>
        public bool OnShowView()
        {
            UpdateFeaturesEnabled();
            ApplyCommand.UpdateCommand();
            Update("NothingToOptimize");
            UpdateModesList();
            return true;
        }

        public void OnHideView()
        {
        }

        #endregion

        #region - Methods -

        #region - Settings -

        /// <summary>
        /// Reads the CreateRestorePoint setting of the BootOptimizer section with a default of "1",
        /// so a missing setting means a restore point is created and any value other than "1" turns
        /// it off.
        /// </summary>
        private bool CreateRestorePoint()
        {
            return
                SettingsService.GetValue(new SettingsGetArgs
                    {
                        Section = "BootOptimizer",
                        Key = "CreateRestorePoint",
                        Default = "1"
                    }).Value == "1";
        }

        /// <summary>
        /// A change of stage sends a full update with a stage description through the dispatcher,
        /// while further reports for the same stage only send the progress value; for example,
        /// CreatingRestorePoint at 10 sends the full update with the waiting animation, and a later
        /// CreatingRestorePoint at 20 sends only progress 20.
        /// </summary>
        private void OnProgress(BootOptimizerCommandStatusResponse args)
        {
            if (_stage != args.Stage)
            {
                _stage = args.Stage;
                Container.Resolve<Dispatcher>().Invoke(new Action(() =>
                                                                      {
                                                                          string description = string.Empty;
                                                                          // Stages not listed here, such as Initializing, get
                                                                          // an empty description.
                                                                          switch (_stage)
                                                                          {
                                                                              case BootOptimizationStage.CreatingRestorePoint:
                                                                                  description = Localization.TextWhileCreatingRestorePoint;
                                                                                  break;
                                                                              case BootOptimizationStage.OptimizingItems:
                                                                                  description = Localization.StartupItemsOptimizingDescription;
                                                                                  break;
                                                                              case BootOptimizationStage.Pre_Defragmenting:
                                                                                  description = Localization.PreDefragmentDescription;
                                                                                  break;
                                                                              case BootOptimizationStage.Defragmenting:
                                                                                  description = Localization.BootDefragmentingDescription;
                                                                                  break;
                                                                          }

                                                                          Messenger.Default.Send(new BootOptimizerProgressUpdateExMessage
                                                                          {
                                                                              Description = description,
                                                                              WaitingAnimation = _stage == BootOptimizationStage.CreatingRestorePoint,
                                                                              Progress = args.Progress
                                                                          });
                                                                      }));
                return;
            }
            //Update only the progress.
            Messenger.Default.Send(new BootOptimizerProgressUpdateMessage
                                               {
                                                   Progress = args.Progress,
                                                   Smooth = false
                                               });
        }

        /// <summary>
        /// Called by BootApply when a run ends; it resets the run state, reports the result, and
        /// either moves to the next page or, when cancelled, returns to the start page.
        /// </summary>
        private void OnOptimizeFinished(bool optimized, bool cancelled)
        {
            // Clearing the items disables Apply in Normal mode until a new update-items message
            // arrives.
            _itemsToOptimize = null;

            _optimizationRunning = false;


            Update("OptimizationRunning");
            ApplyCommand.UpdateCommand();


            //Since optimization is complete, the events are unregistered
            BootApply.OnProgress -= OnProgress;
            BootApply.OnFinished -= OnOptimizeFinished;

            Messenger.Default.Send(new BootOptimizerOptimizationFinishedMessage { Optimized = optimized, Cancelled = cancelled });

            //mixpanel event
            MixpanelHelper.NotifyFeatureUsed(MixpanelService, FeatureUsedFeature.BootTime);
            
            Messenger.Default.Send(new BootOptimizerProgressStopMessage { Cancelled = cancelled });
            if (!cancelled)
            {
                Container.Resolve<Dispatcher>().Invoke(new Action(() =>
                                                                      {
                                                                          var bootOptimizerViewModel = Container.Resolve<object>("BootOptimizerViewModel") as BootOptimizerViewModel;

                                                                          // A completed High-mode run moves to the restart
                                                                          // page; any other completed run goes back to the
                                                                          // start page.
                                                                          if (_selectedMode != BootOptimizerMode.High)
                                                                          {
                                                                              if (bootOptimizerViewModel != null)
                                                                              {
                                                                                  bootOptimizerViewModel.
                                                                                      SetActivePage(
                                                                                          "BootOptimizerStartPage");
                                                                              }
                                                                          }
                                                                          else
                                                                          {
                                                                              if (bootOptimizerViewModel != null)
                                                                              {
                                                                                  bootOptimizerViewModel.
                                                                                      SetActivePage(
                                                                                          "BootOptimizerRestarts");
                                                                              }
                                                                          }
                                                                      }));
            }
            else
            {
                // A cancelled run first fills the progress display to 100 with no description,
                // then runs Cancel on the dispatcher thread.
                Messenger.Default.Send(new BootOptimizerProgressUpdateExMessage
                {
                    Description = string.Empty,
                    WaitingAnimation = false,
                    Progress = 100f
                });
                Container.Resolve<Dispatcher> ().Invoke(new Action(() =>
                {
                    CancelCommand.Execute(null);
                }));
            }
        }

        /// <summary>
        /// Starts a run at the given stage: Initializing or Finished counts as a user start and
        /// keeps the chosen mode, while any other stage is a resume that switches to High mode.
        /// </summary>
        private void StartOptimize(BootOptimizationStage stage, List<BootApplyOptimizeItem> items)
        {
            _stage = stage;

            if (stage == BootOptimizationStage.Initializing || stage == BootOptimizationStage.Finished)
            {
                //Optimization is explicitly called by the user (the user has clicked on the Start Optimization button)
                MixpanelHelper.SendClickEvent(MixpanelService, "boot time optimize");

            }

            else
            {
                //by default we want to optimize using HIGH mode if UI perspective
                _selectedMode = BootOptimizerMode.High;
            }


            // The High mode chosen by a resume falls back to Normal without the High license; for
            // example, a resume at Defragmenting with _highModeEnabled false runs in Normal mode.
            if (!_highModeEnabled && _selectedMode == BootOptimizerMode.High)
            {
                //we want the optimization to resume running in normal mode
                _selectedMode = BootOptimizerMode.Normal;
            }

            // Opens the progress display at zero with cancel allowed before the service is called.
            Messenger.Default.Send(new BootOptimizerProgressShowMessage
            {
                Description = null,
                Title = Localization.Optimizing,
                Mode = BootOptimizerProgressShowMessageMode.Continue,
                Progress = 0,
                CanBeCancelled = true,
                ShowCancel = true
            });

            _optimizationRunning = true;

            //Initialize optimization progress
            Update("OptimizationRunning");
            ApplyCommand.UpdateCommand();

            // The handlers are added before Optimize is called so that progress and finish events
            // from the start of the run are not missed.
            BootApply.OnProgress += OnProgress;
            BootApply.OnFinished += OnOptimizeFinished;
            // The run uses the caller's session id, the restore point setting, a restore point
            // name passed through the non-ASCII encoding helper, and the service's mode matching
            // _selectedMode.
            BootApply.Optimize(new BootApplyOptimizeArgs
                                       {
                                           SessionId = Process.GetCurrentProcess().SessionId,
                                           CreateRestorePoint = CreateRestorePoint(),
                                           RestorePointName = GlobalFunctions.EncodeNonAsciiCharacters(Localization.OptimizationSystemRestorePointName),
                                           Mode = _selectedMode == BootOptimizerMode.High ? BootOptimizeMode.High : BootOptimizeMode.Normal,
                                           Items = items
                                       });
        }

        #endregion


        #region - Licensing -

        /// <summary>
        /// Asks the license service about both features and counts only Full availability; for
        /// example, a Full optimize feature with a partial High feature gives true and false.
        /// </summary>
        private void UpdateFeaturesEnabled()
        {
            _featureEnabled =
                LicenseService.GetFeature(new LicenseFeatureArgs {Feature = LicenseFeature.OptimizeFeature})
                    .Available == LicenseFeatureAvailable.Full;
            _highModeEnabled =
                LicenseService.GetFeature(new LicenseFeatureArgs {Feature = LicenseFeature.HighBootOptimizer})
                    .Available == LicenseFeatureAvailable.Full;

            // High mode also requires the base feature, so it is turned off whenever the base
            // feature is not licensed.
            if (!_featureEnabled)
            {
                _highModeEnabled = false;
            }
        }

        /// <summary>
        /// Enables the Normal entry from the base feature flag and the High entry from the High
        /// flag, raising the Enabled notification for each entry by hand.
        /// </summary>
        private void UpdateModesList()
        {
            if (_bootOptimizerModes == null)
            {
                return;
            }

            foreach (var item in _bootOptimizerModes)
            {
                switch (item.Mode)
                {
                    case BootOptimizerMode.Normal:
                        item.Enabled = _featureEnabled;
                        break;
                    case BootOptimizerMode.High:
                        item.Enabled = _highModeEnabled;
                        break;
                }

                item.Update("Enabled");
            }
        }

        #endregion


        #endregion

        /// <summary>
        /// Only license refreshes matter here; they reload the flags and the entries' enabled state
        /// while the view may already be shown.
        /// </summary>
        private void RefreshSettings(RefreshSettingsMessage msg)
        {
            if (msg.Name == RefreshSettingsMessageName.License)
            {
                UpdateFeaturesEnabled();
                UpdateModesList();
            }
        }

        /// <summary>
        /// A resumed run gets an empty item list and the stage carried by the message, which makes
        /// StartOptimize treat it as a resume unless that stage is Initializing or Finished.
        /// </summary>
        private void OnOptimizationResumeMessage(BootOptimizerOptimizationResumeMessage msg)
        {
            StartOptimize(msg.Stage, new List<BootApplyOptimizeItem>());
        }

        private void OnOptimizationUpdateItemsMessage(BootOptimizerOptimizationUpdateItemsMessage msg)
        {
            // Apply's can-execute reads this list the next time the command state is refreshed.
            _itemsToOptimize = msg.Items;
        }

        /// <summary>
        /// Exposes the mode entries for binding.
        /// </summary>
        public object BootOptimizerModes
        {
            get { return _bootOptimizerModes; }
        }
    }
}
