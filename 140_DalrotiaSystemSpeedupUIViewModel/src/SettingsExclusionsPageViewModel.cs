/*
 * Backs a settings page that edits five exclusion lists (files and folders, registry keys, kept
 * cookies, cookies to remove, boot entries) held by an exclusion list service. Each time the view
 * is shown, LoadExclusionLists refills the collections from the service. The cookie-remove list is
 * fetched only once and may arrive later through the service's OnFinished callback, which is moved
 * onto the UI dispatcher. Every edit command changes a collection, refreshes the Any* flags
 * through UpdateContextMenu, and then calls SaveChanges to write the lists back. While the remove
 * list is still loading, the cookie lists are held back and saved after it arrives.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
  internal class SettingsExclusionsPageViewModel : ViewModel2, IViewModelEvents
  {
    /// <summary>
    /// Set true by SetRemoveCookieList and never reset here, so the remove list is fetched once per
    /// instance; ResultOk, ExclToCleanup and CleanupToExcl are disabled until it is true.
    /// </summary>
    private bool _removeCookieListLoaded = false;
    /// <summary>
    /// True from the start of the remove-list fetch until SetRemoveCookieList runs; while set,
    /// LoadExclusionLists does nothing and SaveChanges skips the two cookie lists.
    /// </summary>
    private bool _removeCookieListIsLoading = false;
    /// <summary>
    /// Records that a save was asked for during loading, so OnListLoaded can repeat SaveChanges
    /// once the real remove list is in place.
    /// </summary>
    private bool _pendingChanges = false;
    /// <summary>
    /// Index into _exclusionTabs; starts at 0 to match the first tab, which is created with
    /// Selected = true.
    /// </summary>
    private int _activeTab = 0;
    private ObservableCollection<SettingsSubTabInfo> _exclusionTabs;

    [Dependency]
    public IOpenFileDialog OpenFileDialog { private get; set; }

    [Dependency]
    public IFolderBrowserDialog FolderBrowserDialog { private get; set; }

    [Dependency]
    public IExclusionListServiceClient ExclusionListServiceService { get; set; }

    public ObservableCollection<string> FileExclusions { get; private set; }

    public ObservableCollection<string> RegKeyExclusions { get; private set; }

    public ObservableCollection<string> KeepCookieList { get; private set; }

    public ObservableCollection<string> RemoveCookieList { get; private set; }

    public ObservableCollection<string> BootExclusions { get; private set; }

    /// <summary>
    /// Registry root names shown for selection; SelectedKeyIndex indexes into this list when
    /// AddRegKey builds a path.
    /// </summary>
    public List<string> RegistryKeysCol { get; private set; }

    public int SelectedKeyIndex { get; set; }

    public string SubKeyName { get; set; }

    public string CurrentSelected { get; set; }

    public string SelectedRegKeyItem { get; set; }

    public string ExclCookieSelected { get; set; }

    public string CleanupCookieSelected { get; set; }

    /// <summary>
    /// Index into BootExclusions; -1 means no selection, and RemoveBootCommand ignores it.
    /// </summary>
    public int SelectedBootItem { get; set; }

    #region Initialization

    public SettingsExclusionsPageViewModel()
    {
      FileExclusions = new ObservableCollection<string>();
      RegKeyExclusions = new ObservableCollection<string>();
      KeepCookieList = new ObservableCollection<string>();
      RemoveCookieList = new ObservableCollection<string>();
      BootExclusions = new ObservableCollection<string>();
    }

    protected override void OnContainerSet()
    {
      base.OnContainerSet();

      // Lets another view report cookies it keeps, so they drop out of this page's remove list.
      Messenger.Default.Register<UpdateRemoveCookieMessage>(this, OnUpdateRemoveCookieMessage);
      InitializeTabs();
    }

    public bool OnShowView()
    {
      // Runs on every show, so the lists reflect the service's current state rather than edits
      // made elsewhere.
      LoadExclusionLists();
      UpdateContextMenu();
      return true;
    }

    public void OnHideView()
    {
    }

    #endregion Initialization

    #region Events

    private void OnUpdateRemoveCookieMessage(UpdateRemoveCookieMessage msg)
    {
      // Skipped when the list is empty, e.g. before the first load; removing a cookie that is not
      // in the list changes nothing.
      if (RemoveCookieList.Count > 0)
      {
        foreach (var item in msg.KeepCookieList)
        {
          RemoveCookieList.Remove(item);
        }
      }
    }

    private void SetRemoveCookieList(IEnumerable<string> list)
    {
      // Both the immediate and the deferred load end here, replacing the loading placeholder entry
      // with the real data.
      RemoveCookieList.Clear();
      RemoveCookieList.AddRange(list);
      _removeCookieListLoaded = true;
      _removeCookieListIsLoading = false;
    }

    private void OnListLoaded(ExclusionListResponse response)
    {
      if (response != null)
      {
        // update dialog on ui thread
        Container.Resolve<Dispatcher>().BeginInvoke(new Action(() =>
        {
          // Unsubscribing inside the handler makes it run once per fetch, so subscriptions don't
          // pile up across loads.
          ExclusionListServiceService.OnFinished -= OnListLoaded;
          SetRemoveCookieList(response.List);

          // ResultOk's can-execute reads _removeCookieListLoaded, which just became true, so the
          // button must be re-queried.
          ResultOk.UpdateCommand();
          UpdateContextMenu();

          if (_pendingChanges)
          {
            _pendingChanges = false;
            // Flushes a save that was deferred while loading, now including the cookie lists.
            SaveChanges();
          }

          UpdateCommand("ExclToCleanup");
        }));
      }
    }

    private void LoadExclusionLists()
    {
      // While the remove list is still arriving, no list is reloaded, so a reshow cannot clear
      // collections in the middle of a load.
      if (_removeCookieListIsLoading)
        return;

      // Exclusion for files and folders
      if (FileExclusions != null)
      {
        FileExclusions.Clear();
        var response = ExclusionListServiceService.GetList(new GetExclusionListRequest { ExclusionType = ExclusionType.FileFolder });
        foreach (var item in response.List)
        {
          FileExclusions.Add(item);
        }
      }

      // Exclusion for registry keys
      if (RegKeyExclusions != null)
      {
        RegKeyExclusions.Clear();
        var response = ExclusionListServiceService.GetList(new GetExclusionListRequest { ExclusionType = ExclusionType.RegistryKey });
        foreach (var item in response.List)
        {
          RegKeyExclusions.Add(item);
        }
      }

      // keep cookie list
      if (KeepCookieList != null)
      {
        KeepCookieList.Clear();
        var response = ExclusionListServiceService.GetList(new GetExclusionListRequest { ExclusionType = ExclusionType.Cookie });
        foreach (var item in response.List)
        {
          KeepCookieList.Add(item);
        }
      }

      // performance menu exclusion for boot entries
      if (BootExclusions != null)
      {
        BootExclusions.Clear();
        var response = ExclusionListServiceService.GetList(new GetExclusionListRequest { ExclusionType = ExclusionType.OptimizeBoot });
        foreach (var item in response.List)
        {
          BootExclusions.Add(item);
        }
        Update("BootExclusions");
      }

      // cookie remove list
      if (RemoveCookieList != null && !_removeCookieListLoaded)
      {
        _removeCookieListIsLoading = true;
        RemoveCookieList.Clear();
        RemoveCookieList.Add(Localization.LoadingCookies);
        var response = ExclusionListServiceService.GetList(new GetExclusionListRequest { ExclusionType = ExclusionType.CookieRemove });
        // Processing means the data arrives later through OnFinished; otherwise the response
        // already holds it.
        if (response.Processing)
        {
          ExclusionListServiceService.OnFinished += OnListLoaded;
        }
        else
        {
          SetRemoveCookieList(response.List);
        }
      }
    }

    private void InitializeTabs()
    {
      // Five root names from GlobalFunctions.KeyRootToString; their order defines what each
      // SelectedKeyIndex value means.
      RegistryKeysCol = new List<string> {GlobalFunctions.KeyRootToString(0x80000000u), GlobalFunctions.KeyRootToString(0x80000001u),
               GlobalFunctions.KeyRootToString(0x80000002u), GlobalFunctions.KeyRootToString(0x80000003u), GlobalFunctions.KeyRootToString(0x80000005u)};
      SelectedKeyIndex = 0;
      SubKeyName = "";
      SelectedBootItem = -1;

      // Each tab's command sets ActiveTab to its own position, which must match the case numbers
      // in TabContent.
      _exclusionTabs = new ObservableCollection<SettingsSubTabInfo>
      {
        new SettingsSubTabInfo
        {
          Header = Localization.SettingsExclusionTabFileFolder,
          Selected = true,
          GetContentFunc = () => GetCommand((Action) (() => ActiveTab = 0))
        },
        new SettingsSubTabInfo
        {
          Header = Localization.SettingsExclusionTabRegistry,
          Selected = false,
          GetContentFunc = () => GetCommand((Action) (() => ActiveTab = 1))
        },
        new SettingsSubTabInfo
        {
          Header = Localization.SettingsExclusionTabCookies,
          Selected = false,
          GetContentFunc = () => GetCommand((Action) (() => ActiveTab = 2))
        },
        new SettingsSubTabInfo
        {
          Header = Localization.SettingsExclusionTabBoot,
          Selected = false,
          GetContentFunc = () => GetCommand((Action) (() => ActiveTab = 3))
        }
      };
    }
    #endregion Events

    #region Utility

    private void AddNewItem(ObservableCollection<string> exclusionList, bool isDirectory = false)
    {
      if (isDirectory)
      {
        if (FolderBrowserDialog.ShowDialog() == true)
        {
          var dirName = FolderBrowserDialog.SelectedPath;
          // Appends a wildcard segment, e.g. "C:\Temp" becomes "C:\Temp\*" and "C:\" becomes
          // "C:\*".
          dirName += dirName.EndsWith("\\") ? "*" : "\\*";

          // Removing before inserting moves an existing entry to the top instead of adding a
          // duplicate.
          exclusionList.Remove(dirName);
          exclusionList.Insert(0, dirName);
        }
      }
      else
      {
        OpenFileDialog.Multiselect = true;

        if (OpenFileDialog.ShowDialog() == true)
        {
          // Each file is inserted at position 0, so picking A then B leaves B above A.
          foreach (var fileName in OpenFileDialog.FileNames)
          {
            exclusionList.Remove(fileName);
            exclusionList.Insert(0, fileName);
          }
        }
      }

      UpdateContextMenu();
      // Runs even when the dialog was cancelled, rewriting the unchanged lists.
      SaveChanges();
    }

    private void SaveChanges()
    {
      // Each call sends a whole list, replacing the stored one rather than applying a change.
      ExclusionListServiceService.SetList(new SetExclusionListRequest(ExclusionType.FileFolder, FileExclusions));
      ExclusionListServiceService.SetList(new SetExclusionListRequest(ExclusionType.RegistryKey, RegKeyExclusions));
      ExclusionListServiceService.SetList(new SetExclusionListRequest(ExclusionType.OptimizeBoot, BootExclusions));

      // defer cookie exclusions while cookie remove list is still loading
      if (_removeCookieListIsLoading)
      {
        _pendingChanges = true;
        return;
      }

      ExclusionListServiceService.SetList(new SetExclusionListRequest(ExclusionType.Cookie, KeepCookieList));
      ExclusionListServiceService.SetList(new SetExclusionListRequest(ExclusionType.CookieRemove, RemoveCookieList));
    }

    /// <summary>
    /// The Any* properties are computed, so they send no change notice of their own; this raises
    /// one for each.
    /// </summary>
    private void UpdateContextMenu()
    {
      //Anything in the Exclusion list?
      Update("AnyFileExclusions");
      Update("AnyRegKeyExclusions");
      Update("AnyBootExclusions");
    }

    #endregion Utility

    #region CommandProperties

    public ICommand ResultOk => GetCommand("ResultOk", SaveChanges,
      () => _removeCookieListLoaded);

    public ICommand AddFileCommand => GetCommand("AddFileCommand", () => AddNewItem(FileExclusions));

    public ICommand AddDirCommand => GetCommand("AddDirCommand", () => AddNewItem(FileExclusions, true));

    /// <summary>
    /// Loops until every copy of CurrentSelected is gone, or stops at once if the selection is
    /// empty.
    /// </summary>
    public ICommand RemoveItemCommand => GetCommand("RemoveItemCommand", () =>
    {
      while (!string.IsNullOrEmpty(CurrentSelected))
      {
        if (!FileExclusions.Contains(CurrentSelected))
          break;

        FileExclusions.Remove(CurrentSelected);
      }

      UpdateContextMenu();
      SaveChanges();
    });

    public ICommand FileItemSelected => GetCommand<string>("FileItemSelected",
      (value) => CurrentSelected = value
      );

    public ICommand SelectRegKey => GetCommand<string>("SelectRegKey",
      (value) => SelectedRegKeyItem = value
      );

    public ICommand AddRegKey => GetCommand("AddRegKey", () =>
    {
      // Path.Combine joins root, subkey and a wildcard, e.g. root R with "Software\App" gives
      // "R\Software\App\*"; an empty SubKeyName gives "R\*".
      var newRegKey = System.IO.Path.Combine(RegistryKeysCol[SelectedKeyIndex], SubKeyName, "*");

      // The duplicate check ignores case, unlike the file list, which relies on Remove's default
      // string equality.
      if (RegKeyExclusions.Any(item => item.Equals(newRegKey, System.StringComparison.InvariantCultureIgnoreCase)))
      {
        return;
      }

      RegKeyExclusions.Add(newRegKey);
      UpdateContextMenu();
      SaveChanges();
    });

    public ICommand DelRegKeys => GetCommand("DelRegKeys", () =>
    {
      // Same rule as RemoveItemCommand: removes every copy of the selected key.
      while (!string.IsNullOrEmpty(SelectedRegKeyItem))
      {
        if (!RegKeyExclusions.Contains(SelectedRegKeyItem))
          break;

        RegKeyExclusions.Remove(SelectedRegKeyItem);
      }

      UpdateContextMenu();
      SaveChanges();
    });

    public ICommand SelectExclCookie => GetCommand<string>("SelectExclCookie",
      (value) => ExclCookieSelected = value
      );

    public ICommand SelectCleanupCookie => GetCommand<string>("SelectCleanupCookie",
                  (value) => CleanupCookieSelected = value
            );

    public ICommand ExclToCleanup => GetCommand("ExclToCleanup", () =>
    {
      // Each pass adds one copy to the remove list and takes one from the keep list, so duplicates
      // move over one for one.
      while (!string.IsNullOrEmpty(ExclCookieSelected))
      {
        if (!KeepCookieList.Contains(ExclCookieSelected))
          break;

        RemoveCookieList.Add(ExclCookieSelected);
        KeepCookieList.Remove(ExclCookieSelected);
      }

      UpdateContextMenu();
      SaveChanges();
    }, () => !string.IsNullOrEmpty(ExclCookieSelected) && _removeCookieListLoaded);

    public ICommand CleanupToExcl => GetCommand("CleanupToExcl", () =>
    {
      // Mirror of ExclToCleanup, moving every copy of the selection back to the keep list.
      while (!string.IsNullOrEmpty(CleanupCookieSelected))
      {
        if (!RemoveCookieList.Contains(CleanupCookieSelected))
          break;

        KeepCookieList.Add(CleanupCookieSelected);
        RemoveCookieList.Remove(CleanupCookieSelected);
      }

      UpdateContextMenu();
      SaveChanges();
    }, () => !string.IsNullOrEmpty(CleanupCookieSelected) && _removeCookieListLoaded);

    public ICommand SelectBootItem => GetCommand<object>("SelectBootItem",
      (value) => SelectedBootItem = (int)value
      );

    public ICommand RemoveBootCommand => GetCommand("RemoveBootCommand", () =>
    {
      if (SelectedBootItem < 0)
      {
        return;
      }

      // An index past the end of the list, e.g. a stale one after a reload, is ignored.
      if (SelectedBootItem < BootExclusions.Count)
      {
        BootExclusions.RemoveAt(SelectedBootItem);
        UpdateContextMenu();
        SaveChanges();
        Update("BootExclusions");
      }
    });
    #endregion CommandProperties

    #region BindProperties

    public object Texts => Container.Resolve<Localization>();

    public object ExclusionTabs => _exclusionTabs;

    public int ActiveTab
    {
      get { return _activeTab; }
      set
      {
        if (value != _activeTab)
        {
          _activeTab = value;
          // Keeps exactly one tab marked Selected, so the headers agree with the content shown.
          for (int i = 0; i < _exclusionTabs.Count; i++)
          {
            _exclusionTabs[i].Selected = (i == _activeTab);
          }
          Update("TabContent");
        }
      }
    }

    public object TabContent
    {
      get
      {
        // Resolves the named page from the container on each read; any index outside 0 to 3 falls
        // to the default page.
        switch (_activeTab)
        {
          case 0: return Container.Resolve<object>("SettingsExclusionsFileFolderPage");
          case 1: return Container.Resolve<object>("SettingsExclusionRegistryPage");
          case 2: return Container.Resolve<object>("SettingsExclusionCookiesPage");
          case 3: return Container.Resolve<object>("SettingsExclusionsBootPage");
          default: return Container.Resolve<object>("SettingsPrivacyBrowsersTab");
        }
      }
    }

    /// <summary>
    /// These properties return false when a list is null or empty.
    /// </summary>
    public bool AnyFileExclusions => FileExclusions != null && FileExclusions.Any();

    public bool AnyRegKeyExclusions => RegKeyExclusions != null && RegKeyExclusions.Any();

    public bool AnyBootExclusions => BootExclusions != null && BootExclusions.Any();

    #endregion BindProperties
  }
}
