/*
 * Runs a file search screen. When shown, it asks a file search service to index the root of each
 * drive. It then sends a new search request whenever a category checkbox, a match option or a
 * pattern changes, and fills Items with result ids once the service reports completion. Load and
 * search progress arrive through service events, are posted to the UI dispatcher, and drive
 * IsLoading and IsSearching through the 0 to 99.99 window. OnShowView must run first because it
 * resolves the dispatcher and attaches the events that OnHideView later detaches.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.ViewModels.Utilities;
using Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels;
using Microsoft.Practices.Unity;
using Microsoft.Practices.ObjectBuilder2;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using Clipboard = System.Windows.Forms.Clipboard;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class FileSearchViewModel : ViewModel2, IViewModelEvents
    {
        /// <summary>
        /// Null until OnShowView resolves it from the container; the progress handlers and the
        /// LoadedDrives setter post UI updates through it.
        /// </summary>
        private Dispatcher _dispatcher;
        /// <summary>
        /// Set while SC_PropertyChanged changes other options itself, so the PropertyChanged events
        /// those changes raise are ignored instead of re-entering the handler and searching twice.
        /// </summary>
        private bool _searchOptionUpdate;
        private bool _ignoreCase = true;
        private bool _wholeWords;
        private bool _allWords;
        private bool _inOrder;
        /// <summary>
        /// Progress values are percentages; anything strictly between 0 and 99.99 means work is
        /// running, and Load and Search seed tiny positive values so the busy state shows before
        /// the first report.
        /// </summary>
        private double _loadProgress;
        private double _searchProgress;
        private List<LoadedDrive> _loadedDrives = new List<LoadedDrive>();
        private string _folderSearchPattern = "";
        private string _fileSearchPattern = "";
        /// <summary>
        /// Current sort order, sent to the service by OrderItems; the sort commands toggle it
        /// between a field's ascending and descending forms.
        /// </summary>
        private SearchOrder _order = SearchOrder.FileDateDesc;
        /// <summary>
        /// Selection captured by OpenContextMenu; the menu commands and their enable checks read
        /// it.
        /// </summary>
        private IEnumerable<FileSearchItem> _selected = Enumerable.Empty<FileSearchItem>();

        public FileSearchViewModel()
        {
            // Entries point at the command properties; separators have no command, which the null
            // checks in OpenContextMenu allow for.
            Menu = new[]
            {
                new ContextMenuEntry {Command = OpenFile, Header = Localization.Open},
                new ContextMenuEntry {Command = OpenLocation, Header = Localization.OpenLocation},
                new ContextMenuEntry {IsSeparator = true},
                new ContextMenuEntry {Command = CopyPathToClipboard, Header = Localization.CopyPathToClipboard},
                new ContextMenuEntry {Command = Export, Header = Localization.ExportList},
                new ContextMenuEntry {IsSeparator = true},
                new ContextMenuEntry {Command = SearchInGoogle, Header = Localization.SearchInGoogle},
            };

            // One option per known file type, checked by default except the Other type, followed
            // by two switches: Folder, which searches folders instead of files, and NameOrPath,
            // which turns the text patterns on.
            SearchCategories = FileType.GetTypesList().Select(ft => new SearchOption
                {
                    IsChecked = ft.Type != KnownFileTypes.Other,
                    Text = ft.Title,
                    ToolTip = ft.Text,
                    Type = ft.Type
                }).Union(new[]
                    {
                            new SearchOption
                            {
                                Text = Localization.FileSearchFilterFolders,
                                ToolTip = Localization.FileSearchFilterFoldersDesc,
                                IsChecked = false,
                                Type = SearchOptions.Folder,
                            },
                            new SearchOption
                            {
                                Text = Localization.FileSearchFilterByNameOrPath,
                                ToolTip = Localization.FileSearchFilterByNameOrPathDesc,
                                IsChecked = false,
                                Type = SearchOptions.NameOrPath,
                            }
                    }
                ).ToArray();
        }

        public bool OnShowView()
        {
            // Order matters here: FileSearchItem's loader thread, finder and dispatcher are set
            // up, and _dispatcher resolved, before Load starts the service whose progress events
            // use _dispatcher.
            FileSearchItem.StartLoaderThread();
            _dispatcher = Container.Resolve<Dispatcher>();

            FileSearchItem.FileFinder = FileSearchService;
            FileSearchItem.Dispatcher = _dispatcher;
            FileSearchService.OnLoadProgress += OnLoadProgress;
            FileSearchService.OnFileSearchProgress += OnFileSearchProgress;

            // Watching each checkbox lets a tick or untick rerun the search at once.
            foreach (var c in SearchCategories)
            {
                c.PropertyChanged += SC_PropertyChanged;
            }

            Load();

            return true;
        }

        /// <summary>
        /// Applies the rules that tie options together when one option's IsChecked changes, then
        /// reruns the search.
        /// </summary>
        private void SC_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Ignores other properties, such as IsEnabled, and any change this handler makes
            // itself.
            if (_searchOptionUpdate || e.PropertyName != "IsChecked")
            {
                return;
            }

            if (!(sender is SearchOption so))
            {
                return;
            }

            var updateSearch = true;
            _searchOptionUpdate = true;
            switch (so.Type)
            {
                // Folder mode disables every file type category, because types apply only to
                // files; unticking Folder enables them again, while NameOrPath and Folder keep
                // their state.
                case SearchOptions.Folder:
                    foreach (var sc in SearchCategories)
                    {
                        if (sc.Type != SearchOptions.NameOrPath && sc.Type != SearchOptions.Folder)
                        {
                            sc.IsEnabled = !so.IsChecked;
                        }
                    }

                    break;
                // Ticking Other also ticks NameOrPath, which raises PropertyChanged again; the
                // flag set above makes that nested call return at once, so only one search runs.
                case SearchOptions.Other:
                    if (so.IsChecked)
                    {
                        SearchCategories.First(sc => sc.Type == SearchOptions.NameOrPath).IsChecked = true;
                        Update(nameof(IsFilterChecked));
                    }
                    break;
                // Toggling the name filter changes results only when a pattern is set, because
                // Search sends blank patterns while the filter is off; with both patterns blank,
                // the search is skipped.
                case SearchOptions.NameOrPath:
                    updateSearch = !string.IsNullOrWhiteSpace(_fileSearchPattern) ||
                                   !string.IsNullOrWhiteSpace(_folderSearchPattern);
                    Update(nameof(IsFilterChecked));
                    break;
            }

            _searchOptionUpdate = false;
            if (updateSearch)
            {
                Search();
            }
        }

        /// <summary>
        /// Undoes OnShowView: detaches the service events and checkbox handlers, drops the results,
        /// tells the service to unload, and stops the loader thread.
        /// </summary>
        public void OnHideView()
        {
            FileSearchService.OnLoadProgress -= OnLoadProgress;
            FileSearchService.OnFileSearchProgress -= OnFileSearchProgress;

            foreach (var c in SearchCategories)
            {
                c.PropertyChanged -= SC_PropertyChanged;
            }

            Items.Clear();
            FileSearchService.Unload();

            FileSearchItem.StoptLoaderThread();
        }

        public bool IgnoreCase
        {
            get => _ignoreCase;
            // Every assignment reruns the search, even when the value is unchanged; the same holds
            // for the other three match options below.
            set
            {
                _ignoreCase = value;
                Search();
            }
        }

        public bool WholeWords
        {
            get => _wholeWords;
            set
            {
                _wholeWords = value;
                Search();
            }
        }

        public bool AllWords
        {
            get => _allWords;
            set
            {
                _allWords = value;
                Search();
            }
        }

        public bool InOrder
        {
            get => _inOrder;
            set
            {
                _inOrder = value;
                Search();
            }
        }

        [Dependency]
        public Localization Texts { get; set; }

        [Dependency]
        public IMessageBox MessageBox { get; set; }

        [Dependency]
        public ISaveFileDialog SaveFileDialog { get; set; }

        public ObservableCollection<FileSearchItem> Items { get; } = new ObservableCollection<FileSearchItem>();

        [Dependency]
        public IFileSearchServiceClient FileSearchService { get; set; }

        [Dependency]
        public ISettingsServiceClient Settings { get; set; }

        /// <summary>
        /// False when no NameOrPath option exists; while false, Search sends blank patterns.
        /// </summary>
        public bool IsFilterChecked =>
            SearchCategories.FirstOrDefault(sc => sc.Type == SearchOptions.NameOrPath)?.IsChecked ?? false;

        public SearchOption[] SearchCategories { get; }

        /// <summary>
        /// Starts indexing every drive root for the current process's session. Setting
        /// SearchProgress to 100 clears any earlier search's busy flag, and 0.001 makes IsLoading
        /// true before the first report arrives.
        /// </summary>
        private void Load()
        {
            Log.Verbose(LogModule.FileSearch, "Load triggered");
            Items.Clear();
            SearchProgress = 100;
            LoadProgress = 0.001;
            FileSearchService.Load(new FileSearchLoadArgs()
            {
                SessionId = Process.GetCurrentProcess().SessionId,
                SearchPaths = DriveInfo.GetDrives().Select(d => d.RootDirectory.FullName).ToList()
            });
        }

        /// <summary>
        /// Called by the service, so UI-facing progress is posted to the dispatcher; only reports
        /// that move progress forward are applied, so a late, older report cannot move the bar
        /// back.
        /// </summary>
        private void OnLoadProgress(FileSearchLoadProgressResponse response)
        {
            if (response.Progress > LoadProgress)
            {
                Log.Spam(LogModule.FileSearch, $"load progress {response.Progress}");

                _dispatcher.BeginInvoke((Func<double>)(() => LoadProgress = response.Progress));

                // A change in the number of loaded drives replaces the list, and the setter then
                // queues a fresh search so results cover the newly indexed drives.
                if (response.LoadedDrives?.Count != LoadedDrives?.Count)
                {
                    LoadedDrives = response.LoadedDrives;
                }
            }

            // Completion always takes the final drive list and pins progress at 100, whatever
            // value was reported.
            if (response.Response == EResponse.Complete)
            {
                Log.Verbose(LogModule.FileSearch, $"load progress {response.Progress} finished");
                _dispatcher.BeginInvoke((Action)(() =>
                {
                    LoadedDrives = response.LoadedDrives;
                    LoadProgress = 100;
                }));
            }
        }

        public double LoadProgress
        {
            get => _loadProgress;
            set
            {
                // NaN is stored as 100, so later comparisons such as the forward-only check in
                // OnLoadProgress work against a real number.
                _loadProgress = double.IsNaN(value) ? 100 : value;
                Update(nameof(LoadProgress));
                Update(nameof(IsLoading));
            }
        }

        /// <summary>
        /// Example: 0.001 and 50 count as loading, while 99.995 and 100 do not, so a report just
        /// under 100 already ends the busy state.
        /// </summary>
        public bool IsLoading => LoadProgress > 0 && LoadProgress < 99.99;

        /// <summary>
        /// Sum of the item counts across loaded drives; 0 when the list is null.
        /// </summary>
        public long TotalItems => LoadedDrives?.Sum(d => d.Items) ?? 0;

        public List<LoadedDrive> LoadedDrives
        {
            get => _loadedDrives;
            set
            {
                // A null list is ignored and the previous list kept.
                if (value == null)
                {
                    return;
                }

                Log.Verbose(LogModule.FileSearch, $"loaded drive {value.Count}");
                _loadedDrives = value;
                Update(nameof(LoadedDrives));
                Update(nameof(TotalItems));
                // Each accepted list queues a search on the dispatcher, so results refresh as
                // drives finish loading.
                _dispatcher.BeginInvoke((Action)(() => Search()));
            }
        }

        /// <summary>
        /// First throws if there is no Folder option; the constructor always adds one.
        /// </summary>
        private bool _foldersOnly => SearchCategories.First(sc => sc.Type == SearchOptions.Folder).IsChecked;

        /// <summary>
        /// The file types to search: checked options other than the two filter switches.
        /// </summary>
        private List<KnownFileTypes> selectedCategories =>
            SearchCategories.Where(kt => kt.Type != SearchOptions.NameOrPath && kt.Type != SearchOptions.Folder && kt.IsChecked)
                .Select(kt => kt.Type).ToList();

        /// <summary>
        /// Sends a new query and returns before any results exist; they arrive later in
        /// OnFileSearchProgress. Clearing Items and setting SearchProgress just above zero empties
        /// the list and shows the busy flag at once.
        /// </summary>
        private void Search()
        {
            var filesOrFolders = _foldersOnly ? FilesOrFolders.Folder : FilesOrFolders.File;
            Log.Verbose(LogModule.FileSearch, $"Search triggered " +
                                              $" {IsFilterChecked} {_folderSearchPattern} {_fileSearchPattern} {IgnoreCase} {WholeWords} {AllWords} {InOrder} {filesOrFolders} {string.Join(",", selectedCategories.Select(c => c.ToString()))} {Process.GetCurrentProcess().SessionId}");

            Items.Clear();
            SearchProgress = 0.001;
            FileSearchService.Search(new FileSearchSearchArgs()
            {
                FilePattern = IsFilterChecked ? _fileSearchPattern : "",
                FolderPattern = IsFilterChecked ? _folderSearchPattern : "",
                IgnoreCase = IgnoreCase,
                WholeWords = WholeWords,
                AllWords = AllWords,
                InOrder = InOrder,
                FilesOrFolders = filesOrFolders,
                SessionId = Process.GetCurrentProcess().SessionId,
                FileTypes = selectedCategories
            });
        }

        /// <summary>
        /// Handles search reports from the service; progress is applied synchronously on the
        /// dispatcher, and on completion the result ids fill Items.
        /// </summary>
        private void OnFileSearchProgress(FileSearchScanProgressResponse response)
        {
            // Any response other than the host's Running or Complete ends the search state. Progress goes to
            // 100, so the check below ignores any further progress in this response.
            if (response.Response != EResponse.Running && response.Response != EResponse.Complete)
            {
                Log.Verbose(LogModule.FileSearch, $"Search aborted {response.Response}");
                SearchProgress = 100;
            }

            if (response.Progress > SearchProgress)
            {
                Log.Spam(LogModule.FileSearch, $"search progress {response.Progress}");

                _dispatcher.Invoke(() => SearchProgress = response.Progress);
            }

            if (response.Response == EResponse.Complete)
            {
                Log.Verbose(LogModule.FileSearch, $"search progress {response.Progress} finished");
                _dispatcher.Invoke(() =>
                {
                    SearchProgress = 100;

                    Container.Resolve<Dispatcher>();

                    // Each id becomes a FileSearchItem holding only the id; a null id list leaves
                    // Items empty.
                    foreach (var id in response.FileIds ?? Enumerable.Empty<long>())
                    {
                        Items.Add(new FileSearchItem() { Id = id });
                    }

                    // The sort commands are enabled only while Items has entries, so their
                    // CanExecute state is refreshed after filling.
                    SortNameCommand.UpdateCommand();
                    SortSizeCommand.UpdateCommand();
                    SortPathCommand.UpdateCommand();
                    SortDateCommand.UpdateCommand();

                    Log.Verbose(LogModule.FileSearch,
                        $"search result list updated to {Items.Count}");
                });
            }
        }

        /// <summary>
        /// Unlike LoadProgress, this setter stores NaN as it is.
        /// </summary>
        public double SearchProgress
        {
            get => _searchProgress;
            set
            {
                _searchProgress = value;
                Update(nameof(SearchProgress));
                Update(nameof(IsSearching));
            }
        }

        public bool IsSearching => SearchProgress > 0 && SearchProgress < 99.99;

        public string FolderSearchPattern
        {
            get => _folderSearchPattern;
            set
            {
                // Every edit reruns the search, even while the name filter is off and the pattern
                // is sent blank.
                _folderSearchPattern = value;
                Search();
            }
        }

        public string FileSearchPattern
        {
            get => _fileSearchPattern;
            set
            {
                _fileSearchPattern = value;
                Search();
            }
        }

        /// <summary>
        /// Reorders the current results by asking the service synchronously for ids in _order; a
        /// null reply leaves the list empty. SearchProgress drops to 0.01 during the call so the
        /// busy state shows.
        /// </summary>
        private void OrderItems()
        {
            Items.Clear();
            SearchProgress = 0.01;

            var fileIds = FileSearchService.Order(new FileSearchOrderArgs() { Order = _order })?.FileIds;
            foreach (var fi in fileIds?.Select(id => new FileSearchItem() { Id = id }) ?? Enumerable.Empty<FileSearchItem>())
            {
                Items.Add(fi);
            }

            SearchProgress = 100;

            Update(nameof(IsSearching));
        }

        public ICommand SortNameCommand => GetCommand("SortNameCommand", () =>
        {
            // Name and path start ascending and flip direction on each press.
            _order = (_order == SearchOrder.FileName) ? SearchOrder.FileNameDesc : SearchOrder.FileName;
            OrderItems();
        }, () => Items.Any());

        public ICommand SortSizeCommand => GetCommand("SortSizeCommand", () =>
        {
            // Size and date start descending: this goes to FileSizeDesc unless that is already
            // current. Since _order begins as FileDateDesc, the first SortDate press gives
            // FileDate ascending.
            _order = (_order == SearchOrder.FileSizeDesc) ? SearchOrder.FileSize : SearchOrder.FileSizeDesc;
            OrderItems();
        }, () => Items.Any());

        public ICommand SortPathCommand => GetCommand("SortPathCommand", () =>
        {
            _order = (_order == SearchOrder.FilePath) ? SearchOrder.FilePathDesc : SearchOrder.FilePath;
            OrderItems();
        }, () => Items.Any());

        public ICommand SortDateCommand => GetCommand("SortDateCommand", () =>
        {
            _order = (_order == SearchOrder.FileDateDesc) ? SearchOrder.FileDate : SearchOrder.FileDateDesc;
            OrderItems();
        }, () => Items.Any());

        public ContextMenuEntry[] Menu { get; }

        public ICommand OpenFile => GetCommand("OpenFile", () =>
            {
                // Like the other single-item commands, this is enabled only when exactly one item
                // is selected.
                ExecuteSingleItemCommand((p, n) => FileHelper.Open(p, n));
            }, SingleItemSelected);

        public ICommand OpenLocation => GetCommand("OpenLocation", () =>
            {
                ExecuteSingleItemCommand((p, n) =>
                {
                    // A folder result opens the folder itself. For example, p C:\Data with n Logs,
                    // a directory, becomes p C:\Data\Logs with an empty name; a file keeps its
                    // parent folder and name.
                    var newpath = Path.Combine(p, n);
                    if (Directory.Exists(newpath) && !File.Exists(newpath))
                    {
                        p = Path.Combine(p, n);
                        n = "";
                    }
                    // A false return shows the cannot-navigate error through the injected message
                    // box.
                    if (!FileHelper.OpenInExplorer(p, n))
                    {
                        FileHelper.ShowCannotNavigateToLocationError(MessageBox);
                    }
                });
            }, SingleItemSelected);

        public ICommand CopyPathToClipboard => GetCommand("CopyPathToClipboard", () =>
        {
            ExecuteSingleItemCommand((p, n) => { Clipboard.SetText(Path.Combine(p, n)); });
        }, SingleItemSelected);

        public ICommand SearchInGoogle => GetCommand("SearchInGoogle", () =>
            {
                // Only the name is passed, not the folder path.
                ExecuteSingleItemCommand((p, n) => FileHelper.SearchInGoogle(n));
            }, SingleItemSelected);

        /// <summary>
        /// Enabled only for two or more selected items; Take(2) stops counting early.
        /// </summary>
        public ICommand Export => GetCommand("Export", () =>
        {
            // Any failure, from the dialog or while writing, is logged and swallowed.
            try
            {
                SaveFileDialog.Filter = "Text files (*.txt)|*.txt";
                SaveFileDialog.InitialDir =
                    Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                SaveFileDialog.FileName = Localization.FileSearchExportFileName;

                if (SaveFileDialog.ShowDialog() ?? false)
                {
                    // Evaluated lazily, so paths resolve while WriteAllLines runs inside the try;
                    // null items and items whose path query fails are dropped, leaving one full
                    // path per line.
                    IEnumerable<string> paths = _selected.Select(item =>
                    {
                        string p = null, n = null;
                        return item?.QueryPath(out p, out n) != true
                            ? ""
                            : Path.Combine(p, n);
                    }).Where(path => !string.IsNullOrWhiteSpace(path));

                    // WriteAllLines replaces the content of an existing file.
                    File.WriteAllLines(SaveFileDialog.FileName, paths);
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.UI, "Cannot export list: " + ex.Message);
            }
        }, () => _selected.Take(2).Count() > 1);

        /// <summary>
        /// Captures the selection passed in with the context menu, then re-evaluates each entry's
        /// CanExecute, since those checks depend on how many items are selected.
        /// </summary>
        public ICommand OpenContextMenu => GetCommand<object>("OpenContextMenu", (object obj) =>
        {
            _selected = ToSelectedItemList(obj);
            Menu?.ForEach(m => m?.Command?.UpdateCommand());
        });

        /// <summary>
        /// Runs the action with the folder and name of the first selected item; nothing happens
        /// when nothing is selected or the path query fails.
        /// </summary>
        private void ExecuteSingleItemCommand(Action<string, string> pathCommand)
        {
            string p = null, n = null;
            if (_selected.FirstOrDefault()?.QueryPath(out p, out n) == true)
            {
                pathCommand.Invoke(p, n);
            }
        }

        /// <summary>
        /// Take(2) tells one item from many without enumerating the whole selection.
        /// </summary>
        private bool SingleItemSelected() => _selected.Take(2).Count() == 1;

        /// <summary>
        /// Anything that is not an IEnumerable&lt;object&gt; gives an empty selection; because Cast
        /// is lazy, an element that is not a FileSearchItem throws only when enumerated.
        /// </summary>
        private IEnumerable<FileSearchItem> ToSelectedItemList(object selectedItems)
        {
            return (selectedItems as IEnumerable<object>)?.Cast<FileSearchItem>() ?? Enumerable.Empty<FileSearchItem>();
        }

    }
}
