/*
 * Runs the disk optimizer page: four profile tiles and eight setting rows. For a built-in profile,
 * each row shows that profile's default for one setting. For Custom, each row is an editable
 * checkbox holding the current system value. Showing the view fetches the profile definitions,
 * then loads the preselected or active profile on a background task. That task reads the system
 * state once and caches it in _systemState until hide, a successful apply or an opened shortcut
 * clears it. Applying copies the Custom checkboxes into the profile, sends it to the service, then
 * reloads. IsBusy is set while a load or apply task runs, which disables both commands and makes
 * new requests return early.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Resources.Text;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Unity;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using LogModule = Dalrotia.Optimizer.Common.Tools.LogModule;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    public class DiskToolsBoardDiskOptimizerViewModel : ViewModel2, IViewModelEvents
    {
        #region service client

        /// <summary>
        /// Injected by the container and needed before OnShowView, since InitView calls this client
        /// directly.
        /// </summary>
        [Dependency]
        public IDiskOptimizerServiceClient DiskOptimizerService { get; set; }

        #endregion

        #region fields

        /// <summary>
        /// Profile definitions from GetProfiles. InitView resets this to null before each fetch,
        /// and null makes LoadProfile and ApplyProfile log and return. ApplyProfile writes the
        /// Custom checkbox values into the matching entry in place.
        /// </summary>
        private List<DiskOptimizerProfile> _availableProfiles;
        /// <summary>
        /// Cached system settings from GetSystemState, or the loaded profile's own values if that
        /// call fails. Null means the next LoadProfile reads them again.
        /// </summary>
        private DiskOptimizerProfile _systemState;

        /// <summary>
        /// The four profile tiles, built once per instance. Their profile types are distinct, so
        /// SelectProfile leaves at most one of them selected.
        /// </summary>
        private ObservableCollection<DiskOptimizerInfo> _profileItems;
        /// <summary>
        /// The eight setting rows. Their positions must match the ProfileIndex constants, because
        /// rows are read and updated by those indices.
        /// </summary>
        private ObservableCollection<DiskOptimizerProfileProperty> _profileProperties;
        private bool _loadingAnimation;
        private bool _isBusy;
        private bool _profileApplied;

        #endregion

        #region commands

        public ICommand BackCommand
        {
            get
            {
                // The predicate keeps the page from being left while a load or apply task holds
                // IsBusy.
                return GetCommand("BackCommand",
                    () =>
                    {
                        Log.Verbose(LogModule.UI, "<DiskOptimizer> Received back command");
                        ExitPage();
                    },
                    () => !IsBusy);
            }
        }

        public ICommand ApplyCommand
        {
            get
            {
                return GetCommand("ApplyCommand",
                    () =>
                    {
                        Log.Verbose(LogModule.UI, "<DiskOptimizer> Received apply command");
                        // The license is queried on every click. Without unrestricted access, the
                        // upgrade prompt is sent and nothing is applied.
                        if (!OptimizeFeatureEnabled)
                        {
                            Messenger.Default.Send(new ShowUpgradeNowMessage() { Origin = ShowUpgradeNowMessageOrigin.MissingDiskOptimizerFeature });
                            return;
                        }
                        // Applies whichever tile LoadProfile last selected. With no tile selected,
                        // the click does nothing.
                        var item = _profileItems.FirstOrDefault(x => x.IsSelected);
                        if (item != null)
                        {
                            ApplyProfile(item.ProfileType);
                        }
                    },
                    () => !IsBusy);
            }
        }

        /// <summary>
        /// Sends the upgrade prompt every time, with no license or busy check.
        /// </summary>
        public ICommand ProBadgeCommand =>
            GetCommand("ProBadgeCommand", () =>
            {
                Messenger.Default.Send(new ShowUpgradeNowMessage() { Origin = ShowUpgradeNowMessageOrigin.MissingDiskOptimizerFeature });
            });

        #endregion

        #region ViewModel2 overrides

        protected override void OnContainerSet()
        {
            base.OnContainerSet();

            // The message can arrive before the view is shown. Unless it asks to apply, it only
            // records the profile for the next InitView.
            Messenger.Default.Register<DiskOptimizerSelectProfileMessage>(this, OnDiskOptimizerSelectProfileMessage);
        }

        /// <summary>
        /// InitView's load runs on a background task, so the rows may still be updating after this
        /// returns.
        /// </summary>
        public bool OnShowView()
        {
            InitView();
            return true;
        }

        public void OnHideView()
        {
            // Dropping both makes the next show re-read the system state and ask the service for
            // the active profile, instead of reusing the last preselection.
            _systemState = null;
            _preselectedActiveProfile = null;
        }

        #endregion

        #region private methods

        private void InitProfileItems()
        {
            // Later shows reuse the same tiles and change only their selection.
            if (_profileItems != null)
            {
                return;
            }

            // Each tile's DetailsCommand only loads its profile into the rows; applying goes
            // through ApplyCommand.
            _profileItems = new ObservableCollection<DiskOptimizerInfo>()
            {
                new DiskOptimizerInfo()
                {
                    Icon = "\ue080",
                    Caption = Localization.DiskTuneUpCapacity,
                    ProfileType = DiskOptimizerProfileType.Capacity,
                    DetailsCommand = GetCommand("LoadProfileCapacity", () => LoadProfile(DiskOptimizerProfileType.Capacity)),
                },
                new DiskOptimizerInfo()
                {
                    Icon = "\ue081",
                    Caption = Localization.DiskTuneUpReliability,
                    ProfileType = DiskOptimizerProfileType.Reliability,
                    DetailsCommand = GetCommand("LoadProfileReliability", () => LoadProfile(DiskOptimizerProfileType.Reliability)),
                },
                new DiskOptimizerInfo()
                {
                    Icon = "\ue082",
                    Caption = Localization.DiskTuneUpPerformance,
                    ProfileType = DiskOptimizerProfileType.Performance,
                    DetailsCommand = GetCommand("LoadProfilePerformance", () => LoadProfile(DiskOptimizerProfileType.Performance)),
                },
                new DiskOptimizerInfo()
                {
                    Icon ="\ue028",
                    Caption = Localization.DiskTuneUpCustom,
                    ProfileType = DiskOptimizerProfileType.Custom,
                    DetailsCommand =GetCommand("LoadProfileCustom", () => LoadProfile(DiskOptimizerProfileType.Custom)),
                }
            };

            // ProfileItems has no setter, so the change is raised here once the collection exists.
            Update("ProfileItems");
        }

        /// <summary>
        /// Row positions in _profileProperties. The collection literal in InitProfileProperties
        /// must list its rows in this order.
        /// </summary>
        private static class ProfileIndex
        {
            public const int HibernationMode = 0;
            public const int VirtualMemory = 1;
            public const int IndexingSearch = 2;
            public const int PrefetchSuperFetch = 3;
            public const int WriteCache = 4;
            public const int WriteCacheFlush = 5;
            public const int PowerOptions = 6;
            public const int SystemRestore = 7;
        }

        private void InitProfileProperties()
        {
            // profiles loaded once per application execution - readonly
            if (_profileProperties != null)
            {
                return;
            }

            // Every row starts checked and read-only with its Custom description until LoadProfile
            // overwrites all three. Button rows also open their shortcut through OpenShortcut.
            _profileProperties = new ObservableCollection<DiskOptimizerProfileProperty>()
            {
                // HibernationMode
                new DiskOptimizerProfileProperty()
                {
                    Kind = DiskOptimizerProfilePropertyKind.CheckBox,
                    Caption = Localization.DiskTuneUpHibernation,
                    Description = GetProfilePropertyDescription(ProfileIndex.HibernationMode, DiskOptimizerProfileType.Custom, true),
                    IsChecked = true,
                    IsReadOnly = true,
                },

                // VirtualMemory
                new DiskOptimizerProfileProperty()
                {
                    Kind = DiskOptimizerProfilePropertyKind.Button,
                    Caption = Localization.DiskTuneUpVirtualMemory,
                    Description = GetProfilePropertyDescription(ProfileIndex.VirtualMemory, DiskOptimizerProfileType.Custom, true),
                    IsChecked = true,
                    IsReadOnly = true,
                    ButtonCommand = GetCommand("ShowVirtualMemory", () => OpenShortcut(DiskOptimizerShortcut.VirtualMemory))
                },

                // IndexingSearch
                new DiskOptimizerProfileProperty()
                {
                    Kind = DiskOptimizerProfilePropertyKind.CheckBox,
                    Caption = Localization.DiskTuneUpIndexingSearch,
                    Description = GetProfilePropertyDescription(ProfileIndex.IndexingSearch, DiskOptimizerProfileType.Custom, true),
                    IsChecked = true,
                    IsReadOnly = true
                },

                // PrefetchSuperFetch
                new DiskOptimizerProfileProperty()
                {
                    Kind = DiskOptimizerProfilePropertyKind.CheckBox,
                    Caption = Localization.DiskTuneUpPrefetchSuperfetch,
                    Description = GetProfilePropertyDescription(ProfileIndex.PrefetchSuperFetch, DiskOptimizerProfileType.Custom, true),
                    IsChecked = true,
                    IsReadOnly = true
                },

                // WriteCache
                new DiskOptimizerProfileProperty()
                {
                    Kind = DiskOptimizerProfilePropertyKind.CheckBox,
                    Caption = Localization.DiskTuneUpWriteCache,
                    Description = GetProfilePropertyDescription(ProfileIndex.WriteCache, DiskOptimizerProfileType.Custom, true),
                    IsChecked = true,
                    IsReadOnly = true
                },

                // WriteCacheFlush
                new DiskOptimizerProfileProperty()
                {
                    Kind = DiskOptimizerProfilePropertyKind.CheckBox,
                    Caption = Localization.DiskTuneUpWriteCacheFlush,
                    Description = GetProfilePropertyDescription(ProfileIndex.WriteCacheFlush, DiskOptimizerProfileType.Custom, true),
                    IsChecked = true,
                    IsReadOnly = true
                },

                // PowerOptions
                new DiskOptimizerProfileProperty()
                {
                    Kind = DiskOptimizerProfilePropertyKind.Button,
                    Caption = Localization.DiskTuneUpPowerOptions,
                    Description = GetProfilePropertyDescription(ProfileIndex.PowerOptions, DiskOptimizerProfileType.Custom, true),
                    IsChecked = true,
                    IsReadOnly = true,
                    ButtonCommand = GetCommand("ShowPowerOptions", () => OpenShortcut(DiskOptimizerShortcut.PowerOptions))
                },

                // SystemRestore
                new DiskOptimizerProfileProperty()
                {
                    Kind = DiskOptimizerProfilePropertyKind.Button,
                    Caption = Localization.DiskTuneUpSystemRestore,
                    Description = GetProfilePropertyDescription(ProfileIndex.SystemRestore, DiskOptimizerProfileType.Custom, true),
                    IsChecked = true,
                    IsReadOnly = true,
                    ButtonCommand = GetCommand("ShowSystemRestore", () => OpenShortcut(DiskOptimizerShortcut.SystemRestore))
                },
            };

            Update("ProfileProperties");
        }

        /// <summary>
        /// synch is handed to LoadProfile so a caller can block until the rows and tile selection
        /// are updated.
        /// </summary>
        private void InitView(bool synch = false)
        {
            InitProfileItems();
            InitProfileProperties();

            var getProfilesResponse = DiskOptimizerService.GetProfiles();

            // Reset first, so a non-success response or a null list leaves null, which LoadProfile
            // then rejects. Only the null-list case is logged.
            _availableProfiles = default(List<DiskOptimizerProfile>);
            if (getProfilesResponse.Response == EResponse.Success)
            {
                if (getProfilesResponse.Profiles != null)
                {
                    _availableProfiles = getProfilesResponse.Profiles;
                }
                else
                {
                    Log.Error(LogModule.UI, "Failed to get disk profiles");
                }
            }

            // A profile preselected by message takes priority over the service's active profile.
            // If GetActiveProfile fails, Custom is shown.
            if (!_preselectedActiveProfile.HasValue)
            {
                var getActiveProfileResponse = DiskOptimizerService.GetActiveProfile();

                LoadProfile(
                    getActiveProfileResponse.Response == EResponse.Success
                        ? getActiveProfileResponse.ProfileType 
                        : DiskOptimizerProfileType.Custom,
                    synch);
            }
            else
            {
                LoadProfile(_preselectedActiveProfile.Value, synch);
            }
        }

        private void ExitPage()
        {
            // The proxy is resolved by its registration name. If the result is not a
            // DiskToolsBoardProxyViewModel, the page does not change.
            var mainViewModel = Container.Resolve<object>("DiskToolsBoardProxyViewModel") as DiskToolsBoardProxyViewModel;
            if (mainViewModel != null)
            {
                Log.Verbose(LogModule.UI, "<DiskToolsBoard> Showing view DiskToolsBoard");
                mainViewModel.SetActivePage("DiskToolsBoard");
            }
        }

        private void SelectProfile(DiskOptimizerProfileType profile)
        {
            foreach (var item in _profileItems)
            {
                // Each tile gets its own change notification, because only the IsSelected property
                // of existing items changes.
                item.IsSelected = item.ProfileType == profile;
                item.Update("IsSelected");
            }
        }

        /// <summary>
        /// A built-in profile gives a read-only, checked row whose text states that profile's
        /// default. Custom gives an editable row checked by the current system value. Example:
        /// Performance with defaultValue false yields the Disabled text, read-only, checked. Custom
        /// with currentValue false yields the Custom text, editable, unchecked.
        /// </summary>
        private void UpdateProfileProperty(int index, DiskOptimizerProfileType profile, bool defaultValue, bool currentValue)
        {
            var description = GetProfilePropertyDescription(index, profile, defaultValue);

            var item = _profileProperties[index];
            item.Description = description;
            item.IsReadOnly = profile != DiskOptimizerProfileType.Custom;
            item.IsChecked = profile != DiskOptimizerProfileType.Custom ? true : currentValue;
            item.Update("Description");
            item.Update("IsReadOnly");
            item.Update("IsChecked");
        }

        /// <summary>
        /// Virtual memory counts as enabled only when Automatic, so Manual maps to false on both
        /// sides.
        /// </summary>
        private void UpdateProfileProperty(int index, DiskOptimizerProfileType profile, DiskOptimizerProfileVirtualMemory defaultValue, DiskOptimizerProfileVirtualMemory currentValue)
        {
            UpdateProfileProperty(index, profile, defaultValue == DiskOptimizerProfileVirtualMemory.Automatic,
                currentValue == DiskOptimizerProfileVirtualMemory.Automatic);
        }

        /// <summary>
        /// Power option counts as enabled only when Balanced; any other option maps to false.
        /// </summary>
        private void UpdateProfileProperty(int index, DiskOptimizerProfileType profile, DiskOptimizerProfilePowerOption defaultValue, DiskOptimizerProfilePowerOption currentValue)
        {
            UpdateProfileProperty(index, profile, defaultValue == DiskOptimizerProfilePowerOption.Balanced,
                currentValue == DiskOptimizerProfilePowerOption.Balanced);
        }

        /// <summary>
        /// Custom always gets its own text whatever defaultEnabled is. Other profiles pick the
        /// enabled or disabled text.
        /// </summary>
        private string IfElseOtherwise(DiskOptimizerProfileType profile, bool defaultEnabled, string strEnabled, string strDisabled, string strCustom)
        {
            if (profile == DiskOptimizerProfileType.Custom)
            {
                return strCustom;
            }
            return defaultEnabled 
                ? strEnabled 
                : strDisabled;
        }

        /// <summary>
        /// Maps a row index to its three localized texts. An index outside the ProfileIndex
        /// constants yields an empty string.
        /// </summary>
        private string GetProfilePropertyDescription(int index, DiskOptimizerProfileType profile, bool defaultEnabled)
        {
            switch (index)
            {
                case ProfileIndex.HibernationMode:
                    return IfElseOtherwise(profile, defaultEnabled, 
                        Localization.DiskTuneUpHibernationEnabled,
                        Localization.DiskTuneUpHibernationDisabled,
                        Localization.DiskTuneUpHibernationCustom);
                case ProfileIndex.VirtualMemory:
                    return IfElseOtherwise(profile, defaultEnabled,
                        Localization.DiskTuneUpVirtualMemoryEnabled,
                        Localization.DiskTuneUpVirtualMemoryDisabled,
                        Localization.DiskTuneUpVirtualMemoryCustom);
                case ProfileIndex.IndexingSearch:
                    return IfElseOtherwise(profile, defaultEnabled,
                        Localization.DiskTuneUpIndexingSearchEnabled,
                        Localization.DiskTuneUpIndexingSearchDisabled,
                        Localization.DiskTuneUpIndexingSearchCustom);
                case ProfileIndex.PrefetchSuperFetch:
                    return IfElseOtherwise(profile, defaultEnabled,
                        Localization.DiskTuneUpPrefetchSuperfetchEnabled,
                        Localization.DiskTuneUpPrefetchSuperfetchDisabled,
                        Localization.DiskTuneUpPrefetchSuperfetchCustom);
                case ProfileIndex.WriteCache:
                    return IfElseOtherwise(profile, defaultEnabled,
                        Localization.DiskTuneUpWriteCacheEnabled,
                        Localization.DiskTuneUpWriteCacheDisabled,
                        Localization.DiskTuneUpWriteCacheCustom);
                case ProfileIndex.WriteCacheFlush:
                    return IfElseOtherwise(profile, defaultEnabled,
                        Localization.DiskTuneUpWriteCacheFlushEnabled,
                        Localization.DiskTuneUpWriteCacheFlushDisabled,
                        Localization.DiskTuneUpWriteCacheFlushCustom);
                case ProfileIndex.PowerOptions:
                    return IfElseOtherwise(profile, defaultEnabled,
                        Localization.DiskTuneUpPowerOptionsEnabled,
                        Localization.DiskTuneUpPowerOptionsDisabled,
                        Localization.DiskTuneUpPowerOptionsCustom);
                case ProfileIndex.SystemRestore:
                    return IfElseOtherwise(profile, defaultEnabled,
                        Localization.DiskTuneUpSystemRestoreEnabled,
                        Localization.DiskTuneUpSystemRestoreDisabled,
                        Localization.DiskTuneUpSystemRestoreCustom);
            }

            return string.Empty;
        }

        /// <summary>
        /// Refuses to run while busy or before the profiles are fetched. Otherwise a background
        /// task finds the definition for the type, fills _systemState if needed, updates all eight
        /// rows, then selects the tile. If the service has no definition for the type, nothing
        /// changes.
        /// </summary>
        private void LoadProfile(DiskOptimizerProfileType profile, bool synch = false)
        {
            if (IsBusy)
            {
                Log.Verbose(LogModule.UI, "Cannot load profile because busy");
                return;
            }

            if (_availableProfiles == null)
            {
                Log.Error(LogModule.UI, "Can't load a profile: profiles are not initialized");
                return;
            }

            // Set before the task starts so an overlapping call or click is rejected. The finally
            // inside the task clears it even if a service call throws.
            IsBusy = true;
            var task = TaskFactory.Start("LoadDiskProfile", () =>
            {
                try
                {
                    var loadProfile = _availableProfiles.FirstOrDefault(item => item.Type == profile);
                    if (loadProfile == null)
                    {
                        return;
                    }
                    // The system state is read only when not cached, and the loading animation
                    // shows only during that read.
                    if (_systemState == null)
                    {
                        LoadingAnimation = true;
                        try
                        {
                            Log.Verbose(LogModule.UI, "Refreshing current system state");
                            var getProfileStateResponse = DiskOptimizerService.GetSystemState();
                            // On failure or a null profile, the loaded profile's own values are
                            // cached. Custom rows then show that profile's settings as the current
                            // ones.
                            _systemState = getProfileStateResponse.Response == EResponse.Success && getProfileStateResponse.Profile != null
                                ? getProfileStateResponse.Profile
                                : loadProfile;
                        }
                        finally
                        {
                            LoadingAnimation = false;
                        }
                    }

                    Log.Verbose(LogModule.UI, "Updating profile properties for " + profile);
                    // Each call pairs the profile's default with the system's current value for
                    // the same setting. The index and both fields must refer to that one setting.
                    UpdateProfileProperty(ProfileIndex.HibernationMode, profile, loadProfile.HibernationMode, _systemState.HibernationMode);
                    UpdateProfileProperty(ProfileIndex.VirtualMemory, profile, loadProfile.VirtualMemory, _systemState.VirtualMemory);
                    UpdateProfileProperty(ProfileIndex.IndexingSearch, profile, loadProfile.IndexingService, _systemState.IndexingService);
                    UpdateProfileProperty(ProfileIndex.PrefetchSuperFetch, profile, loadProfile.PrefetchSuperFetch, _systemState.PrefetchSuperFetch);
                    UpdateProfileProperty(ProfileIndex.WriteCache, profile, loadProfile.WriteCacheBuffer, _systemState.WriteCacheBuffer);
                    UpdateProfileProperty(ProfileIndex.WriteCacheFlush, profile, loadProfile.WriteCacheBufferFlushing, _systemState.WriteCacheBufferFlushing);
                    UpdateProfileProperty(ProfileIndex.PowerOptions, profile, loadProfile.PowerOption, _systemState.PowerOption);
                    UpdateProfileProperty(ProfileIndex.SystemRestore, profile, loadProfile.SystemRestore, _systemState.SystemRestore);

                    Log.Verbose(LogModule.UI, "Selecting profile " + profile);
                    SelectProfile(profile);

                }
                finally
                {
                    IsBusy = false;
                }
            });

            if (synch)
            {
                // Blocks the calling thread until the task has finished updating rows and
                // selection.
                task.Wait();
            }
        }

        /// <summary>
        /// On success the cache is dropped, so the next profile load reads the settings again,
        /// since the opened shortcut may have changed them.
        /// </summary>
        private void OpenShortcut(DiskOptimizerShortcut shortcut)
        {
            Log.Verbose(LogModule.UI, "Opening shortcut " + shortcut);
            var commandResponse = DiskOptimizerService.OpenShortcut(
                new DiskOptimizerOpenShortcutArgs()
                {
                    Shortcut = shortcut,
                });

            if (commandResponse != null && commandResponse.Response == EResponse.Success)
            {
                Log.Verbose(LogModule.UI, "Resetting system state because of opened shortcut");
                _systemState = null;
            }
        }

        /// <summary>
        /// Refuses to run while busy or before the profiles are fetched. Otherwise it shows the
        /// applying animation and sends the profile on a background task. After a successful apply
        /// it reloads the rows from a fresh system state, sets ProfileApplied and sends
        /// DiskOptimizerProfileSelectedMessage.
        /// </summary>
        private void ApplyProfile(DiskOptimizerProfileType profile)
        {
            if (IsBusy)
            {
                Log.Verbose(LogModule.UI, "Cannot apply profile because busy");
                return;
            }

            if (_availableProfiles == null)
            {
                Log.Error(LogModule.UI, "Can't apply a profile: profiles are not initialized");
                return;
            }

            IsBusy = true;
            LoadingAnimationCaption = Localization.DiskTuneUpApplyingProfile;
            LoadingAnimation = true;
            TaskFactory.Start("ApplyDiskProfile", () =>
            {
                var applied = false;
                try
                {
                    var applyProfile = _availableProfiles.FirstOrDefault(item => item.Type == profile);
                    if (applyProfile == null)
                    {
                        return;
                    }
                    // For Custom, the checkbox states are written into the cached definition
                    // itself, so they stay in _availableProfiles until the next InitView fetch.
                    // Virtual memory and power option are sent as Manual and Custom whatever their
                    // rows show.
                    if (applyProfile.Type == DiskOptimizerProfileType.Custom)
                    {
                        Log.Verbose(LogModule.UI, "Updating profile properties because custom");
                        applyProfile.HibernationMode = _profileProperties[ProfileIndex.HibernationMode].IsChecked;
                        applyProfile.VirtualMemory = DiskOptimizerProfileVirtualMemory.Manual;
                        applyProfile.IndexingService = _profileProperties[ProfileIndex.IndexingSearch].IsChecked;
                        applyProfile.PrefetchSuperFetch = _profileProperties[ProfileIndex.PrefetchSuperFetch].IsChecked;
                        applyProfile.WriteCacheBuffer = _profileProperties[ProfileIndex.WriteCache].IsChecked;
                        applyProfile.WriteCacheBufferFlushing = _profileProperties[ProfileIndex.WriteCacheFlush].IsChecked;
                        applyProfile.PowerOption = DiskOptimizerProfilePowerOption.Custom;
                        applyProfile.SystemRestore = _profileProperties[ProfileIndex.SystemRestore].IsChecked;
                    }

                    Log.Verbose(LogModule.UI, "Applying profile " + profile);
                    var response = DiskOptimizerService.SetActiveProfile(
                        new DiskOptimizerSetProfileArgs()
                        {
                            Profile = applyProfile,
                        }
                    );
                    // A null or failed response ends the task here. The finally then stops the
                    // animation, and no reload or message follows.
                    if (response == null || response.Response != EResponse.Success)
                    {
                        return;
                    }

                    applied = true;
                }
                finally
                {
                    // Cleared before the reload because LoadProfile refuses to run while busy. The
                    // returns above exit the whole task, so the code after this block runs only
                    // after a successful apply.
                    IsBusy = false;
                    if (!applied)
                    {
                        LoadingAnimation = false;
                        LoadingAnimationCaption = null;
                    }
                }

                Log.Verbose(LogModule.UI, "Reloading current profile");
                _systemState = null;
                // LoadProfile starts its own task and returns without waiting, so the lines below
                // can run before the reload finishes.
                LoadProfile(profile);

                LoadingAnimation = false;
                LoadingAnimationCaption = null;

                // Nothing in this class sets this back to false.
                ProfileApplied = true;

                Messenger.Default.Send(new DiskOptimizerProfileSelectedMessage());
            });
        }

        /// <summary>
        /// Profile requested by DiskOptimizerSelectProfileMessage. When set, InitView loads it
        /// instead of the active profile; OnHideView clears it.
        /// </summary>
        private DiskOptimizerProfileType? _preselectedActiveProfile;

        private void OnDiskOptimizerSelectProfileMessage(DiskOptimizerSelectProfileMessage msg)
        {
            _preselectedActiveProfile = msg.Profile;

            if (!msg.Apply)
            {
                return;
            }

            // Loads the requested profile synchronously first, so its tile is selected and IsBusy
            // is false again before ApplyCommand picks the selected tile. If the command is
            // disabled, nothing is applied but the preselection still stands. Execute can still
            // show the upgrade prompt instead.
            if (ApplyCommand.CanExecute(null))
            {
                InitView(synch: true);
                ApplyCommand.Execute(null);
            }
        }

        #endregion

        #region service client

        [Dependency]
        public ILicenseServiceClient LicenseService { get; set; }

        #endregion

        #region properties

        public object Texts
        {
            get
            {
                // Resolved from the container on every read.
                return Container.Resolve<Localization>();
            }
        }

        public ObservableCollection<DiskOptimizerInfo> ProfileItems
        {
            get { return _profileItems; }
        }

        public ObservableCollection<DiskOptimizerProfileProperty> ProfileProperties
        {
            get { return _profileProperties; }
        }

        public bool LoadingAnimation
        {
            get { return _loadingAnimation; }
            // Also raises the caption change, because LoadingAnimationCaption is an auto-property
            // with no notification of its own. Set the caption before the flag, as ApplyProfile
            // does.
            set
            {
                _loadingAnimation = value;
                Update("LoadingAnimation");
                Update("LoadingAnimationCaption");
            }
        }

        public string LoadingAnimationCaption
        {
            get;
            set;
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            // Both commands' can-execute predicates read IsBusy, so both are refreshed here.
            // LoadProfile and ApplyProfile also run this setter from their background tasks.
            set
            {
                _isBusy = value;

                BackCommand.UpdateCommand();
                ApplyCommand.UpdateCommand();
            }
        }

        public bool ProfileApplied
        {
            get { return _profileApplied; }
            set
            {
                _profileApplied = value;
                Update("ProfileApplied");
            }
        }

        public bool OptimizeFeatureEnabled
        {
            // Queries the license service on every read. Only Unrestricted counts as enabled; any
            // other availability disables applying.
            get
            {
                var featureResponse = LicenseService.GetFeature(
                    new LicenseFeatureArgs()
                    {
                        Feature = LicenseFeature.OptimizeFeature
                    });

                return featureResponse.Available == LicenseFeatureAvailable.Unrestricted;
            }
        }

        #endregion
    }
}
