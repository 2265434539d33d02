/*
 * Drives a disk optimizer page with four selectable profiles and eight property rows, and applies
 * the selected profile through the injected service. OnShowView builds both collections once,
 * fetches the available profiles, then loads either a profile preselected by a messenger message
 * or the service's active one. LoadProfile and ApplyProfile do their work in background tasks
 * started by TaskFactory and guarded by IsBusy, which also disables the Back and Apply commands.
 * The system state is cached in _systemState and cleared on hide, after a shortcut opens
 * successfully and after a successful apply, so the next load asks the service again.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.Styles.Standard;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class DiskToolsBoardDiskOptimizerViewModel : ViewModel2, IViewModelEvents
    {
        /// <summary>
        /// Positions of the rows in _profileProperties and the cases in
        /// GetProfilePropertyDescription; the row order built in InitProfileProperties must match
        /// these values.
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

        /// <summary>
        /// Profiles from the last successful GetProfiles call; set to null when the call fails or
        /// returns no list.
        /// </summary>
        private List<DiskOptimizerProfile> _availableProfiles;
        /// <summary>
        /// Cached current system settings; null means the next LoadProfile must query the service
        /// before it fills the rows.
        /// </summary>
        private DiskOptimizerProfile _systemState;
        /// <summary>
        /// Profile chosen by a preselect message; while set, it wins over the service's active
        /// profile when the view is shown, and hiding the view clears it so it applies to one
        /// showing only.
        /// </summary>
        private DiskOptimizerProfileType? _preselectedActiveProfile = null;

        private ObservableCollection<DiskOptimizerInfo> _profileItems;
        private ObservableCollection<DiskOptimizerProfileProperty> _profileProperties;

        private bool _loadingAnimation;
        private bool _isBusy;
        private bool _profileApplied;

        public ICommand BackCommand 
        {
            get
            {
                // The command can run only while no load or apply is in progress; IsBusy's setter
                // refreshes this check.
                return GetCommand(
                    "BackCommand",
                    () =>
                    {
                        Log.Verbose(LogModule.MajorPit, "<DiskOptimizer> Received back command");
                        ExitPage();
                    },
                    () => !IsBusy);
            }
        }

        public ICommand ApplyCommand
        {
            get
            {
                return GetCommand(
                    "ApplyCommand",
                    () =>
                    {
                        Log.Verbose(LogModule.MajorPit, "<DiskOptimizer> Received apply command");
                        // Applies whichever profile item is marked selected; if none is selected,
                        // the command does nothing.
                        var profile = _profileItems.FirstOrDefault(item => item.IsSelected);
                        if (profile != null)
                        {
                            ApplyProfile(profile.ProfileType);
                        }
                    },
                    () => !IsBusy);
            }
        }

        protected override void OnContainerSet()
        {
            base.OnContainerSet();
            // The message only stores the profile; it takes effect the next time InitView runs.
            Messenger.Default.Register<DiskOptimizerPreselectProfileMessage>(this, OnDiskOptimizerPreselectProfileMessage);
        }

        public bool OnShowView()
        {
            InitView();
            return true;
        }

        public void OnHideView()
        {
            // Clearing the cache here makes the next showing read fresh system state.
            _systemState = null;
            _preselectedActiveProfile = null;
        }

        [Dependency]
        public IDiskOptimizerServiceClient DiskOptimizerService { get; set; }

        private void InitProfileItems()
        {
            // Built once per instance; later showings reuse the same items and only change their
            // selection.
            if (_profileItems != null)
            {
                return;
            }

            _profileItems = new ObservableCollection<DiskOptimizerInfo>
            {
                new DiskOptimizerInfo
                {
                    // Each item's command loads its own profile type into the property rows.
                    Icon = "\xE080",
                    Caption = Localization.DiskTuneUpCapacity,
                    ProfileType = DiskOptimizerProfileType.Capacity,
                    Command = GetCommand("LoadProfileCapacity", () => LoadProfile(DiskOptimizerProfileType.Capacity))
                },
                new DiskOptimizerInfo
                {
                    Icon = "\xE081",
                    Caption = Localization.DiskTuneUpReliability,
                    ProfileType = DiskOptimizerProfileType.Reliability,
                    Command = GetCommand("LoadProfileReliability", () => LoadProfile(DiskOptimizerProfileType.Reliability))
                },
                new DiskOptimizerInfo
                {
                    Icon = "\xE082",
                    Caption = Localization.DiskTuneUpPerformance,
                    ProfileType = DiskOptimizerProfileType.Performance,
                    Command = GetCommand("LoadProfilePerformance", () => LoadProfile(DiskOptimizerProfileType.Performance))
                },
                new DiskOptimizerInfo
                {
                    Icon = "\xE028",
                    Caption = Localization.DiskTuneUpCustom,
                    ProfileType = DiskOptimizerProfileType.Custom,
                    Command = GetCommand("LoadProfileCustom", () => LoadProfile(DiskOptimizerProfileType.Custom))
                }
            };

            Update("ProfileItems");
        }

        private void InitProfileProperties()
        {
            if (_profileProperties != null)
            {
                return;
            }

            _profileProperties = new ObservableCollection<DiskOptimizerProfileProperty>
            {
                new DiskOptimizerProfileProperty
                {
                    // Starting values match what the Custom profile shows before any state is
                    // known; LoadProfile rewrites the description, read-only flag and check state
                    // of every row. Button rows also carry a command that opens a system settings
                    // shortcut.
                    Kind = DiskOptimizerProfilePropertyKind.CheckBox,
                    Caption = Localization.DiskTuneUpHibernation,
                    Description = GetProfilePropertyDescription(ProfileIndex.HibernationMode, DiskOptimizerProfileType.Custom, true),
                    IsChecked = true,
                    IsReadOnly = true
                },
                new DiskOptimizerProfileProperty
                {
                    Kind = DiskOptimizerProfilePropertyKind.Button,
                    Caption = Localization.DiskTuneUpVirtualMemory,
                    Description = GetProfilePropertyDescription(ProfileIndex.VirtualMemory, DiskOptimizerProfileType.Custom, true),
                    IsChecked = true,
                    IsReadOnly = true,
                    ButtonCommand = GetCommand("ShowVirtualMemory", () => OpenShortcut(DiskOptimizerShortcut.VirtualMemory))
                },
                new DiskOptimizerProfileProperty
                {
                    Kind = DiskOptimizerProfilePropertyKind.CheckBox,
                    Caption = Localization.DiskTuneUpIndexingSearch,
                    Description = GetProfilePropertyDescription(ProfileIndex.IndexingSearch, DiskOptimizerProfileType.Custom, true),
                    IsChecked = true,
                    IsReadOnly = true
                },
                new DiskOptimizerProfileProperty
                {
                    Kind = DiskOptimizerProfilePropertyKind.CheckBox,
                    Caption = Localization.DiskTuneUpPrefetchSuperfetch,
                    Description = GetProfilePropertyDescription(ProfileIndex.PrefetchSuperFetch, DiskOptimizerProfileType.Custom, true),
                    IsChecked = true,
                    IsReadOnly = true
                },
                new DiskOptimizerProfileProperty
                {
                    Kind = DiskOptimizerProfilePropertyKind.CheckBox,
                    Caption = Localization.DiskTuneUpWriteCache,
                    Description = GetProfilePropertyDescription(ProfileIndex.WriteCache, DiskOptimizerProfileType.Custom, true),
                    IsChecked = true,
                    IsReadOnly = true
                },
                new DiskOptimizerProfileProperty
                {
                    Kind = DiskOptimizerProfilePropertyKind.CheckBox,
                    Caption = Localization.DiskTuneUpWriteCacheFlush,
                    Description = GetProfilePropertyDescription(ProfileIndex.WriteCacheFlush, DiskOptimizerProfileType.Custom, true),
                    IsChecked = true,
                    IsReadOnly = true
                },
                new DiskOptimizerProfileProperty
                {
                    Kind = DiskOptimizerProfilePropertyKind.Button,
                    Caption = Localization.DiskTuneUpPowerOptions,
                    Description = GetProfilePropertyDescription(ProfileIndex.PowerOptions, DiskOptimizerProfileType.Custom, true),
                    IsChecked = true,
                    IsReadOnly = true,
                    ButtonCommand = GetCommand("ShowPowerOptions", () => OpenShortcut(DiskOptimizerShortcut.PowerOptions))
                },
                new DiskOptimizerProfileProperty
                {
                    Kind = DiskOptimizerProfilePropertyKind.Button,
                    Caption = Localization.DiskTuneUpSystemRestore,
                    Description = GetProfilePropertyDescription(ProfileIndex.SystemRestore, DiskOptimizerProfileType.Custom, true),
                    IsChecked = true,
                    IsReadOnly = true,
                    ButtonCommand = GetCommand("ShowSystemRestore", () => OpenShortcut(DiskOptimizerShortcut.SystemRestore))
                }
            };

            Update("ProfileProperties");
        }

        private void InitView()
        {
            InitProfileItems();
            InitProfileProperties();

            // The field is reset first so that a failed response leaves it null rather than
            // holding a list from an earlier showing.
            var response = DiskOptimizerService.GetProfiles();
            _availableProfiles = null;
            if (response.Response == EResponse.Success && response.Profiles != null)
            {
                _availableProfiles = response.Profiles;
            }            

            // Without a preselection, the service's active profile is loaded, falling back to
            // Custom when that call does not succeed.
            if (!_preselectedActiveProfile.HasValue)
            {
                var profileResponse = DiskOptimizerService.GetActiveProfile();
                LoadProfile(profileResponse.Response == EResponse.Success ? 
                    profileResponse.ProfileType : 
                    DiskOptimizerProfileType.Custom);
                return;
            }

            LoadProfile(_preselectedActiveProfile.Value);
        }

        private void ExitPage()
        {
            // Switches the named proxy view model back to its DiskToolsBoard page; the cast
            // expects the container to register that name with a DiskToolsBoardProxyViewModel.
            object item = Container.Resolve<object>("DiskToolsBoardProxyViewModel", new ResolverOverride[0]);
            if (item != null)
            {
                Log.Verbose(LogModule.MajorPit, "<DiskToolsBoard> Showing view DiskToolsBoard");
                ((DiskToolsBoardProxyViewModel)item).SetActivePage("DiskToolsBoard");
            }
        }

        private void SelectProfile(DiskOptimizerProfileType profile)
        {
            foreach (var profileItem in _profileItems)
            {
                // Each item is refreshed, so exactly the items matching the type become selected;
                // an unknown type leaves none selected.
                profileItem.IsSelected = profileItem.ProfileType == profile;
                profileItem.Update("IsSelected");
            }
        }

        /// <summary>
        /// For a fixed profile the row is read-only and always checked, and its description shows
        /// the profile's default. Example: Performance with defaultValue false gives the Disabled
        /// text, IsReadOnly true and IsChecked true whatever currentValue is. For Custom, the row
        /// is editable, gets the Custom text, and is checked only when currentValue is true.
        /// </summary>
        private void UpdateProfileProperty(int index, DiskOptimizerProfileType profile, bool defaultValue, bool currentValue)
        {
            var description = GetProfilePropertyDescription(index, profile, defaultValue);
            var item = _profileProperties[index];
            item.Description = description;
            item.IsReadOnly = profile != DiskOptimizerProfileType.Custom;
            item.IsChecked = profile != DiskOptimizerProfileType.Custom || currentValue;

            item.Update("Description");
            item.Update("IsReadOnly");
            item.Update("IsChecked");
        }

        /// <summary>
        /// Virtual memory counts as enabled only when the value is Default; every other value is
        /// treated as disabled.
        /// </summary>
        private void UpdateProfileProperty(int index, DiskOptimizerProfileType profile, DiskOptimizerProfileVirtualMemory defaultValue, DiskOptimizerProfileVirtualMemory currentValue)
        {
            UpdateProfileProperty(index, profile, defaultValue == DiskOptimizerProfileVirtualMemory.Default, currentValue == DiskOptimizerProfileVirtualMemory.Default);
        }

        /// <summary>
        /// Like the virtual memory overload, only the Default power option counts as enabled.
        /// </summary>
        private void UpdateProfileProperty(int index, DiskOptimizerProfileType profile, DiskOptimizerProfilePowerOption defaultValue, DiskOptimizerProfilePowerOption currentValue)
        {
            UpdateProfileProperty(index, profile, defaultValue == DiskOptimizerProfilePowerOption.Default, currentValue == DiskOptimizerProfilePowerOption.Default);
        }

        /// <summary>
        /// Custom takes priority over the default flag, so a custom profile always shows the custom
        /// text even when defaultEnabled is false.
        /// </summary>
        private string IfElseOtherwise(DiskOptimizerProfileType profile, bool defaultEnabled, string strEnabled, string strDisabled, string strCustom)
        {
            if (profile == DiskOptimizerProfileType.Custom)
            {
                return strCustom;
            }

            if (!defaultEnabled)
            {
                return strDisabled;
            }

            return strEnabled;
        }

        private string GetProfilePropertyDescription(int index, DiskOptimizerProfileType profile, bool defaultEnabled)
        {
            // An index with no matching case yields an empty description.
            switch (index)
            {
                case ProfileIndex.HibernationMode:
                    return IfElseOtherwise(
                        profile,
                        defaultEnabled,
                        Localization.DiskTuneUpHibernationEnabled,
                        Localization.DiskTuneUpHibernationDisabled,
                        Localization.DiskTuneUpHibernationCustom);

                case ProfileIndex.VirtualMemory:
                    return IfElseOtherwise(
                        profile,
                        defaultEnabled,
                        Localization.DiskTuneUpVirtualMemoryEnabled,
                        Localization.DiskTuneUpVirtualMemoryDisabled,
                        Localization.DiskTuneUpVirtualMemoryCustom);

                case ProfileIndex.IndexingSearch:
                    return IfElseOtherwise(
                        profile,
                        defaultEnabled,
                        Localization.DiskTuneUpIndexingSearchEnabled,
                        Localization.DiskTuneUpIndexingSearchDisabled,
                        Localization.DiskTuneUpIndexingSearchCustom);

                case ProfileIndex.PrefetchSuperFetch:
                    return IfElseOtherwise(
                        profile,
                        defaultEnabled,
                        Localization.DiskTuneUpPrefetchSuperfetchEnabled,
                        Localization.DiskTuneUpPrefetchSuperfetchDisabled,
                        Localization.DiskTuneUpPrefetchSuperfetchCustom);

                case ProfileIndex.WriteCache:
                    return IfElseOtherwise(
                        profile,
                        defaultEnabled,
                        Localization.DiskTuneUpWriteCacheEnabled,
                        Localization.DiskTuneUpWriteCacheDisabled,
                        Localization.DiskTuneUpWriteCacheCustom);

                case ProfileIndex.WriteCacheFlush:
                    return IfElseOtherwise(
                        profile,
                        defaultEnabled,
                        Localization.DiskTuneUpWriteCacheFlushEnabled,
                        Localization.DiskTuneUpWriteCacheFlushDisabled,
                        Localization.DiskTuneUpWriteCacheFlushCustom);

                case ProfileIndex.PowerOptions:
                    return IfElseOtherwise(
                        profile,
                        defaultEnabled,
                        Localization.DiskTuneUpPowerOptionsEnabled,
                        Localization.DiskTuneUpPowerOptionsDisabled,
                        Localization.DiskTuneUpPowerOptionsCustom);

                case ProfileIndex.SystemRestore:
                    return IfElseOtherwise(
                        profile,
                        defaultEnabled,
                        Localization.DiskTuneUpSystemRestoreEnabled,
                        Localization.DiskTuneUpSystemRestoreDisabled,
                        Localization.DiskTuneUpSystemRestoreCustom);

                default:
                    return String.Empty;
            }
        }

        private void LoadProfile(DiskOptimizerProfileType profile)
        {
            // A request made while another load or apply runs is dropped, not queued.
            if (IsBusy)
            {
                Log.Verbose(LogModule.MajorPit, "Cannot load profile because busy");
                return;
            }

            IsBusy = true;
            TaskFactory.Start("LoadDiskProfile", () =>
                {
                    try
                    {
                        // A type that is missing from the available profiles leaves every row
                        // unchanged, but the finally block still clears IsBusy.
                        var profileData = _availableProfiles.FirstOrDefault(item => item.Type == profile);
                        if (profileData == null)
                        {
                            return;
                        }

                        // The service is only asked when the cache is empty; if the call fails,
                        // the profile's own data stands in as the current state, so current values
                        // equal the defaults.
                        if(_systemState == null)
                        {
                            LoadingAnimation = true;
                            // The finally block turns the loading animation off even when the
                            // state request throws.
                            try
                            {
                                Log.Verbose(LogModule.MajorPit, "Refreshing current system state");
                                var stateResponse = DiskOptimizerService.GetSystemState();
                                _systemState = stateResponse.Response == EResponse.Success && 
                                               stateResponse.Profile != null ? 
                                    stateResponse.Profile : 
                                    profileData;
                            }
                            finally
                            {
                                LoadingAnimation = false;
                            }
                        }

                        Log.Verbose(LogModule.MajorPit, "Updating profile properties for " + profile);
                        // Each call rewrites one row at its ProfileIndex position, pairing the
                        // profile's default with the current system value.
                        UpdateProfileProperty(ProfileIndex.HibernationMode, profile, profileData.HibernationMode, _systemState.HibernationMode);
                        UpdateProfileProperty(ProfileIndex.VirtualMemory, profile, profileData.VirtualMemory, _systemState.VirtualMemory);
                        UpdateProfileProperty(ProfileIndex.IndexingSearch, profile, profileData.IndexingService, _systemState.IndexingService);
                        UpdateProfileProperty(ProfileIndex.PrefetchSuperFetch, profile, profileData.PrefetchSuperFetch, _systemState.PrefetchSuperFetch);
                        UpdateProfileProperty(ProfileIndex.WriteCache, profile, profileData.WriteCacheBuffer, _systemState.WriteCacheBuffer);
                        UpdateProfileProperty(ProfileIndex.WriteCacheFlush, profile, profileData.WriteCacheBufferFlushing, _systemState.WriteCacheBufferFlushing);
                        UpdateProfileProperty(ProfileIndex.PowerOptions, profile, profileData.PowerOption, _systemState.PowerOption);
                        UpdateProfileProperty(ProfileIndex.SystemRestore, profile, profileData.SystemRestore, _systemState.SystemRestore);
                        Log.Verbose(LogModule.MajorPit, "Selecting profile " + profile);
                        // Selection is changed only after the rows are filled, so a missing
                        // profile never changes the highlighted item.
                        SelectProfile(profile);
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                });
        }

        private void OpenShortcut(DiskOptimizerShortcut shortcut)
        {
            Log.Verbose(LogModule.MajorPit, "Opening shortcut " + shortcut);
            // On success the cache is cleared so that the next load reads the settings again; no
            // reload is started here.
            var response = DiskOptimizerService.OpenShortcut(new DiskOptimizerOpenShortcutArgs
            {
                Shortcut = shortcut
            });

            if(response != null && response.Response == EResponse.Success)
            {
                Log.Verbose(LogModule.MajorPit, "Resetting system state because of opened shortcut");
                _systemState = null;
            }
        }

        private void ApplyProfile(DiskOptimizerProfileType profile)
        {
            // Same busy guard as LoadProfile; a second apply during a load or apply is ignored.
            if (IsBusy)
            {
                Log.Verbose(LogModule.MajorPit, "Cannot apply profile because busy");
                return;
            }

            IsBusy = true;
            // The caption is set before LoadingAnimation because only that setter raises the
            // caption's change notification.
            LoadingAnimationCaption = Localization.DiskTuneUpApplyingProfile;
            LoadingAnimation = true;
            TaskFactory.Start("ApplyDiskProfile", () =>
            {
                var applied = false;
                try
                {
                    var profileData = _availableProfiles.FirstOrDefault(item => item.Type == profile);
                    if (profileData == null)
                    {
                        return;
                    }

                    // For Custom, the checkbox states are copied into the profile object taken
                    // from _availableProfiles, so that list keeps the edited values for later
                    // loads. Virtual memory and power option are set to fixed values instead of
                    // their rows' states.
                    if (profileData.Type == DiskOptimizerProfileType.Custom)
                    {
                        Log.Verbose(LogModule.MajorPit, "Updating profile properties because custom");
                        profileData.HibernationMode = _profileProperties[ProfileIndex.HibernationMode].IsChecked;
                        profileData.VirtualMemory = DiskOptimizerProfileVirtualMemory.Enabled;
                        profileData.IndexingService = _profileProperties[ProfileIndex.IndexingSearch].IsChecked;
                        profileData.PrefetchSuperFetch = _profileProperties[ProfileIndex.PrefetchSuperFetch].IsChecked;
                        profileData.WriteCacheBuffer = _profileProperties[ProfileIndex.WriteCache].IsChecked;
                        profileData.WriteCacheBufferFlushing = _profileProperties[ProfileIndex.WriteCacheFlush].IsChecked;
                        profileData.PowerOption = DiskOptimizerProfilePowerOption.NoAction;
                        profileData.SystemRestore = _profileProperties[ProfileIndex.SystemRestore].IsChecked;
                    }

                    Log.Verbose(LogModule.MajorPit, "Applying profile " + profile);
                    var applyResponse = DiskOptimizerService.SetActiveProfile(new DiskOptimizerSetProfileArgs
                    {
                        Profile = profileData
                    });
                    // A null or failed response leaves applied false, and returning here also
                    // skips the reload below.
                    if (applyResponse == null || applyResponse.Response != EResponse.Success)
                    {
                        return;
                    }

                    applied = true;
                }
                finally
                {
                    // IsBusy is cleared before the reload below, otherwise LoadProfile's busy
                    // guard would reject it. On success the animation stays on so it is still
                    // showing while the reload starts.
                    IsBusy = false;
                    if (!applied)
                    {
                        LoadingAnimation = false;
                        LoadingAnimationCaption = null;
                    }
                }

                Log.Verbose(LogModule.MajorPit, "Reloading current profile");
                // Clearing the cache makes the reload query the system state produced by the
                // apply.
                _systemState = null;
                LoadProfile(profile);
                LoadingAnimation = false;
                LoadingAnimationCaption = null;
                // Set only on the success path; nothing in this class resets it to false.
                ProfileApplied = true;
            });
        }

        private void OnDiskOptimizerPreselectProfileMessage(DiskOptimizerPreselectProfileMessage msg)
        {
            _preselectedActiveProfile = msg.Profile;
        }
        /// <summary>
        /// Resolves the localization object from the container on every read.
        /// </summary>
        public object Texts { get { return Container.Resolve<Localization>(); } }

        public ObservableCollection<DiskOptimizerInfo> ProfileItems
        {
            get { return _profileItems; }
        }

        public ObservableCollection<DiskOptimizerProfileProperty> ProfileProperties
        {
            get { return _profileProperties; }
        }

        /// <summary>
        /// Also raises the caption's notification, because LoadingAnimationCaption is an
        /// auto-property that raises none itself.
        /// </summary>
        public bool LoadingAnimation
        {
            get { return _loadingAnimation; }
            set
            {
                _loadingAnimation = value;
                Update("LoadingAnimation");
                Update("LoadingAnimationCaption");
            }
        }

        public string LoadingAnimationCaption { get; set; }
        
        /// <summary>
        /// Raises no change notification of its own; it only makes both commands re-evaluate their
        /// can-execute checks.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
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
    }
}
