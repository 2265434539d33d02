/*
 * Backs a settings page that edits five exclusion lists through an exclusion list service client:
 * files and folders, registry keys, cookies to keep, cookies to remove, and boot items. Each time
 * the view is shown, the lists are reloaded from the service. After each add, remove or move,
 * every list is written back. The remove-cookie list can load asynchronously: a placeholder entry
 * is shown, the service's OnFinished event is awaited, and saves requested meanwhile are deferred
 * until OnListLoaded fills the list on the dispatcher. Four sub-tabs built in OnContainerSet
 * switch the page content through ActiveTab, which resolves named views from the container.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using Localization = Dalrotia.Optimizer.UI.Resources.Text.Localization;
using System.Windows.Input;
using System.Windows.Threading;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Resources.Text;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    /// <summary>
    /// Implements IViewModelEvents so the hosting view can call OnShowView and OnHideView as it
    /// appears and disappears.
    /// </summary>
    internal class SettingsExclusionsPageViewModel : ViewModel2, IViewModelEvents
    {
        #region Fields

        /// <summary>
        /// Set once the real remove-cookie list is in place. It enables ResultOk and the cookie
        /// move commands, and stops LoadExclusionLists from requesting that list again.
        /// </summary>
        private bool _removeCookieListLoaded;
        /// <summary>
        /// True while an asynchronous remove-cookie request is outstanding. During that time
        /// LoadExclusionLists returns without touching any list, and SaveChanges only records a
        /// pending save.
        /// </summary>
        private bool _removeCookieListIsLoading;
        /// <summary>
        /// Records that a save was asked for while loading, so OnListLoaded can perform it once the
        /// list arrives.
        /// </summary>
        private bool _pendingChanges;
        /// <summary>
        /// File and folder entries removed by the user since the last save. SaveChanges sends them
        /// through DeleteRange and then clears the list.
        /// </summary>
        private readonly List<string> _deletedItemsList;

        /// <summary>
        /// Index of the shown sub-tab: 0 files and folders, 1 registry, 2 cookies, 3 boot.
        /// </summary>
        private int _activeTab;
        private ObservableCollection<SettingsSubTabInfo> _exclusionTabs;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the collections empty so bindings and the Any* properties never see null before
        /// LoadExclusionLists fills them.
        /// </summary>
        public SettingsExclusionsPageViewModel()
        {
            _removeCookieListLoaded = false;
            _removeCookieListIsLoading = false;
            _pendingChanges = false;
            _deletedItemsList = new List<string>();

            FileExclusions = new ObservableCollection<string>();
            RegKeyExclusions = new ObservableCollection<string>();
            KeepCookieList = new ObservableCollection<string>();
            RemoveCookieList = new ObservableCollection<string>();
            BootExclusions = new ObservableCollection<string>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The Dependency attribute lets Unity inject these services as properties after
        /// construction, so they are still null inside the constructor.
        /// </summary>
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
        /// Assigned in InitializeTabs. SelectedKeyIndex indexes into this list when AddRegKey
        /// builds a new key.
        /// </summary>
        public List<string> RegistryKeysCol { get; private set; }
        public int SelectedKeyIndex { get; set; }
        public string SubKeyName { get; set; }
        public string CurrentSelected { get; set; }
        public string SelectedRegKeyItem { get; set; }
        public string ExclCookieSelected { get; set; }
        public string CleanupCookieSelected { get; set; }
        /// <summary>
        /// A value of -1 means no boot item is selected. RemoveBootCommand ignores negative
        /// indexes.
        /// </summary>
        public int SelectedBootItem { get; set; }

        public object Texts
        {
            get { return Container.Resolve<Localization>(); }
        }


        /// <summary>
        /// Returns null until OnContainerSet has run InitializeTabs.
        /// </summary>
        public object ExclusionTabs
        {
            get { return _exclusionTabs; }
        }

        /// <summary>
        /// Setting a new index marks only the matching tab as selected and raises a change for
        /// TabContent; setting the same value does nothing. For example, setting 2 leaves tab 2
        /// selected and tabs 0, 1 and 3 unselected.
        /// </summary>
        public int ActiveTab
        {
            get { return _activeTab; }
            set
            {
                if (value != _activeTab)
                {
                    _activeTab = value;

                    // Relies on InitializeTabs having run, because _exclusionTabs is null before
                    // that.
                    for (var i = 0; i < _exclusionTabs.Count; i++)
                    {
                        _exclusionTabs[i].Selected = i == _activeTab;
                    }

                    Update("TabContent");
                }
            }
        }

        /// <summary>
        /// Resolves a named view from the container on each read. Any index outside 0 to 3 falls
        /// through to the browsers tab view.
        /// </summary>
        public object TabContent
        {
            get
            {
                switch (_activeTab)
                {
                    case 0:
                        return Container.Resolve<object>("SettingsExclusionsFileFolderPage");
                    case 1:
                        return Container.Resolve<object>("SettingsExclusionRegistryPage");
                    case 2:
                        return Container.Resolve<object>("SettingsExclusionCookiesPage");
                    case 3:
                        return Container.Resolve<object>("SettingsExclusionsBootPage");
                }

                return Container.Resolve<object>("SettingsPrivacyBrowsersTab");
            }
        }

        /// <summary>
        /// These flags are re-raised by UpdateContextMenu after every list change, so bound menus
        /// and buttons follow the list contents.
        /// </summary>
        public bool AnyFileExclusions
        {
            get { return FileExclusions != null && FileExclusions.Any(); }
        }

        public bool AnyRegKeyExclusions
        {
            get { return RegKeyExclusions != null && RegKeyExclusions.Any(); }
        }

        public bool AnyBootExclusions
        {
            get { return BootExclusions != null && BootExclusions.Any(); }
        }

        #endregion

        #region Commands

        public ICommand ResultOk
        {
            get
            {
                // Can run only after the remove-cookie list has loaded. OnListLoaded calls
                // UpdateCommand so the enabled state is evaluated again.
                return GetCommand("ResultOk", () => SaveChanges(), () => _removeCookieListLoaded);
            }
        }

        public ICommand AddFileCommand
        {
            get { return GetCommand("AddFileCommand", () => AddNewItem(FileExclusions)); }
        }

        public ICommand AddDirCommand
        {
            get { return GetCommand("AddDirCommand", () => AddNewItem(FileExclusions, true)); }
        }

        public ICommand RemoveItemCommand
        {
            get
            {
                return GetCommand("RemoveItemCommand", () =>
                {
                    // Loops until no copy of the selected path remains, so duplicates are all
                    // removed. Each removal is also queued for DeleteRange; a path listed twice is
                    // queued twice.
                    while (!string.IsNullOrEmpty(CurrentSelected))
                    {
                        if (!FileExclusions.Contains(CurrentSelected)) break;
                        _deletedItemsList.Add(CurrentSelected);
                        FileExclusions.Remove(CurrentSelected);
                    }

                    UpdateContextMenu();
                    SaveChanges();
                });
            }
        }

        public ICommand FileItemSelected
        {
            get { return GetCommand<string>("FileItemSelected", (value) => CurrentSelected = value); }
        }

        public ICommand SelectRegKey
        {
            // SelectRegKey, SelectExclCookie and SelectCleanupCookie accept a parameter but do
            // nothing with it. The selections themselves arrive through the bound string
            // properties.
            get { return GetCommand<string>("SelectRegKey", (item) => { }); }
        }

        public ICommand AddRegKey
        {
            get
            {
                return GetCommand("AddRegKey", () =>
                {
                    // Joins the chosen root, the typed subkey and "*". For a root R and subkey
                    // "Software\App", the result is "R\Software\App\*".
                    var newKey = Path.Combine(RegistryKeysCol[SelectedKeyIndex], SubKeyName, "*");

                    // The duplicate check ignores case, so a key that differs only in letter case
                    // is not added a second time.
                    if (RegKeyExclusions.Any(item => item.Equals(newKey,StringComparison.InvariantCultureIgnoreCase)))
                    {
                        return;
                    }

                    RegKeyExclusions.Add(newKey);
                    UpdateContextMenu();
                    SaveChanges();
                });
            }
        }

        public ICommand DelRegKeys
        {
            get
            {
                return GetCommand("DelRegKeys", () =>
                {
                    // Removes every copy of the selected key. Unlike file removals, these are not
                    // queued for DeleteRange; the registry list is only rewritten through SetList.
                    while (!string.IsNullOrEmpty(SelectedRegKeyItem))
                    {
                        if (!RegKeyExclusions.Contains(SelectedRegKeyItem)) break;
                        RegKeyExclusions.Remove(SelectedRegKeyItem);
                    }

                    UpdateContextMenu();
                    SaveChanges();
                });
            }
        }

        public ICommand SelectExclCookie
        {
            get { return GetCommand<string>("SelectExclCookie", (item) => { }); }
        }

        public ICommand SelectCleanupCookie
        {
            get { return GetCommand<string>("SelectCleanupCookie", (item) => { }); }
        }

        public ICommand ExclToCleanup
        {
            get
            {
                return GetCommand("ExclToCleanup", () =>
                {
                    // Moves every copy of the selected cookie from the keep list to the remove
                    // list. The loop ends once the keep list no longer contains it.
                    while (!string.IsNullOrEmpty(ExclCookieSelected))
                    {
                        if (!KeepCookieList.Contains(ExclCookieSelected)) break;
                        RemoveCookieList.Add(ExclCookieSelected);
                        KeepCookieList.Remove(ExclCookieSelected);
                    }

                    UpdateContextMenu();
                    SaveChanges();
                }, () => !string.IsNullOrEmpty(ExclCookieSelected) && _removeCookieListLoaded);
            }
        }

        public ICommand CleanupToExcl
        {
            get
            {
                return GetCommand("CleanupToExcl", () =>
                {
                    // Does the reverse move, from the remove list to the keep list, under the same
                    // guard as ExclToCleanup.
                    while (!string.IsNullOrEmpty(CleanupCookieSelected))
                    {
                        if (!RemoveCookieList.Contains(CleanupCookieSelected)) break;
                        KeepCookieList.Add(CleanupCookieSelected);
                        RemoveCookieList.Remove(CleanupCookieSelected);
                    }

                    UpdateContextMenu();
                    SaveChanges();
                }, () => !string.IsNullOrEmpty(CleanupCookieSelected) && _removeCookieListLoaded);
            }
        }

        public ICommand SelectBootItem
        {
            get
            {
                return GetCommand<object>("SelectBootItem", value =>
                {
                    // Expects the command parameter to be a boxed int index. Any other type makes
                    // this cast throw.
                    SelectedBootItem = (int)value;
                });
            }
        }
        

        public ICommand RemoveBootCommand
        {
            get
            {
                return GetCommand("RemoveBootCommand", () =>
                {
                    // Ignores negative indexes and indexes past the end, for example -1 when
                    // nothing is selected.
                    if (SelectedBootItem < 0)
                    {
                        return;
                    }

                    if (SelectedBootItem < BootExclusions.Count)
                    {
                        BootExclusions.RemoveAt(SelectedBootItem);
                        UpdateContextMenu();
                        SaveChanges();
                        // Raises a BootExclusions change explicitly, on top of the collection's
                        // own notifications.
                        Update("BootExclusions");
                    }
                });
            }
        }


        #endregion

        #region Overrides

        protected override void OnContainerSet()
        {
            // Registers for remove-cookie updates and builds the tabs here rather than in the
            // constructor, because both steps need the container and the messenger.
            base.OnContainerSet();

            Common.Messenger.Default.Register<UpdateRemoveCookieMessage>(this, OnUpdateRemoveCookieMessage);

            InitializeTabs();
        }

        #endregion

        #region Public Methods

        public bool OnShowView()
        {
            // Reloads every list each time the view is shown, so edits made elsewhere are picked
            // up. It always returns true.
            LoadExclusionLists();
            UpdateContextMenu();
            return true;
        }
        
        public void OnHideView()
        {
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Drops from the remove list every cookie that the message says to keep. It is skipped
        /// while the list is still empty, and it does not save.
        /// </summary>
        private void OnUpdateRemoveCookieMessage(UpdateRemoveCookieMessage msg)
        {
            if (RemoveCookieList.Count > 0)
            {
                foreach (string cookie in msg.KeepCookieList)
                {
                    RemoveCookieList.Remove(cookie);
                }
            }
        }

        /// <summary>
        /// Replaces the loading placeholder with the real entries and ends the loading state. After
        /// this call, SaveChanges and LoadExclusionLists run normally.
        /// </summary>
        private void SetRemoveCookieList(IEnumerable<string> list)
        {
            RemoveCookieList.Clear();
            RemoveCookieList.AddRange(list);
            _removeCookieListLoaded = true;
            _removeCookieListIsLoading = false;
        }

        /// <summary>
        /// Handler for the service's OnFinished event. A null response is ignored and leaves the
        /// handler subscribed.
        /// </summary>
        private void OnListLoaded(ExclusionListResponse response)
        {
            if (response != null)
            {
                var dispatcher = Container.Resolve<Dispatcher>();
                // The work runs through the container's Dispatcher, so collection changes and
                // command updates happen on that dispatcher's thread.
                dispatcher.BeginInvoke((Action)(() =>
                {
                    // Unsubscribes first, so later OnFinished events do not reload the list again.
                    ExclusionListServiceService.OnFinished -= OnListLoaded;
                    var newResult = ExclusionListServiceService.GetList(new GetExclusionListRequest { ExclusionType = ExclusionType.RemoveCookies });
                    SetRemoveCookieList(newResult.List);
                    ResultOk.UpdateCommand();
                    UpdateContextMenu();
                    // Completes a save that SaveChanges deferred while the list was loading.
                    if (_pendingChanges)
                    {
                        SaveChanges();
                    }
                }));
            }
        }

        private void LoadExclusionLists()
        {
            // While the remove-cookie list is loading, nothing is reloaded. This keeps a second
            // show of the view from clearing lists mid-load.
            if (_removeCookieListIsLoading)
            {
                return;
            }

            // Each list is cleared and refilled in place rather than replaced, so existing
            // bindings keep their collection.
            if (FileExclusions != null)
            {
                FileExclusions.Clear();
                var result = ExclusionListServiceService.GetList(new GetExclusionListRequest { ExclusionType = ExclusionType.FilesAndFolders });
                foreach (var item in result.List)
                {
                    FileExclusions.Add(item);
                }
            }

            if (RegKeyExclusions != null)
            {
                RegKeyExclusions.Clear();
                var result = ExclusionListServiceService.GetList(new GetExclusionListRequest { ExclusionType = ExclusionType.Registry });
                foreach (var item in result.List)
                {
                    RegKeyExclusions.Add(item);
                }
            }

            if (KeepCookieList != null)
            {
                KeepCookieList.Clear();
                var result = ExclusionListServiceService.GetList(new GetExclusionListRequest { ExclusionType = ExclusionType.Cookies });
                foreach (var item in result.List)
                {
                    KeepCookieList.Add(item);
                }
            }

            if (BootExclusions != null)
            {
                BootExclusions.Clear();
                var result = ExclusionListServiceService.GetList(new GetExclusionListRequest { ExclusionType = ExclusionType.Boot });
                foreach (var item in result.List)
                {
                    BootExclusions.Add(item);
                }
                Update("BootExclusions");
            }

            // The remove-cookie list is fetched only until it has loaded once; later shows keep
            // the loaded contents.
            if (RemoveCookieList != null && !_removeCookieListLoaded)
            {
                _removeCookieListIsLoading = true;
                RemoveCookieList.Clear();
                // Shows a localized loading entry until the real list arrives.
                RemoveCookieList.Add(Localization.LoadingCookies);
                var dispatchResult = ExclusionListServiceService.GetList(new GetExclusionListRequest { ExclusionType = ExclusionType.RemoveCookies });
                // When the service reports the request still processing, the list arrives later
                // through OnFinished; otherwise it is applied right away.
                if (dispatchResult.Processing)
                {
                    ExclusionListServiceService.OnFinished += OnListLoaded;
                }
                else
                {
                    SetRemoveCookieList(dispatchResult.List);
                }
            }
        }

        /// <summary>
        /// Fills the five registry root names in a fixed order, with index 0 as the default choice.
        /// It then resets the typed subkey and the boot selection.
        /// </summary>
        private void InitializeTabs()
        {
            // Init data for reg key tab
            RegistryKeysCol = new List<string>
                {
                    GlobalFunctions.KeyRootToString(GlobalFunctions.HKEY_CLASSES_ROOT),
                    GlobalFunctions.KeyRootToString(GlobalFunctions.HKEY_CURRENT_USER),
                    GlobalFunctions.KeyRootToString(GlobalFunctions.HKEY_LOCAL_MACHINE),
                    GlobalFunctions.KeyRootToString(GlobalFunctions.HKEY_USERS),
                    GlobalFunctions.KeyRootToString(GlobalFunctions.HKEY_CURRENT_CONFIG)
                };
            SelectedKeyIndex = 0;
            SubKeyName = "";

            SelectedBootItem = -1;

            // Init tabs
            _exclusionTabs = new ObservableCollection<SettingsSubTabInfo>()
                {
                    new SettingsSubTabInfo
                        {
                            // Only the first tab starts selected, which matches the default
                            // _activeTab of 0. Each tab's GetContentFunc returns a command that
                            // switches ActiveTab to that tab's index.
                            Header = Localization.SettingsExclusionTabFileFolder,
                            Selected = true,
                            GetContentFunc = () => GetCommand(() => { ActiveTab = 0; })
                        },
                    new SettingsSubTabInfo
                        {
                            Header = Localization.SettingsExclusionTabRegistry,
                            Selected = false,
                            GetContentFunc = () => GetCommand(() => { ActiveTab = 1; })
                        },
                    new SettingsSubTabInfo
                        {
                            Header =Localization.SettingsExclusionTabCookies,
                            Selected = false,
                            GetContentFunc = () => GetCommand(() => { ActiveTab = 2; })
                        },
                    new SettingsSubTabInfo
                        {
                            Header =Localization.SettingsExclusionTabBoot,
                            Selected = false,
                            GetContentFunc = () => GetCommand(() => { ActiveTab = 3; })
                        }
                };
        }

        /// <summary>
        /// Adds the picked paths at the top of the list. Removing a path first means an exact
        /// existing copy moves to the top instead of appearing twice.
        /// </summary>
        private void AddNewItem(ObservableCollection<string> exclusionList, bool isDirectory = false)
        {
            if (isDirectory)
            {
                if (FolderBrowserDialog.ShowDialog().GetValueOrDefault() == true)
                {
                    // Folders are stored with a trailing "\*". Picking C:\Data adds "C:\Data\*".
                    var newPath = FolderBrowserDialog.SelectedPath + "\\*";
                    exclusionList.Remove(newPath);
                    exclusionList.Insert(0, newPath);
                }
            }
            else
            {
                // Multiselect lets one dialog add several files. They are inserted one by one at
                // index 0, so the last file picked ends up first.
                OpenFileDialog.Multiselect = true;
                if (OpenFileDialog.ShowDialog().GetValueOrDefault() == true)
                {
                    var newFilePathNames = OpenFileDialog.FileNames;
                    foreach (var newPath in newFilePathNames)
                    {
                        exclusionList.Remove(newPath);
                        exclusionList.Insert(0, newPath);
                    }
                }
            }
            // Menus are refreshed and a save is made even when the dialog was cancelled.
            UpdateContextMenu();
            SaveChanges();
        }

        private void SaveChanges()
        {
            // While the remove-cookie list is loading, saving is deferred. This keeps the
            // placeholder entry from being written as a real cookie.
            if (_removeCookieListIsLoading)
            {
                _pendingChanges = true;
                return;
            }

            // Deletions are sent before the lists are rewritten, and the queue is cleared so the
            // same entries are not deleted again.
            if (_deletedItemsList.Any())
            {
                ExclusionListServiceService.DeleteRange(new SetExclusionListRequest
                {
                    ExclusionType = ExclusionType.FilesAndFolders,
                    List = _deletedItemsList
                });
                _deletedItemsList.Clear();
            }

            // Writes all five lists on every save, whichever list actually changed.
            ExclusionListServiceService.SetList(new SetExclusionListRequest(ExclusionType.FilesAndFolders, FileExclusions));
            ExclusionListServiceService.SetList(new SetExclusionListRequest(ExclusionType.Registry, RegKeyExclusions));
            ExclusionListServiceService.SetList(new SetExclusionListRequest(ExclusionType.Cookies, KeepCookieList));
            ExclusionListServiceService.SetList(new SetExclusionListRequest(ExclusionType.RemoveCookies, RemoveCookieList));
            ExclusionListServiceService.SetList(new SetExclusionListRequest(ExclusionType.Boot, BootExclusions));
        }

        /// <summary>
        /// Raises change notifications for the three Any* flags after list edits.
        /// </summary>
        private void UpdateContextMenu()
        {
            Update("AnyFileExclusions");
            Update("AnyRegKeyExclusions");
            Update("AnyBootExclusions");
        }

        #endregion
    }
}
