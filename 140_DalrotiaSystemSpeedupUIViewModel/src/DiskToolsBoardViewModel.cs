/*
 * Backs the disk tools board. It lists the ready logical drives with their size and free space,
 * fills in each drive's SMART status from a background read of physical drives, and combines these
 * into one board-wide status. Commands either start the separate tools executable with a switch,
 * swap the main window content, or move the board's proxy view to another page. Several commands
 * are gated by ToolsArePro and send an upgrade message instead. OnContainerSet registers for
 * license refreshes and builds the first overview. OnShowView refreshes license, overview,
 * optimizer selection and explorer items, in that order.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Timer = System.Timers.Timer;
using TaskFactory = Dalrotia.SystemSpeedup.Core.Common.Library.TaskFactory;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
  public class DiskToolsBoardViewModel : ViewModel2, IViewModelEvents
  {
    /// <summary>
    /// Starts true, so the gated commands show the upgrade prompt until UpdateLicenseFeatures has
    /// read the license.
    /// </summary>
    private bool _toolsArePro = true;

    #region Constructors

    public DiskToolsBoardViewModel()
    {
      DiskOverviewInfos = new ObservableCollection<DiskOverviewInfo>();
    }

    #endregion

    #region ViewModel Implementation

    protected override void OnContainerSet()
    {
      base.OnContainerSet();

      Messenger.Default.Register<RefreshSettingsMessage>(this, OnRefreshSettingsMessage);

      UpdateDiskOverview();
    }

    /// <summary>
    /// Sets a page as active.
    /// </summary>
    /// <param name="viewName">Name of the view.</param>
    private void ShowPage(string viewName)
    {
      // If the named registration does not resolve to this proxy type, the cast yields null and
      // the page change is skipped without logging.
      DiskToolsBoardProxyViewModel proxyVm = Container.Resolve<object>("DiskToolsBoardProxyViewModel") as DiskToolsBoardProxyViewModel;
      if (proxyVm != null)
      {
        Log.Verbose(LogModule.MGuiSystemSpeedUp, "<DiskToolsBoard> Showing view " + viewName);
        proxyVm.SetActivePage(viewName);
      }
    }

    #region Event Handlers
    /// <summary>
    /// <see cref="RefreshSettingsMessage"/>.
    /// </summary>
    private void OnRefreshSettingsMessage(RefreshSettingsMessage msg)
    {
      // Only license refreshes matter here; messages with any other name are ignored.
      if (msg.Name == RefreshSettingsMessageName.License)
      {
        UpdateLicenseFeatures();
      }
    }
    #endregion
    #endregion

    #region Text

    /// <summary>
    /// Returns the localized texts.
    /// </summary>
    public object Texts
    {
      get { return Container.Resolve<Localization>(); }
    }
    #endregion

    #region Services

    /// <summary>
    /// Reference to the Mixpanel service.
    /// </summary>
    [Dependency]
    public IMixpanelServiceClient MixpanelService { get; set; }

    /// <summary>
    /// Reference to the License Service.
    /// </summary>
    [Dependency]
    public ILicenseServiceClient LicenseService { get; set; }
    #endregion

    #region License
    /// <summary>
    /// Update the available license features.
    /// </summary>
    private void UpdateLicenseFeatures()
    {
      // True for any availability other than Full, so partial availability still gates the tools.
      ToolsArePro = LicenseService.GetFeature(new LicenseFeatureArgs { Feature = LicenseFeature.Tools_ToolsBoard }).Available != LicenseFeatureAvailable.Full;
    }

    public bool ToolsArePro
    {
      get { return _toolsArePro; }
      set
      {
        _toolsArePro = value;
        // Change notification is raised even when the value is unchanged.
        Update("ToolsArePro");
      }
    }
    #endregion
    #region Commands

    #region Disk Tools
    public ICommand DiskDoctorCommand
    {
      get { return GetCommand("DiskDoctor", () => ExecuteExternalTool("-DiskDoctor", "tools disk doctor")); }
    }

    public ICommand DefragmenterCommand
    {
      get { return GetCommand("DefragmenterCommand", () => ShowTool("DefragmenterMain", "tools disk defragmenter")); }
    }

    public ICommand FindZeroByteFilesCommand
    {
      get { return GetCommand("FindZeroByteFilesCommand", () => ExecuteExternalTool("-ZeroFileFinder", "tools zero byte files")); }
    }

    public ICommand DuplicateFinderCommand
    {
      get { return GetCommand("DuplicateFinderCommand", () => ExecuteExternalTool("-SameFileScanner", "tools duplicate files")); }
    }

    public ICommand WiperCommand
    {
      get { return GetCommand("WiperCommand", () => ExecuteExternalTool("-DISKWIPER", "tools disk wiper")); }
    }

    public ICommand FileEncryptionOrDecryptionCommand
    {
      get { return GetCommand("FileEncryptionOrDecryptionCommand", () => ExecuteExternalTool("-Encryption", "tools encrypt decrypt")); }
    }

    public ICommand ShredderCommand
    {
      get { return GetCommand("ShredderCommand", () => ShowTool("FileShredderMain", "tools file shredder")); }
    }


    /// <summary>
    /// Every external tool goes through this method: it records a show-screen event, then starts
    /// the same tools executable with the given switch.
    /// </summary>
    private void ExecuteExternalTool(string parameter, string mixpanelValue)
    {
      MixpanelHelper.SendShowScreenEvent(MixpanelService, mixpanelValue);

      string disktool = "Dalrotia.SystemSpeedUp.Tools.exe";

      ProcessLauncher.StartAsFromAssemblyLocation(disktool, parameter);
    }

    private void ShowTool(string viewKey, string mixpanelValue)
    {
      MixpanelHelper.SendShowScreenEvent(MixpanelService, mixpanelValue);

      MainWindowViewModel mainWindow = Container.Resolve<object>("MainWindowViewModel") as MainWindowViewModel;
      // Replaces the main window content with the view registered under viewKey, using default
      // animation and direction values.
      mainWindow.SetContentView(viewKey, default(PanelAnimationInfo.Animation), default(PanelAnimationInfo.Direction), 0.5, 0d, 0.5);
    }

    #endregion

    #region Share Status

    /// <summary>
    /// -1 means the registry has not been read yet. After the first read it holds SmartStatusTest
    /// (default 0). 0 means real SMART values are used; any other value switches to the visit-count
    /// cycle.
    /// </summary>
    int _testView = -1;

    /// <summary>
    /// Holds all disk information shown in the Disk Overview panel.
    /// </summary>
    public ObservableCollection<DiskOverviewInfo> DiskOverviewInfos { get; set; }

    public bool ShowNavigation
    {
      // Example: four drives shows navigation, three does not.
      get { return DiskOverviewInfos != null && DiskOverviewInfos.Count > 3; }
    }

    /// <summary>
    /// Used only in test mode. It starts at 3 and is incremented in each UpdateSmartStatus, so
    /// successive statuses are 3, 0, 1, 2, 3, and so on, from _numOfVisits % 4.
    /// </summary>
    int _numOfVisits = 3;

    private SmartStatus _smartStatus;
    public SmartStatus SmartStatus
    {
      get { return _smartStatus; }

      set
      {
        _smartStatus = value;

        // The caption and info texts are computed from SmartStatus, so their bindings are notified
        // as well.
        Update("SmartStatus");
        Update("SmartStatusCaption");
        Update("SmartStatusInfo");
      }
    }

    public string SmartStatusCaption
    {
      get
      {
        switch (SmartStatus)
        {
          case SmartStatus.Good: return Localization.DiskOverviewStatusGood;
          case SmartStatus.Average: return Localization.DiskOverviewStatusAverage;
          case SmartStatus.Bad: return Localization.DiskOverviewStatusBad;
          case SmartStatus.Unknown: return Localization.DiskOverviewStatusUnknown;
        }

        // A value outside the four handled cases yields an empty string.
        return string.Empty;
      }
    }

    public string SmartStatusInfo
    {
      get
      {
        switch (SmartStatus)
        {
          case SmartStatus.Good: return Localization.DiskOverviewStatusGoodInfo;
          case SmartStatus.Average: return Localization.DiskOverviewStatusAverageInfo;
          case SmartStatus.Bad: return Localization.DiskOverviewStatusBadInfo;
          case SmartStatus.Unknown: return Localization.DiskOverviewStatusUnknownInfo;
        }

        return string.Empty;
      }
    }

    /// <summary>
    /// Holds a reference to a physical disk service.
    /// </summary>
    [Dependency]
    public ISmartStatusServiceClient SmartStatusService { get; set; }

    /// <summary>
    /// Non-null while a physical-drive read and its continuation are in progress. It is cleared in
    /// the continuation, so repeated overview updates start no second read.
    /// </summary>
    Task _readPhysicalDrivesTask = null;

    void UpdateDiskOverview()
    {
      // The registry is read at most once per view model instance.
      if (_testView == -1)
      {
        _testView = RegistryHelper.ReadInteger(System.IO.Path.Combine(GlobalDefinitions.SpeedupRegKey, "DiskTools"), "SmartStatusTest", 0);
      }

      if (DiskOverviewInfos == null)
      {
        DiskOverviewInfos = new ObservableCollection<DiskOverviewInfo>();
      }
      else
      {
        // Clearing the collection instead of replacing it keeps existing bindings attached to the
        // same instance.
        DiskOverviewInfos.Clear();
      }

      // Get all logical drives in the system.
      SmartStatusGetLogicalDrivesResponse response = SmartStatusService.GetLogicalDrives();

      // Put logical drives info in the list.
      foreach(DriveInfo di in response.DriveInfos)
      {
        // Drives that are not ready are skipped, since DriveInfo size properties throw for them.
        if (di.IsReady)
        {
          // Example: "C:\" becomes "C:", the form later compared with LogicalDriveNames. FirstItem
          // is true only for the first added drive, because Count is read before Add.
          DiskOverviewInfos.Add(new DiskOverviewInfo
          {
            DiskName = di.Name.TrimEnd('\\'),
            DiskSize = di.TotalSize,
            FreeSize = di.AvailableFreeSpace,
            FirstItem = DiskOverviewInfos.Count == 0,
            Texts = this.Container.Resolve<Localization>()
          });
        }
      }

      if (_readPhysicalDrivesTask == null)
      {
        _readPhysicalDrivesTask = TaskFactory.Start("ReadPhysicalDrivesTask", () =>
        {
          // Delays the physical-drive read by one second after the task starts.
          Thread.Sleep(1000);

          // Holds the name of the current step, so the wrapped exception says where the read
          // failed.
          string debugError = "";

          try
          {
            // Get Physical drives info.
            debugError = "GetPhysicalDrives";
            SmartStatusGetPhysicalDrivesResponse physicalResponse = SmartStatusService.GetPhysicalDrives();

            // If get physical drives info was succeeded.

            debugError = "enumerating physical drives";
            // Each overview entry is matched against every physical drive, so a physical drive
            // holding several volumes updates several entries.
            foreach (DiskOverviewInfo diskInfo in DiskOverviewInfos)
            {
              // On an unsuccessful response or null list, no entry gets a SMART status or details
              // command from this read.
              if (physicalResponse.Response == EResponse.Successful &&
                  physicalResponse.DriveInfos != null)
              {
                foreach (PhysicalDriveInfo info in physicalResponse.DriveInfos)
                {
                  debugError = "checking logical disks";
                  if (info.LogicalDriveNames.Contains(diskInfo.DiskName))
                  {
                    debugError = "getting DriveSerialNumber";
                    // The serial is copied into a local so each command captures its own drive. It
                    // is also appended to the command name, so commands are cached per physical
                    // drive.
                    string physicalDriveNumber = info.DriveSerialNumber;
                    diskInfo.SmartDetailsCommand = GetCommand("SmartDetailsCommand" + physicalDriveNumber, () =>
                    {
                      // Get a reference to the Smart Status Viewer.
                      SmartStatusViewerViewModel rightBodyBoardViewModel = (SmartStatusViewerViewModel)Container.Resolve<object>("SmartStatusViewerViewModel");

                      // Initializes the disk smart status.
                      rightBodyBoardViewModel.Initialize(physicalDriveNumber);

                      // Show SmartStatusViewer
                      ShowPage("SmartStatusViewer");
                    });

                    // These copies are what the dispatcher lambda captures.
                    var diskOverviewInfo = diskInfo;
                    var physicalDriveInfo = info;

                    debugError = "updating smart status";
                    // Invoke runs synchronously on the UI dispatcher, because overview entries are
                    // bound to the view.
                    Container.Resolve<Dispatcher>().Invoke(() => 
                    {
                      // In test mode every entry gets the same cycling value instead of the
                      // drive's SMART status.
                      diskOverviewInfo.SmartStatus = _testView == 0 ? (int)physicalDriveInfo.SmartStatus : _numOfVisits % 4 ;
                    });
                  }
                }
              }
            }
          }
          catch (Exception ex)
          {
            // The original exception is replaced by one carrying its message plus the failed step.
            throw new Exception(string.Format("Can't update physical disks info: {0} at {1}", ex.Message, debugError));
          }
        }).ContinueWith(a =>
                        {
                          // Runs after the read to combine the per-drive statuses. It then clears
                          // the field so the next overview update can start a new read.
                          UpdateSmartStatus();
                          _readPhysicalDrivesTask = null;
                        });
      }
    }

    /// <summary>
    /// Builds the combined status. The first known status seeds it, Average overrides anything but
    /// Bad, and Bad overrides everything. Example: Good, Average gives Average; Good, Bad, Average
    /// gives Bad; all Unknown stays Unknown.
    /// </summary>
    private void UpdateSmartStatus()
    {
      var status = SmartStatus.Unknown;

      if (DiskOverviewInfos != null)
      {
        foreach (DiskOverviewInfo info in DiskOverviewInfos)
        {
          if (status == SmartStatus.Unknown && info.SmartStatus != (int)SmartStatus.Unknown)
          {
            status = (SmartStatus)info.SmartStatus;
          }
          if (info.SmartStatus == (int)SmartStatus.Average && status != SmartStatus.Bad)
          {
            status = SmartStatus.Average;
          }
          if (info.SmartStatus == (int)SmartStatus.Bad)
          {
            status = SmartStatus.Bad;
          }
        }
      }

      // Test mode ignores the combined result and uses the visit cycle.
      SmartStatus = (SmartStatus)(_testView == 0 ? (int)status : _numOfVisits % 4);

      _numOfVisits += 1;

      // Drive count and entries may have changed since the last read, so both bindings are
      // refreshed.
      Update("ShowNavigation");
      Update("DiskOverviewInfos");
    }

    #endregion

    #region Disk Explorer

    [Dependency]
    public IDiskExplorerServiceClient DiskExplorerService { get; set; }

    public ObservableCollection<DiskExplorerInfo> DiskExplorerItems
    {
      get { return _diskExplorerItems; }
    }

    public ICommand ShowDiskExplorerFolderCommand
    {
      get
      {
        return GetCommand<DiskExplorerInfo>("ShowDiskExplorerFolder", folder =>
        {

          // Free users get the upgrade prompt instead of Explorer.
          if (_toolsArePro)
          {
            Messenger.Default.Send(new ShowUpgradeNowMessage { Origin = ShowUpgradeNowMessageOrigin.DiskToolsFreeScanResult });
            return;
          }

          // The folder path is wrapped in quotes so paths with spaces reach explorer.exe as one
          // argument after "/e,".
          string args = "/e,\"" + folder.FolderPath + "\"";
          Process.Start("explorer.exe",args);
        }); }
    }

    public ICommand OpenDiskExplorerCommand
    {
      get
      {
        return GetCommand("OpenDiskExplorer", () =>
        {

          if (_toolsArePro)
          {
            Messenger.Default.Send(new ShowUpgradeNowMessage { Origin = ShowUpgradeNowMessageOrigin.DiskToolsFreeScanResult });
            return;
          }

          ProcessLauncher.StartAsFromAssemblyLocation("Dalrotia.SystemSpeedUp.Tools.exe", "-DiskAnalyze");

        });
      }
    }

    private ObservableCollection<DiskExplorerInfo> _diskExplorerItems;

    public void UpdateDiskExplorer()
    {
      InitDiskExplorerItems();
    }

    private void InitDiskExplorerItems()
    {
      // Items are built once; later calls keep the same collection and commands.
      if (_diskExplorerItems != null)
        return;

      // Ids run 0 to 8 in display order. The separators at 1, 4 and 7 carry no service or command.
      _diskExplorerItems = new ObservableCollection<DiskExplorerInfo>
                       {
                         new DiskExplorerInfo
                         {
                           DiskExplorerService = DiskExplorerService,
                           Id = 0,
                           Folder = DiskExplorerFolder.LocalDisk,
                           Command = ShowDiskExplorerFolderCommand,
                           IsVisible = true
                         },
                         new DiskExplorerInfo
                         {
                           Id = 1,
                           IsSeparator = true,
                           IsVisible = true
                         },
                         new DiskExplorerInfo
                         {
                           DiskExplorerService = DiskExplorerService,
                           Id = 2,
                           Folder = DiskExplorerFolder.Desktop,
                           Command = ShowDiskExplorerFolderCommand,
                           IsVisible = true
                         },
                         new DiskExplorerInfo
                         {
                           DiskExplorerService = DiskExplorerService,
                           Id = 3,
                           Folder = DiskExplorerFolder.MyDocuments,
                           Command = ShowDiskExplorerFolderCommand,
                           IsVisible = true
                         },
                         new DiskExplorerInfo
                         {
                           Id = 4,
                           IsSeparator = true,
                           IsVisible = true
                         },
                         new DiskExplorerInfo
                         {
                           DiskExplorerService = DiskExplorerService,
                           Id = 5,
                           Folder = DiskExplorerFolder.MyPictures,
                           Command = ShowDiskExplorerFolderCommand,
                           IsVisible = true
                         },
                         new DiskExplorerInfo
                         {
                           DiskExplorerService = DiskExplorerService,
                           Id = 6,
                           Folder = DiskExplorerFolder.MyMusic,
                           Command = ShowDiskExplorerFolderCommand,
                           IsVisible = true
                         },
                         new DiskExplorerInfo
                         {
                           Id = 7,
                           IsSeparator = true,
                           IsVisible = true
                         },
                         new DiskExplorerInfo
                         {
                           DiskExplorerService = DiskExplorerService,
                           Id = 8,
                           Folder = DiskExplorerFolder.My_Videos,
                           Command = ShowDiskExplorerFolderCommand,
                           IsVisible = true
                         }
                       };
    }

    #endregion

    #region Disk Optimizer

    /// <summary>
    /// Holds a reference to the Disk Optimizer Service.
    /// </summary>
    [Dependency]
    public IDiskOptimizerServiceClient DiskOptimizerService { get; set; }

    private ObservableCollection<DiskOptimizerInfo> _diskOptimizerItems;

    public ObservableCollection<DiskOptimizerInfo> DiskOptimizerItems
    {
      get { return _diskOptimizerItems; }
    }

    public ICommand DiskOptimizerShowCommand
    {
      get
      {
        return GetCommand<DiskOptimizerInfo>("ShowDiskOptimizer", info =>
        {
          if (_toolsArePro)
          {
            Messenger.Default.Send(new ShowUpgradeNowMessage {Origin = ShowUpgradeNowMessageOrigin.DiskToolsFreeScanResult});
            return;
          }

          if (info != null)
          {
            // Resolving the named view model before sending the message means any instance this
            // creates already exists when the preselect message goes out.
            Container.Resolve<object>("DiskToolsBoardDiskOptimizerViewModel");

            Messenger.Default.Send(new DiskOptimizerPreselectProfileMessage
                  {
                    Profile = info.ProfileType
                  });
          }

          // Navigation happens even when info is null, just without a preselected profile.
          ShowPage("DiskToolsBoardDiskOptimizer");
        });
      }
    }

    private void InitDiskOptimizerItems()
    {
      if (_diskOptimizerItems != null)
        return;

      // Ids 1 and 4 are separators; every other entry opens the optimizer with its own profile
      // type.
      _diskOptimizerItems = new ObservableCollection<DiskOptimizerInfo>
                            {
                              new DiskOptimizerInfo {Id = 0, Icon = "\xE080", Caption = Localization.DiskTuneUpCapacity, ProfileType = DiskOptimizerProfileType.MoreSpace, Command = DiskOptimizerShowCommand},
                              new DiskOptimizerInfo {Id = 1, IsSeparator = true},
                              new DiskOptimizerInfo {Id = 2, Icon = "\xE081", Caption = Localization.DiskTuneUpReliability, ProfileType = DiskOptimizerProfileType.MoreReliability, Command = DiskOptimizerShowCommand},
                              new DiskOptimizerInfo {Id = 3, Icon = "\xE082", Caption = Localization.DiskTuneUpPerformance, ProfileType = DiskOptimizerProfileType.MorePerformance, Command = DiskOptimizerShowCommand},
                              new DiskOptimizerInfo {Id = 4, IsSeparator = true},
                              new DiskOptimizerInfo {Id = 5, Icon = "\xE028", Caption = Localization.DiskTuneUpCustom, ProfileType = DiskOptimizerProfileType.Custom, Command = DiskOptimizerShowCommand},
                            };
    }

    /// <summary>
    /// Selection is cleared synchronously, so no stale highlight shows while the background query
    /// runs.
    /// </summary>
    private void ResetDiskOptimizerItemsSelected()
    {
      foreach (var info in _diskOptimizerItems)
      {
        info.IsSelected = false;
        info.Update("IsSelected");
      }
    }

    private void UpdateDiskOptimizerItemsSelected()
    {
      try
      {
        DiskOptimizerGetActiveProfileResponse response = DiskOptimizerService.GetActiveProfile();

        // On a null or failed response all items stay unselected from the earlier reset.
        if (response == null || response.Response != EResponse.Successful)
          return;

        foreach (var info in _diskOptimizerItems)
        {
          info.IsSelected = info.ProfileType == response.ProfileType;
          info.Update("IsSelected");
        }
      }
      catch (Exception e)
      {
        // Errors are logged rather than rethrown, so the background task ends quietly.
        Log.Error(LogModule.MGuiSystemSpeedUp, "Cannot get active disk optimizer profile: " + e.Message);
      }
    }

    private void UpdateDiskOptimizer()
    {
      InitDiskOptimizerItems();

      ResetDiskOptimizerItemsSelected();

      // The active-profile query runs on a background task, after the items exist and have been
      // reset.
      TaskFactory.Start("UpdateDiskOptimizerItems", UpdateDiskOptimizerItemsSelected);
    }

    #endregion
    #endregion
    #region ViewModel Events

    /// <summary>
    /// <see cref="IViewModelEvents.OnHideView"/>
    /// </summary>
    public void OnHideView()
    {
    }

    /// <summary>
    /// <see cref="IViewModelEvents.OnShowView"/>
    /// </summary>
    public bool OnShowView()
    {
      // The license is refreshed first so ToolsArePro is current before the rest of the board is
      // rebuilt.
      UpdateLicenseFeatures();
      UpdateDiskOverview();
      UpdateDiskOptimizer();
      UpdateDiskExplorer();

      return true;
    }
    #endregion
  }
}
