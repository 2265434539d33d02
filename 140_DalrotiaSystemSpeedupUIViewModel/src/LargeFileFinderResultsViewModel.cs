/*
 * Backs the results page of a large-file scan. OnShowView queries the scan service once, wraps
 * each result as a LargeFile and builds per-type size totals with an all-types entry first. The
 * files are shown through a filtered ICollectionView that the type selector and the text filter
 * refresh. Commands start a clean of the checked files, go back to folder selection, open a file's
 * folder, or add a file or folder to the file-system exclusion list and drop the matching rows.
 * Clean and Back set _largeFiles to null so the next OnShowView queries again, and grid columns
 * are rebuilt on the dispatcher, scaled to the list width.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Core.Services.Interface.Exceptions;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.Styles.Standard;
using Dalrotia.SystemSpeedup.UI.ViewModels.Utilities;
using Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
  /// <summary>
  /// LargeFileFinderResultsViewModel
  /// </summary>
  /// <seealso cref="ViewModel2"/>
  /// <seealso cref="IViewModelEvents"/>
  public class LargeFileFinderResultsViewModel
    : ViewModel2, IViewModelEvents
  {
    /// <summary>
    /// The cast of -1 marks the all-types entry, and Contains relies on it not being a defined
    /// KnownFileTypes member so that every file passes the type test.
    /// </summary>
    private const KnownFileTypes AllFileTypes = (KnownFileTypes)(-1);

    /// <summary>
    /// Set in OnShowView; the column-resize command and UpdateResultsUI marshal through it, so they
    /// need the view to have been shown first.
    /// </summary>
    private Dispatcher _dispatcher;
    private FileType _selectedFileType;
    /// <summary>
    /// Backing list of the LargeFiles view; null means nothing is loaded and makes OnShowView query
    /// the service again.
    /// </summary>
    private List<LargeFile> _largeFiles;
    private LargeFile _selectedItem;
    /// <summary>
    /// True when the scan query did not return Ok; it switches the Title and SubTitle texts.
    /// </summary>
    private bool _someError;
    private string _filter;

    public ICommand CleanCommand
    {
      get
      {
        return GetCommand(nameof(CleanCommand), () =>
        {
          // Without the large-file-finder license the upgrade prompt is shown instead of cleaning.
          if (ShowProBadge)
          {
            ProBadgeCommand?.Execute(null);
            return;
          }
          // The parent is switched to the clean page before the clean is started.
          LargeFileFinderMainViewModel parent = Container.Resolve<object>("LargeFileFinderMainViewModel") as LargeFileFinderMainViewModel;
          parent?.SetActivePage("LargeFileFinderClean");

          // Only the ids of checked files are sent to the service.
          LargeFileFinderService.StartClean(new LargeFileFinderStartCleanArgs
          {
            SelectedFileIds = _largeFiles.Where(d => d.IsChecked).Select(f => f.FileId).ToList()
          });
          Dictionary<MixpanelEventKey, string> mixPanelParams = new Dictionary<MixpanelEventKey, string>
          {
            { MixpanelEventKey.Action, "large file finder clean click" }
          };
          MixpanelService.SendEvent(new MixpanelSendEventArgs(MixpanelEventName.LargeFileFinderAction, mixPanelParams));
          _largeFiles = null;
        }, () => _largeFiles != null && _largeFiles.Any(f => f.IsChecked));
      }
    }

    public ICommand BackCommand
    {
      get
      {
        return GetCommand(nameof(BackCommand), () =>
        {
          LargeFileFinderMainViewModel parent = Container.Resolve<object>("LargeFileFinderMainViewModel") as LargeFileFinderMainViewModel;
          parent?.SetActivePage("LargeFileFinderFolderSelection");
          _largeFiles = null;
        });
      }
    }

    public ICommand ProBadgeCommand
    {
      get
      {
        return GetCommand(nameof(ProBadgeCommand), () => Messenger.Default.Send(new ShowUpgradeNowMessage
        {
          Origin = ShowUpgradeNowMessageOrigin.LargeFileFinder,
          OriginDetail = ShowUpgradeNowMessageOriginDetail.ButtonProBadge
        }));
      }
    }

    public ICommand CheckCommand
    {
      get
      {
        // Checkbox toggles call this so the SelectedSize total and the Clean button follow the new
        // IsChecked state.
        return GetCommand<object>(nameof(CheckCommand), obj =>
        {
          Update(nameof(SelectedSize));
          UpdateCommand(nameof(CleanCommand));
        });
      }
    }

    public ICommand AddFileToExclusions
    {
      get
      {
        return GetCommand(nameof(AddFileToExclusions), () =>
        {
          if (SelectedItem == null)
          {
            return;
          }

          // The path is read before the list changes.
          string filePath = SelectedItem.DisplayPath;
          UpdateResultsUI();
          AddToExclusions(new List<string> { filePath });
          UpdateResultsList(new List<string> { filePath });
        });
      }
    }

    public ICommand AddFolderToExclusions
    {
      get
      {
        return GetCommand(nameof(AddFolderToExclusions), () =>
        {
          if (SelectedItem == null)
            return;

          // Uses the parent folder of the selected file; UpdateResultsList then removes every row
          // whose path contains that folder string, not just the selected file.
          string directoryName = Path.GetDirectoryName(SelectedItem.DisplayPath);
          AddToExclusions(new List<string> { directoryName });
          UpdateResultsList(new List<string> { directoryName });
        });
      }
    }

    public ICommand OpenLocation
    {
      get
      {
        return GetCommand(nameof(OpenLocation), () =>
        {
          if (ShowProBadge)
          {
            ProBadgeCommand?.Execute(null);
            return;
          }

          if (SelectedItem == null)
          {
            return;
          }

          string directoryName = Path.GetDirectoryName(SelectedItem.DisplayPath);
          string file = SelectedItem.FileName;

          // OpenInExplorer gets the folder and the file name; a false return shows an error
          // dialog.
          if (!FileHelper.OpenInExplorer(directoryName, file))
            FileHelper.ShowCannotNavigateToLocationError(MessageBox);
        });

      }
    }

    public ICommand OnSizeChangedCommand
    {
      get
      {
        return GetCommand(nameof(OnSizeChangedCommand), () =>
        {
          // Rebuilds the columns synchronously on the UI dispatcher with the current width; false
          // keeps the existing sortable headers and their sort state.
          this._dispatcher.Invoke((Action)(() => this.InitializeOrUpdateColumns(false)));
        });
      }
    }
    public ICommand SortCommand
    {
      get
      {
        // The command parameter is the property name to sort by; a non-string parameter becomes
        // null and is ignored.
        return GetCommand<object>(nameof(SortCommand), (o => SortColumn(o as string)));
      }
    }

    [Dependency]
    public ILargeFileFinderServiceClient LargeFileFinderService { get; set; }

    [Dependency]
    public ILicenseServiceClient LicenseService { get; set; }

    [Dependency]
    public IMessageBox MessageBox { get; set; }

    [Dependency]
    public IExclusionListServiceClient ExclusionListService { get; set; }

    [Dependency]
    public IMixpanelServiceClient MixpanelService { get; set; }

    private FileSizeConverter _sizeConverter = new FileSizeConverter();

    /// <summary>
    /// The context menu runs these three commands, in this order.
    /// </summary>
    public LargeFileFinderResultsViewModel()
    {
      ContextMenuCommands = new List<ICommand> { OpenLocation, AddFileToExclusions, AddFolderToExclusions };
      ColumnCollection = new GridViewColumnCollection();
    }

    #region Properties

    /// <summary>
    /// Gets the texts.
    /// </summary>
    /// <value>
    /// The texts.
    /// </value>
    public object Texts => Container.Resolve<Localization>();

    public List<FileType> FileTypes { get; set; }

    /// <summary>
    /// The setter refreshes the view so Contains re-applies the type test; it raises no change
    /// notice, so OnShowView calls Update itself after setting it.
    /// </summary>
    public FileType SelectedFileType
    {
      get
      {
        return _selectedFileType;
      }
      set
      {
        _selectedFileType = value;
        LargeFiles?.Refresh();
      }
    }

    public ICollectionView LargeFiles { get; set; }

    public LargeFile SelectedItem
    {
      get { return _selectedItem; }
      set
      {
        // Notifies once with null and then with the new value, so bindings see a change even when
        // the same item is chosen again.
        _selectedItem = null;
        Update(nameof(SelectedItem));
        _selectedItem = value;
        HasSelectedItem = value != null;
        Update(nameof(HasSelectedItem));
        Update(nameof(SelectedItem));
      }
    }

    public bool HasSelectedItem { get; set; }

    /// <summary>
    /// Sum of the sizes of the checked files; needs _largeFiles to be loaded.
    /// </summary>
    public long SelectedSize
    {
      get
      {
        return _largeFiles.Where(d => d.IsChecked).Sum(d => d.Size);
      }
    }

    /// <summary>
    /// Indicates that there is anything to display on the results page
    /// </summary>
    public bool AnyResults
    {
      get { return _largeFiles != null && _largeFiles.Any(); }
    }

    /// <summary>
    /// Returns string with the total size of the found files
    /// </summary>
    public string Title
    {
      get
      {
        // With no files and no error the "no files found" text is used; otherwise the total of all
        // files is formatted, for example files of 1, 2 and 3 GB give a 6 GB title.
        if (!AnyResults && !_someError) // No space could be freed
          return Localization.FindResultNoFilesFound;

        var converter = new FileSizeConverter();
        long freeSpace = _largeFiles.Sum(d => d.Size);
        return string.Format(Localization.LargeFileFinderResultsTitle,
            converter.Convert(freeSpace, typeof(string), null, null));
      }
    }

    /// <summary>
    /// Text description for the title
    /// </summary>
    public string SubTitle
    {
      get
      {
        if (!_someError)
          return Localization.DuplicateFinderResultsDesc;
        return Localization.FileToolsFileSystemError;
      }
    }

    /// <summary>
    /// Asks the license service on every read; any availability other than Available shows the
    /// badge.
    /// </summary>
    public bool ShowProBadge
    {
      get
      {
        var feature = LicenseService.GetFeature(new LicenseFeatureArgs { Feature = LicenseFeature.LargeFileFinder });
        return feature.Available != LicenseFeatureAvailable.Available;
      }
    }

    public List<ICommand> ContextMenuCommands { get; set; }

    public ObservableCollection<GridViewColumn> ColumnCollection { get; set; }

    public List<SortableHeader> SortableHeaders { get; set; }

    public string Filter
    {
      get => _filter;
      set
      {
        // Unchanged values return early so the view is not refreshed for nothing.
        if (_filter == value)
          return;

        _filter = value;
        Update(nameof(Filter));
        LargeFiles?.Refresh();
      }
    }

    #endregion

    #region IViewModelEvents

    public bool OnShowView()
    {
      // Already-loaded results are kept when the view is shown again.
      if (_largeFiles != null)
        return true;

      _largeFiles = new List<LargeFile>();

      var liferesponse = LargeFileFinderService.QueryScanResult();
      // A non-Ok response only sets the error flag; any files it still returns are loaded.
      _someError = liferesponse.Response != EResponse.Ok;
      var lifers = liferesponse.LargeFiles;

      if (lifers != null)
        foreach (var i in lifers)
          _largeFiles.Add(new LargeFile(i));


      // The first entry totals all files under AllFileTypes; one entry per type follows, largest
      // total first. For example, videos of 5 GB and images of 2 GB give All 7, Video 5, Image 2.
      FileTypes = new List<FileType> { new FileType { Size = _largeFiles.Sum(file => file.Size), Type = AllFileTypes } };
      FileTypes.AddRange(_largeFiles.GroupBy(f => f.Type)
                        .OrderByDescending(g => g.Sum(f => f.Size))
                        .Select(g => new FileType { Size = g.Sum(@file => file.Size), Type = g.First().Type })
                        .ToList());

      // The first entry is the all-types one, so the view starts unfiltered by type.
      SelectedFileType = FileTypes.FirstOrDefault();
      Update(nameof(SelectedFileType));

      // The filter is set on the default view of the list instance.
      LargeFiles = CollectionViewSource.GetDefaultView(_largeFiles);
      LargeFiles.Filter = Contains;

      _dispatcher = Container.Resolve<Dispatcher>();

      // True builds the Name and Size sortable headers before the columns.
      _dispatcher.Invoke((Action)(()=> InitializeOrUpdateColumns(true)));

      Update();
      // Clean's enabled state is re-tested because the list was replaced.
      UpdateCommand(nameof(CleanCommand));
      
      return true;
    }

    public void OnHideView()
    {
    }

    private bool Contains(object obj)
    {
      var file = (LargeFile)obj;
      bool fileType = false;
      // A selected type that is not a defined enum value, the all-types entry, passes every file.
      if (!Enum.IsDefined(typeof(KnownFileTypes), SelectedFileType.Type))
      {
        fileType = true;
      }
      else
      {
        fileType = file.Type == SelectedFileType?.Type;
      }

      // A file passes when the filter is empty, when its name contains the filter by a
      // culture-aware case-insensitive match, or, under a UI culture other than en-US, by an
      // ordinal case-insensitive match.
      bool filter2 = string.IsNullOrEmpty(Filter) || CultureInfo.CurrentUICulture.CompareInfo.IndexOf(file.FileName, Filter, CompareOptions.IgnoreCase) >= 0
            || (CultureInfo.CurrentUICulture.IetfLanguageTag != "en-US" && file.FileName.IndexOf(Filter, StringComparison.OrdinalIgnoreCase) >= 0);

      return fileType && filter2;
    }

    #endregion

    #region Private Methods

    private void AddToExclusions(List<string> toAdd)
    {
      // Reads the current list, appends only paths not already in it, then writes the whole list
      // back.
      var exclusions = ExclusionListService.GetList(new GetExclusionListRequest { ExclusionType = ExclusionType.SystemCleanFileSystem })?.List;
      foreach (var add in toAdd)
        if (!exclusions.Contains(add))
          exclusions.Add(add);

      ExclusionListService.SetList(new SetExclusionListRequest { List = exclusions });
    }

    private void UpdateResultsUI()
    {
      _dispatcher.Invoke((Action)(() =>
      {
        LargeFiles?.Refresh();
        // Each type total is recomputed from the remaining files; the all-types entry matches no
        // file and comes out 0 here, so the next line overwrites it with the sum of all files.
        FileTypes.ForEach(t => t.Size = _largeFiles.FindAll(df => df.Type == t.Type).Sum(d => d.Size));
        FileTypes[0].Size = _largeFiles.Sum(file => file.Size);

        Update();
        UpdateCommand(nameof(CleanCommand));
      }));
    }

    private void UpdateResultsList(List<string> newRemoves)
    {
      // find all the children that need to be removed
      List<LargeFile> toBeRemoved = new List<LargeFile>();

      foreach (var remove in newRemoves)
      {
        foreach (var child in _largeFiles)
        {
          // Substring match on the display path, so a folder path removes every file beneath it.
          if (child.DisplayPath.Contains(remove))
          {
            toBeRemoved.Add(child);
          }
        }
      }

      // Removal happens after the scan because removing from _largeFiles while enumerating it
      // would throw.
      foreach (var remove in toBeRemoved)
      {
        _largeFiles.Remove(remove);
      }

      UpdateResultsUI();
    }

    private void InitializeOrUpdateColumns(bool initSortableHeaders)
    {
      if (ColumnCollection == null)
        ColumnCollection = new GridViewColumnCollection();
      else
        ColumnCollection.Clear();

      var mainWindow = Application.Current.MainWindow;
      var target = (mainWindow != null
          ? LogicalTreeHelper.FindLogicalNode(mainWindow, "LargeFileItems")
          : null) as FrameworkElement;
      double width = 0;
      if (target != null)
        width = target.ActualWidth - 20;
      // Design widths of 820 and 160 add to 980 and are scaled to the list width less 20; for
      // example ActualWidth 510 gives ratio 0.5 and columns of 410 and 80. With no list found or
      // no positive width the ratio is 1.
      double ratio = width > 0 ? width / 980 : 1;

      if (initSortableHeaders)
      {
        SortableHeaders = new List<SortableHeader>
          {
            new SortableHeader {Text = Localization.Name, PropertyName = "FileName"},
            new SortableHeader {Text = Localization.Size, PropertyName = "Size"}
          };
      }

      // Without headers no columns are added, such as on a resize before the first init.
      if (SortableHeaders == null)
        return;

      ColumnCollection?.AddRange(new List<GridViewColumn>
          {
            new GridViewColumn
            {
              HeaderTemplate = (DataTemplate)Application.Current.FindResource("SearchHeader"),
              CellTemplate = (DataTemplate)Application.Current.FindResource("LargeFileTemplate"),
              Header = SortableHeaders[0],
              Width = 820 * ratio
            },
            new GridViewColumn
            {
              HeaderTemplate = (DataTemplate)Application.Current.FindResource("TextHeader"),
              CellTemplate = (DataTemplate)Application.Current.FindResource("SizeNoZeroTemplate"),
              Header = SortableHeaders[1],
              Width = 160 * ratio
            }
          });
    }

    private void SortColumn(string propertyName)
    {
      if (LargeFiles == null || propertyName == null)
        return;

      // Clicking the column that is already sorted flips its direction and its header's Ascending
      // flag.
      if (LargeFiles.SortDescriptions.Count > 0)
        if (LargeFiles.SortDescriptions[0].PropertyName == propertyName)
        {
          foreach (var sortableHeader in SortableHeaders)
          {
            if (sortableHeader.PropertyName == propertyName)
            {
              sortableHeader.Ascending = !sortableHeader.Ascending;
            }
          }

          var direction = LargeFiles.SortDescriptions[0].Direction == ListSortDirection.Ascending
              ? ListSortDirection.Descending
              : ListSortDirection.Ascending;

          LargeFiles.SortDescriptions.Clear();
          LargeFiles.SortDescriptions.Add(new SortDescription(propertyName, direction));
          return;
        }

      // Any other column, or no current sort, is sorted ascending.
      SortColumn(propertyName, ListSortDirection.Ascending);
    }

    private void SortColumn(string propertyName, ListSortDirection direction)
    {
      if (LargeFiles == null || propertyName == null)
        return;

      var isAscending = direction == ListSortDirection.Ascending;

      // Every header gets the same Ascending value, and only the matching one is marked sorted.
      foreach (var x in SortableHeaders)
        if (x.PropertyName == propertyName)
        {
          x.IsSorted = true;
          x.Ascending = isAscending;
        }
        else
        {
          x.IsSorted = false;
          x.Ascending = isAscending;
        }

      LargeFiles.SortDescriptions.Clear();
      LargeFiles.SortDescriptions.Add(new SortDescription(propertyName, direction));
    }

    /// <summary>
    /// A fixed blur radius of zero.
    /// </summary>
    public double BlurRadius => 0;

    #endregion
  }
}
