/*
 * Backs the disk tools board. It exposes commands that either start the separate tools executable
 * with a switch or swap the main window content. It also builds the disk overview, disk optimizer
 * profile and disk explorer lists that the view binds to. OnShowView drives each refresh in order:
 * the license check sets ToolsArePro first, and that flag then decides whether several commands
 * act or send an upgrade prompt instead. Slow service calls run through TaskFactory on background
 * tasks, and their changes to bound state are marshalled through the Dispatcher resolved from the
 * container. Messenger messages link this model to the optimizer sub-model: a profile selection is
 * sent out, and the reply re-reads the active profile and ends the switching state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Resources.Text;
using Microsoft.Practices.Unity;
using TaskFactory = Dalrotia.Optimizer.Core.Common.Library.TaskFactory;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    /// <summary>
    /// The message handlers are registered only in OnContainerSet, and the service clients are
    /// filled through their Dependency attributes. The container must therefore be set before
    /// OnShowView or any command runs.
    /// </summary>
    public class DiskToolsBoardViewModel : ViewModel2, IViewModelEvents
    {

        #region Disk and file tools

        public ICommand DiskDoctorCommand
        {
            get
            {
                // Starts the tools executable with the -DiskDoctor switch after recording the
                // screen event; no license check is made in this command.
                return GetCommand("DiskDoctor", () =>
                {
                    ExecuteExternalTool("-DiskDoctor", "tools disk doctor");
                });
            }
        }

        public ICommand DefragmenterCommand
        {
            get
            {
                // Opens the defragmenter inside the main window through ShowTool rather than as a
                // separate process, using the default blurred background.
                return GetCommand("DefragmenterCommand", () =>
                {
                    ShowTool("DefragmenterMain", "tools disk defragmenter");
                });
            }
        }

        public ICommand FindZeroByteFilesCommand
        {
            get
            {
                // Starts the tools executable with the -ZeroFileFinder switch.
                return GetCommand("FindZeroByteFilesCommand", () =>
                {
                    ExecuteExternalTool("-ZeroFileFinder", "tools zero byte files");
                });
            }
        }

        public ICommand DuplicateFinderCommand
        {
            get
            {
                // Starts the tools executable with the -SameFileScanner switch.
                return GetCommand("DuplicateFinderCommand", () =>
                {
                    ExecuteExternalTool("-SameFileScanner", "tools duplicate files");
                });
            }
        }

        #endregion


        #region Privacy and encryption

        public ICommand WiperCommand
        {
            get
            {
                // Starts the tools executable with the -DISKWIPER switch; the switch is passed
                // exactly as written here.
                return GetCommand("WiperCommand", () =>
                {
                    ExecuteExternalTool("-DISKWIPER", "tools disk wiper");
                });
            }
        }

        public ICommand FileEncryptionOrDecryptionCommand
        {
            get
            {
                // Starts the tools executable with the -Encryption switch; one tool handles both
                // directions.
                return GetCommand("FileEncryptionOrDecryptionCommand", () =>
                {
                    ExecuteExternalTool("-Encryption", "tools encrypt decrypt");
                });
            }
        }

        public ICommand ShredderCommand
        {
            get
            {
                // Shown inside the main window like the defragmenter, with the background blurred
                // by default.
                return GetCommand("ShredderCommand", () =>
                {
                    ShowTool("FileShredderMain", "tools file shredder");
                });
            }
        }

        #endregion


        #region Pro badge

        public ICommand ProBadgeCommand
        {
            get
            {
                // Sends the upgrade prompt whatever the license state; the origin value tags it as
                // coming from this board.
                return GetCommand("ProBadgeCommand", () =>
                {
                    Messenger.Default.Send(new ShowUpgradeNowMessage { Origin = ShowUpgradeNowMessageOrigin.ToolsBoardCleaner });
                });
            }
        }

        #endregion


        #region Methods

        /// <summary>
        /// Records the screen event first, then starts the tools executable from the running
        /// assembly's folder with the switch as its argument. For example, "-SameFileScanner"
        /// starts the duplicate finder.
        /// </summary>
        private void ExecuteExternalTool(string parameter, string mixpanelValue)
        {
            MixpanelHelper.SendShowScreenEvent(MixpanelService, mixpanelValue);
            ProcessLauncher.StartAsFromAssemblyLocation("Dalrotia.Optimizer.Tools.exe", parameter);
        }

        /// <summary>
        /// Records the screen event, then asks the main window model to show the view registered
        /// under viewkey. It passes no animation, direction Right, the numeric values as written
        /// and the caller's blur flag.
        /// </summary>
        private void ShowTool(string viewkey, string mixpanelValue, bool blurBackground = true)
        {
            MixpanelHelper.SendShowScreenEvent(MixpanelService, mixpanelValue);

            // The main window model is resolved by its registration name and cast with as, so a
            // registration of any other type gives null here.
            var vmMain = Container.Resolve<object>("MainWindowViewModel") as MainWindowViewModel;

            vmMain.SetContentView(
                    viewkey,
                    PanelAnimationInfo.Animation.None,
                    PanelAnimationInfo.Direction.Right,
                    0.5,
                    0,
                    0.5, blurBackground, true, true);
        }

        #endregion


        #region IViewModelEvents

        /// <summary>
        /// Nothing is reset when the view hides; each later show rebuilds or refreshes what it
        /// needs.
        /// </summary>
        public void OnHideView()
        {
        }

        public bool OnShowView()
        {
            // The license is read first because the optimizer and explorer commands and the tool
            // badges all read ToolsArePro.
            UpdateLicenseFeatures();

            // Returns at once if a previous physical drive read is still pending, so repeated
            // shows do not stack background reads.
            UpdateDiskOverview();

            UpdateDiskOptimizer();

            UpdateDiskExplorer();

            // Always reports success to the caller.
            return true;
        }

        #endregion


        #region Constructor

        /// <summary>
        /// Creates the overview collection up front so bindings see an empty list before the first
        /// show.
        /// </summary>
        public DiskToolsBoardViewModel()
        {
            DiskOverviewInfos = new ObservableCollection<DiskOverviewInfo>();
        }

        // Initializes stuff
        protected override void OnContainerSet()
        {
            base.OnContainerSet();

            // Without the second registration, SwitchingDiskMode would stay true after an apply,
            // because only the profile-selected reply turns it off.
            Messenger.Default.Register<RefreshSettingsMessage>(this, OnRefreshSettingsMessage);
            Messenger.Default.Register<DiskOptimizerProfileSelectedMessage>(this, OnDiskOptimizerProfileSelectedMessage);

            // we are doing this because the unity doesn't automatically resolve the injections among the sub VM's...
            Container.Resolve<object>("DiskToolsBoardDiskOptimizerViewModel");
        }

        #endregion


        #region DiskOptimizer

        /// <summary>
        /// True from the moment an apply is requested until the profile-selected reply arrives.
        /// </summary>
        private bool _switchingDiskMode;

        [Dependency]
        public IDiskOptimizerServiceClient DiskOptimizerService { get; set; }

        /// <summary>
        /// Raises its change notice on each set so the view can show the switch in progress.
        /// </summary>
        public bool SwitchingDiskMode
        {
            get
            {
                return _switchingDiskMode;
            }
            set
            {
                _switchingDiskMode = value;
                Update("SwitchingDiskMode");
            }
        }

        /// <summary>
        /// Holds two profiles per tuple so the view can lay them out in rows of two; stays null
        /// until the first show builds it.
        /// </summary>
        private ObservableCollection<Tuple<DiskOptimizerInfo, DiskOptimizerInfo>> _diskOptimizerItems;
        public ObservableCollection<Tuple<DiskOptimizerInfo, DiskOptimizerInfo>> DiskOptimizerItems
        {
            get
            {
                return _diskOptimizerItems;
            }
        }

        public ICommand DiskOptimizerApplyCommand
        {
            get
            {
                return GetCommand<DiskOptimizerInfo>("DiskOptimizerApplyCommand",
                info =>
                {
                    // ToolsArePro is true when the toolbox feature is not available, so the apply
                    // is replaced by the upgrade prompt.
                    if (_toolsArePro)
                    {
                        Messenger.Default.Send(new ShowUpgradeNowMessage { Origin = ShowUpgradeNowMessageOrigin.ToolsBoardCleaner });
                        return;
                    }

                    if (info != null)
                    {
                        // The old selection is cleared at once so no profile looks active during
                        // the switch. The new one is marked when the reply re-reads the active
                        // profile.
                        if (_selectedMode != null)
                        {
                            _selectedMode.IsSelected = false;
                        }

                        SwitchingDiskMode = true;

                        // The message is sent from a background task so its handling does not hold
                        // the calling thread. The reply message, not this task, ends the switching
                        // state.
                        TaskFactory.Start("SwitchingDiskMode",
                            () => Messenger.Default.Send(new DiskOptimizerSelectProfileMessage { Profile = info.ProfileType, Apply = true }));
                    }
                });
            }
        }

        /// <summary>
        /// Runs after a profile has been applied. It re-reads the active profile, then turns
        /// SwitchingDiskMode off on the Dispatcher even when the re-read returns early or logs an
        /// error, because that method catches its own exceptions.
        /// </summary>
        private void OnDiskOptimizerProfileSelectedMessage(DiskOptimizerProfileSelectedMessage msg)
        {
            UpdateDiskOptimizerItemsSelected();

            Container.Resolve<System.Windows.Threading.Dispatcher>().Invoke(() => { SwitchingDiskMode = false; });
        }

        public ICommand DiskOptimizerDetailsCommand
        {
            get
            {
                return GetCommand<DiskOptimizerInfo>("DiskOptimizerDetailsCommand",
                info =>
                {
                    // Apply is false here, so the profile is only selected for display on the
                    // optimizer page. The page is shown even when no profile was passed.
                    if (info != null)
                    {
                        // We are doing this because class not instantiate automatically
                        Container.Resolve<object>("DiskToolsBoardDiskOptimizerViewModel");

                        Messenger.Default.Send(new DiskOptimizerSelectProfileMessage { Profile = info.ProfileType, Apply = false });
                    }

                    ShowPage("DiskToolsBoardDiskOptimizer");
                });
            }
        }

        /// <summary>
        /// Builds the four profile entries once and returns on later calls, so selection flags and
        /// command references persist across shows.
        /// </summary>
        private void InitDiskOptimizerItems()
        {
            if (_diskOptimizerItems != null)
            {
                return;
            }

            // Capacity and Reliability form the first row and Performance and Custom the second.
            // Every entry carries the same shared apply and details commands.
            _diskOptimizerItems = new ObservableCollection<Tuple<DiskOptimizerInfo, DiskOptimizerInfo>>
            {
                new Tuple<DiskOptimizerInfo, DiskOptimizerInfo>(
                    new DiskOptimizerInfo
                    {
                        Icon = "\uE080",
                        Caption = Localization.DiskTuneUpCapacity,
                        ProfileType = DiskOptimizerProfileType.Capacity,
                        ApplyCommand = DiskOptimizerApplyCommand,
                        DetailsCommand = DiskOptimizerDetailsCommand,
                        DetailsIcon = "h",
                        Description = Localization.DiskTuneUpCapacityDescr
                    },
                    new DiskOptimizerInfo
                    {
                        Icon = "\uE081",
                        Caption = Localization.DiskTuneUpReliability,
                        ProfileType = DiskOptimizerProfileType.Reliability,
                        ApplyCommand = DiskOptimizerApplyCommand,
                        DetailsCommand = DiskOptimizerDetailsCommand,
                        DetailsIcon = "h",
                        Description = Localization.DiskTuneUpReliabilityDescr
                    }
                ),

                new Tuple<DiskOptimizerInfo, DiskOptimizerInfo>(
                    new DiskOptimizerInfo
                    {
                        Icon = "\uE082",
                        Caption = Localization.DiskTuneUpPerformance,
                        ProfileType = DiskOptimizerProfileType.Performance,
                        ApplyCommand = DiskOptimizerApplyCommand,
                        DetailsCommand = DiskOptimizerDetailsCommand,
                        DetailsIcon = "h",
                        Description = Localization.DiskTuneUpPerformanceDescr
                    },

                    new DiskOptimizerInfo
                    {
                        Icon = "\uE028",
                        Caption = Localization.DiskTuneUpCustom,
                        ProfileType = DiskOptimizerProfileType.Custom,
                        ApplyCommand = DiskOptimizerApplyCommand,
                        DetailsCommand = DiskOptimizerDetailsCommand,
                        DetailsIcon = "m",
                        Description = Localization.DiskTuneUpCustomDescr
                    }
                )
            };
        }

        /// <summary>
        /// Clears every flag before the background read, so a failed or slow read leaves nothing
        /// marked rather than a stale profile.
        /// </summary>
        private void ResetDiskOptimizerItemsSelected()
        {
            foreach (var item in _diskOptimizerItems)
            {
                item.Item1.IsSelected = false;
                item.Item2.IsSelected = false;
            }
        }


        /// <summary>
        /// Called off the calling thread from UpdateDiskOptimizer and from the profile-selected
        /// handler. The service call happens on that thread, and only the flag changes go through
        /// the Dispatcher.
        /// </summary>
        private void UpdateDiskOptimizerItemsSelected()
        {
            try
            {
                var response = DiskOptimizerService.GetActiveProfile();

                // A null or unsuccessful response leaves the flags as they were.
                if (null == response || response.Response != EResponse.Success)
                {
                    return;
                }

                // Marks each entry by comparing its profile type with the active one. An active
                // Performance profile, for example, marks only the first item of the second tuple
                // and makes it _selectedMode. If nothing matches, _selectedMode keeps its earlier
                // value.
                Container.Resolve<System.Windows.Threading.Dispatcher>().Invoke(() =>
                {
                    foreach (var item in _diskOptimizerItems)
                    {
                        item.Item1.IsSelected = item.Item1.ProfileType == response.ProfileType;
                        if (item.Item1.IsSelected)
                            _selectedMode = item.Item1;

                        item.Item2.IsSelected = item.Item2.ProfileType == response.ProfileType;
                        if (item.Item2.IsSelected)
                            _selectedMode = item.Item2;
                    }
                });

            }
            catch (Exception ex)
            {
                // Failures are only logged; callers carry on without knowing the read failed.
                Log.Error(LogModule.UI, "Cannot get active disk optimizer profile: " + ex.Message);
            }
        }

        /// <summary>
        /// The entry last found active; the apply command unmarks it before starting a switch.
        /// </summary>
        private DiskOptimizerInfo _selectedMode = null;

        /// <summary>
        /// Builds the entries on first use, clears the flags, then hands the service call to a
        /// background task.
        /// </summary>
        private void UpdateDiskOptimizer()
        {
            InitDiskOptimizerItems();

            // Set up safe statuses
            ResetDiskOptimizerItemsSelected();

            // Run time-consuming operations in a separated task
            TaskFactory.Start("UpdateDiskOptimizerItems", UpdateDiskOptimizerItemsSelected);
        }

        #endregion


        #region Disk tools - Smart Status

        /// <summary>
        /// -1 means the registry has not been read yet. 0, which is also the default passed to the
        /// read, shows real statuses; any other value makes statuses cycle with the visit count.
        /// </summary>
        private int _testView = -1;

        [Dependency]
        public ISmartStatusServiceClient SmartStatusService { get; set; }

        public ObservableCollection<DiskOverviewInfo> DiskOverviewInfos { get; set; }

        /// <summary>
        /// Turns navigation on when there are more than three disks, so four ready drives give true
        /// and three give false. UpdateSmartStatus raises it after each pass.
        /// </summary>
        public bool ShowNavigation
        {
            get
            {
                return DiskOverviewInfos != null && DiskOverviewInfos.Count > 3;
            }
        }
        private SmartStatus _smartStatus;

        /// <summary>
        /// The caption and info are computed from this value, so their change notices are raised
        /// with it.
        /// </summary>
        public SmartStatus SmartStatus
        {
            get
            {
                return _smartStatus;
            }

            set
            {
                _smartStatus = value;

                Update("SmartStatus");

                Update("SmartStatusCaption");

                Update("SmartStatusInfo");
            }
        }

        public string SmartStatusCaption
        {
            get
            {
                // Any value outside the four named statuses gives an empty caption.
                switch (SmartStatus)
                {
                    case SmartStatus.SmartStatusGood:
                        return Localization.DiskOverviewStatusGood;
                    case SmartStatus.SmartStatusWarning:
                        return Localization.DiskOverviewStatusAverage;
                    case SmartStatus.SmartStatusBad:
                        return Localization.DiskOverviewStatusBad;
                    case SmartStatus.SmartStatusUnknown:
                        return Localization.DiskOverviewStatusUnknown;
                    default:
                        return string.Empty;
                }
            }
        }

        public string SmartStatusInfo
        {
            get
            {
                // Maps the status to its longer text the same way the caption does, with an empty
                // string for any other value.
                switch (SmartStatus)
                {
                    case SmartStatus.SmartStatusGood:
                        return Localization.DiskOverviewStatusGoodInfo;
                    case SmartStatus.SmartStatusWarning:
                        return Localization.DiskOverviewStatusAverageInfo;
                    case SmartStatus.SmartStatusBad:
                        return Localization.DiskOverviewStatusBadInfo;
                    case SmartStatus.SmartStatusUnknown:
                        return Localization.DiskOverviewStatusUnknownInfo;
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Non-null while a physical drive read is pending. It is set where the read starts and
        /// cleared on the Dispatcher, and it keeps reads from overlapping.
        /// </summary>
        private Task _readPhysicalDrivesTask = null;

        /// <summary>
        /// Counts finished status passes; in test mode, its value modulo 4 picks the status that is
        /// shown.
        /// </summary>
        private int _numOfVisits = 0;

        private void UpdateDiskOverview()
        {
            // Leaves the current list untouched while a read is still pending.
            if (null != _readPhysicalDrivesTask)
            {
                return;
            }

            // Set test value from registry
            if (-1 == _testView)
            {
                // Read once per instance from the DiskTools subkey under the optimizer registry
                // key.
                _testView = RegistryHelper.ReadInteger(Path.Combine(GlobalDefinitions.OptimizerRegKey, "DiskTools"),
                    "SmartStatusTest", 0);
            }

            // The list is cleared in place rather than replaced, so bindings to the same
            // collection see the change. A new one is created only if the property was set to
            // null.
            if (DiskOverviewInfos == null)
            {
                DiskOverviewInfos = new ObservableCollection<DiskOverviewInfo>();
            }
            else
            {
                DiskOverviewInfos.Clear();
            }

            // If the response has no drive list, the list stays empty and no physical read is
            // started.
            var logicalDrivesResponse = SmartStatusService.GetLogicalDrives();

            if (logicalDrivesResponse.DriveInfos == null)
            {
                return;
            }

            foreach (var driveInfo in logicalDrivesResponse.DriveInfos)
            {
                // Only ready drives are listed. The name loses its trailing backslash, so D:\
                // becomes D:, which is the form later matched against LogicalDriveNames.
                if (driveInfo.IsReady)
                {
                    DiskOverviewInfos.Add(new DiskOverviewInfo
                    {
                        DiskName = driveInfo.Name.TrimEnd('\\'),
                        DiskSize = driveInfo.TotalSize,
                        FreeSize = driveInfo.AvailableFreeSpace,
                        Texts = Container.Resolve<Localization>()
                    });
                }
            }

            // Any assignment flips the flag, so the binding sees a new value and re-reads the disk
            // list.
            ListOfDisksChanged = true;

            // The physical drive read and per-disk matching run on a background task after a
            // one-second pause; the handle stays in the field until the pass ends.
            _readPhysicalDrivesTask = TaskFactory.Start("ReadPhysicalDrivesTask", () =>
            {
                // Give UI some time to finish rendering the others stuff
                System.Threading.Thread.Sleep(1000);

                // Holds the current step name so an exception can report where it happened, for
                // example "... at checking logical disks".
                string test = "";
                try
                {
                    test = "GetPhysicalDrives";
                    // Retrieve the physical drive status
                    var physicalDrivesResponse = SmartStatusService.GetPhysicalDrives();

                    test = "enumerating physical drives";
                    // Set each disk status
                    foreach (var diskOverviewInfo in DiskOverviewInfos)
                    {
                        // The response check sits inside the loop, so an unsuccessful response
                        // leaves every disk without a status and without a details command.
                        if (physicalDrivesResponse.Response == EResponse.Success &&
                            physicalDrivesResponse.DriveInfos != null)
                        {
                            foreach (var driveInfo in physicalDrivesResponse.DriveInfos)
                            {
                                test = "checking logical disks";
                                // A physical drive matches each logical disk it holds, so a drive
                                // carrying C: and D: gives both entries its serial number and
                                // status.
                                if (driveInfo.LogicalDriveNames.Contains(diskOverviewInfo.DiskName))
                                {
                                    test = "getting DriveSerialNumber";
                                    var serialNumber = driveInfo.DriveSerialNumber;

                                    // The command key includes the serial number, so disks on
                                    // different physical drives get different keys and each
                                    // closure keeps its own drive's serial.
                                    diskOverviewInfo.SmartDetailsCommand = GetCommand(
                                        "SmartDetailsCommand" + serialNumber, () =>
                                        {
                                            // We are doing this because class do not instantiate automatically
                                            var smartStatusViewerViewModel =
                                                (SmartStatusViewerViewModel)Container.Resolve<object>(
                                                    "SmartStatusViewerViewModel");
                                            // The viewer model is resolved by name and told which
                                            // drive to show before the page switches to it.
                                            smartStatusViewerViewModel.Initialize(serialNumber);

                                            ShowPage("SmartStatusViewer");
                                        });

                                    // Locals are captured for the Dispatcher call so it updates
                                    // this disk with this status. In test mode, the visit counter
                                    // replaces the real status.
                                    var info = diskOverviewInfo;
                                    var status = driveInfo.SmartStatus;

                                    test = "updating smart status";
                                    Container.Resolve<System.Windows.Threading.Dispatcher>().Invoke(() => 
                                        { info.SmartStatus = (_testView == 0 ? (int)status : _numOfVisits % 4); });
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // On failure the guard is cleared on the Dispatcher before the exception is
                    // rethrown with the step name, so the next show can start a new read.
                    Container.Resolve<System.Windows.Threading.Dispatcher>().Invoke(() => { _readPhysicalDrivesTask = null; });
                    throw new Exception(string.Format("Can't update physical disks info: {0} at {1}", ex.Message, test));
                }

                // Clearing the task field on the dispatcher re-enables the next refresh; a pass that
                // throws clears it in the catch above.
                Container.Resolve<System.Windows.Threading.Dispatcher>().Invoke(() =>
                {
                    // The combined status is computed only after every disk has been updated, and
                    // the guard is cleared in the same Dispatcher call.
                    UpdateSmartStatus();
                    _readPhysicalDrivesTask = null;
                });
            });
        }

        //
        // We are doing this because we need refresh our binding if there are one or more disks added or removed
        //
        private bool _listOfDisksChanged;
        public bool ListOfDisksChanged
        {
            get
            {
                return _listOfDisksChanged;
            }

            set
            {
                // The assigned value is ignored and each set flips the flag. Two refreshes go
                // false to true to false, and each one raises a change.
                _listOfDisksChanged = !_listOfDisksChanged;
                Update("ListOfDisksChanged");
            }
        }

        /// <summary>
        /// Combines disk statuses into one: the first known status replaces Unknown, Warning
        /// overrides anything but Bad, and Bad overrides everything. So Good, Warning, Unknown
        /// gives Warning; Warning, Bad, Good gives Bad; and an empty list stays Unknown.
        /// </summary>
        private void UpdateSmartStatus()
        {
            var status = SmartStatus.SmartStatusUnknown;

            if (DiskOverviewInfos != null)
            {
                foreach (var diskOverviewInfo in DiskOverviewInfos)
                {
                    if (status == SmartStatus.SmartStatusUnknown &&
                        diskOverviewInfo.SmartStatus != (int)SmartStatus.SmartStatusUnknown)
                        status = (SmartStatus)diskOverviewInfo.SmartStatus;

                    if (diskOverviewInfo.SmartStatus == (int)SmartStatus.SmartStatusWarning &&
                        status != SmartStatus.SmartStatusBad)
                        status = SmartStatus.SmartStatusWarning;

                    if (diskOverviewInfo.SmartStatus == (int)SmartStatus.SmartStatusBad)
                        status = SmartStatus.SmartStatusBad;
                }
            }

            // In test mode the board status also cycles with the counter. The counter is
            // incremented only afterwards, so the board and the disks in the same pass use the
            // same number.
            SmartStatus = (_testView == 0 ? status : (SmartStatus)(_numOfVisits % 4));

            _numOfVisits++;

            // Raised here because the disk list and its count change during a refresh.
            Update("ShowNavigation");
            Update("DiskOverviewInfos");
        }

        #endregion


        #region Disk tools - Disk Explorer

        /// <summary>
        /// Handed to every explorer entry when the list is first built, so it must already be
        /// injected by then.
        /// </summary>
        [Dependency]
        public IDiskExplorerServiceClient DiskExplorerService { get; set; }

        private ObservableCollection<DiskExplorerInfo> _diskExplorerItems;
        public ObservableCollection<DiskExplorerInfo> DiskExplorerItems
        {
            get
            {
                return _diskExplorerItems;
            }
        }

        public ICommand ShowDiskExplorerFolderCommand
        {
            get
            {
                return GetCommand<DiskExplorerInfo>("ShowDiskExplorerFolder",
                                                    folder =>
                                                    {
                                                        // Same license gate as the optimizer apply command.
                                                        if (_toolsArePro)
                                                        {
                                                            Messenger.Default.Send(new ShowUpgradeNowMessage { Origin = ShowUpgradeNowMessageOrigin.ToolsBoardCleaner });
                                                            return;
                                                        }

                                                        // Builds the explorer argument with the path quoted.
                                                        // C:\Data\My Docs, for example, gives /e,"C:\Data\My
                                                        // Docs", so a path with spaces stays one argument.
                                                        string win_args = "/e,\"" + folder.FolderPath + "\"";
                                                        System.Diagnostics.Process.Start("explorer.exe", win_args);
                                                    });
            }
        }

        public ICommand LargeFoldersCommand
        {
            get
            {
                return GetCommand("LargeFoldersCommand", () =>
                {
                    // Same license gate as the folder command. The tools executable is started
                    // directly, without a screen event.
                    if (_toolsArePro)
                    {
                        Messenger.Default.Send(new ShowUpgradeNowMessage { Origin = ShowUpgradeNowMessageOrigin.ToolsBoardCleaner });
                    }
                    else
                    {
                        ProcessLauncher.StartAsFromAssemblyLocation("Dalrotia.Optimizer.Tools.exe", "-LargeFolders");
                    }
                });
            }
        }

        public ICommand LargeFilesCommand
        {
            get
            {
                return GetCommand("LargeFilesCommand", () =>
                {
                    // Same gate and direct start as LargeFoldersCommand, using the -LargeFiles
                    // switch.
                    if (_toolsArePro)
                    {
                        Messenger.Default.Send(new ShowUpgradeNowMessage { Origin = ShowUpgradeNowMessageOrigin.ToolsBoardCleaner });
                    }
                    else
                    {
                        ProcessLauncher.StartAsFromAssemblyLocation("Dalrotia.Optimizer.Tools.exe", "-LargeFiles");
                    }
                });
            }
        }

        /// <summary>
        /// Builds the list only on the first call; later shows leave the entries untouched.
        /// </summary>
        public void UpdateDiskExplorer()
        {
            // We do this because we want to initialize list just after settings their elements
            InitDiskExplorerItems();
        }

        private void InitDiskExplorerItems()
        {
            if (_diskExplorerItems != null)
            {
                return;
            }

            // Six entries with Ids 0, 2, 3, 5, 6 and 8, all visible and all sharing the service
            // client and the folder command.
            _diskExplorerItems = new ObservableCollection<DiskExplorerInfo>()
            {
                new DiskExplorerInfo
                {
                    DiskExplorerService = DiskExplorerService,
                    Id = 0,
                    Folder = DiskExplorerFolder.Documents,
                    Command = ShowDiskExplorerFolderCommand,
                    IsVisible = true
                },
                new DiskExplorerInfo
                {
                    DiskExplorerService = DiskExplorerService,
                    Id = 2,
                    Folder = DiskExplorerFolder.Other_Disk,
                    Command = ShowDiskExplorerFolderCommand,
                    IsVisible = true
                },
                new DiskExplorerInfo
                {
                    DiskExplorerService = DiskExplorerService,
                    Id = 3,
                    Folder = DiskExplorerFolder.Downloads,
                    Command = ShowDiskExplorerFolderCommand,
                    IsVisible = true
                },
                new DiskExplorerInfo
                {
                    DiskExplorerService = DiskExplorerService,
                    Id = 5,
                    Folder = DiskExplorerFolder.Music,
                    Command = ShowDiskExplorerFolderCommand,
                    IsVisible = true
                },
                new DiskExplorerInfo
                {
                    DiskExplorerService = DiskExplorerService,
                    Id = 6,
                    Folder = DiskExplorerFolder.Pictures,
                    Command = ShowDiskExplorerFolderCommand,
                    IsVisible = true
                },
                new DiskExplorerInfo
                {
                    DiskExplorerService = DiskExplorerService,
                    Id = 8,
                    Folder = DiskExplorerFolder.Videos,
                    Command = ShowDiskExplorerFolderCommand,
                    IsVisible = true
                }
            };
        }

        #endregion


        #region Options

        /// <summary>
        /// Starts true, so until the license is read the gated commands show the upgrade prompt.
        /// </summary>
        private bool _toolsArePro = true;

        [Dependency]
        public IMixpanelServiceClient MixpanelService { get; set; }

        [Dependency]
        public ILicenseServiceClient LicenseService { get; set; }

        public bool ToolsArePro
        {
            get { return _toolsArePro; }
            set
            {
                _toolsArePro = value;
                Update("ToolsArePro");
            }
        }

        private void UpdateLicenseFeatures()
        {
            // True unless the ToolsToolbox feature reports Available; any other availability value
            // counts as not licensed.
            ToolsArePro = !(LicenseService.GetFeature(new LicenseFeatureArgs { Feature = LicenseFeature.ToolsToolbox }).Available == LicenseFeatureAvailable.Available);
        }

        /// <summary>
        /// A new list is built on each read, so ShowProBadge reflects ToolsArePro at that moment.
        /// The view sees a change only after DiskAndFileTools is raised.
        /// </summary>
        public List<ToolInfo> DiskAndFileTools
        {
            get
            {
                return new List<ToolInfo>
                {
                    new ToolInfo
                    {
                        Name = Localization.DiskDoctor, 
                        Description = Localization.DiskDoctorText,
                        Command = DiskDoctorCommand,
                        ShowProBadge = ToolsArePro,
                    },
                    new ToolInfo
                    {
                        Name = Localization.Defragmenter, Description = Localization.DefragmenterText,
                        Command = DefragmenterCommand,
                        ShowProBadge = ToolsArePro,
                    },
                    new ToolInfo
                    {
                        Name = Localization.FindZeroByteFiles, Description = Localization.FindZeroByteFilesText,
                        Command = FindZeroByteFilesCommand,
                        ShowProBadge = ToolsArePro,
                    },
                    new ToolInfo
                    {
                        Name = Localization.DuplicateFinder, Description = Localization.DuplicateFinderText,
                        Command = DuplicateFinderCommand,
                        ShowProBadge = ToolsArePro,
                    },
                };
            }
        }

        /// <summary>
        /// Built fresh on each read like DiskAndFileTools, with the badges taken from ToolsArePro
        /// at that moment.
        /// </summary>
        public List<ToolInfo> PrivacyAndEncryption
        {
            get
            {
                return new List<ToolInfo>
                {
                    new ToolInfo
                    {
                        Name = Localization.FileEncryptionOrDecryption, Description = Localization.FileEncryptionOrDecryptionText,
                        Command = FileEncryptionOrDecryptionCommand,
                        ShowProBadge = ToolsArePro,
                    },
                    new ToolInfo
                    {
                        Name = Localization.Wiper, Description = Localization.WiperText,
                        Command = WiperCommand,
                        ShowProBadge = ToolsArePro,
                    },
                    new ToolInfo
                    {
                        Name = Localization.Shredder,
                        Description = Localization.ShredderText,
                        Command = ShredderCommand,
                        ShowProBadge = ToolsArePro,
                    }
                };
            }
        }

        /// <summary>
        /// Only license refreshes matter here. The flag is re-read and both tool lists are raised
        /// so the view rebuilds them with the new badges.
        /// </summary>
        private void OnRefreshSettingsMessage(RefreshSettingsMessage msg)
        {
            if (msg.Name == RefreshSettingsMessageName.License)
            {
                UpdateLicenseFeatures();
                
                // Update tools
                Update("DiskAndFileTools");

                Update("PrivacyAndEncryption");
            }
        }

        #endregion


        #region Other

        /// <summary>
        /// Resolves the localization object on each read instead of keeping a reference.
        /// </summary>
        public object Texts
        {
            get { return Container.Resolve<Localization>(); }
        }

        #endregion


        #region Members


        // Show page helper
        private void ShowPage(string viewName)
        {
            // Resolve the DiskToolsBoardProxyViewModel
            var viewModel = Container.Resolve<object>("DiskToolsBoardProxyViewModel");

            // If the proxy model resolves to null, the page request is dropped.
            if (viewModel != null)
            {
                Log.Verbose(LogModule.UI, "<DiskToolsBoard> Showing view " + viewName);

                ((DiskToolsBoardProxyViewModel)viewModel).SetActivePage(viewName);
            }
        }

        #endregion
    }
}
