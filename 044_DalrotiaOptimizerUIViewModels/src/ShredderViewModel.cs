// The file shredder page's view model (the page the disk tools' ShredderCommand opens), declared nowhere in
// the Optimizer; after its SystemSpeedup twin (140's ShredderViewModel): the files to shred and the deletion method,
// the run itself through the host's file shredder (025's IFileShredderServiceClient proxy), its progress and result.
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.ViewModels.ViewModels.Tools;
using Microsoft.Practices.Unity;
using Localization = Dalrotia.Optimizer.UI.Resources.Text.Localization;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    /// <summary>
    /// Unity resolves this view model and injects the three services below; the run then goes from
    /// ShredCommand to the service, and the service's progress and finish events feed back into the
    /// bound properties.
    /// </summary>
    public class ShredderViewModel : ViewModel2
    {
        /// <summary>
        /// Backing field of FileShredderService; the handlers attached in its setter write this
        /// view model's progress, result and path list.
        /// </summary>
        private IFileShredderServiceClient _fileShredderService;

        /// <summary>
        /// DeletionMethodCollection is static and shared by every instance, so it is filled only
        /// while empty, and entries already there are neither doubled nor replaced.
        /// </summary>
        static ShredderViewModel()
        {
            // The method list the page offers: every method that has a name (DeletionMethodEntry's texts).
            if (DeletionMethodEntry.DeletionMethodCollection.Count == 0)
                foreach (var method in new[]
                {
                    ShredderMethods.Basic_Random, ShredderMethods.KAFS_5020, ShredderMethods.US_DoD_522022_M_E, ShredderMethods.NAVSO_P_5239_26_MFM,
                    ShredderMethods.NAVSO_P_5239_26_RLL, ShredderMethods.Russian_GOST_P50739_95, ShredderMethods.German_VSITR, ShredderMethods.Schneier,
                    ShredderMethods.US_DoD_522022_M_ECE, ShredderMethods.DoD_E_85504, ShredderMethods.Gutmann
                })
                    DeletionMethodEntry.DeletionMethodCollection.Add(new DeletionMethodEntry(method));
        }

        /// <summary>
        /// Resolved from the container on every read, so the page always binds to the registered
        /// Localization instance.
        /// </summary>
        public object Texts => Container.Resolve<Localization>();

        [Dependency]
        public IOpenFileDialog OpenFileDialog { private get; set; }

        [Dependency]
        public IFolderBrowserDialog BrowserDialogService { private get; set; }

        [Dependency]
        public IFileShredderServiceClient FileShredderService
        {
            get { return _fileShredderService; }
            // Unity calls this setter when it builds the view model, so both handlers are attached
            // as soon as the proxy is injected and before any command can run.
            set
            {
                _fileShredderService = value;
                _fileShredderService.OnProgress += (sender, e) =>
                {
                    // Percent of bytes done: with TotalFileSizes 200 and RemainingData 50, 100 *
                    // (200 - 50) / 200 gives 75; a total of 0 gives 0 instead of dividing by zero.
                    Progress = e.TotalFileSizes > 0 ? 100.0 * (e.TotalFileSizes - e.RemainingData) / e.TotalFileSizes : 0;
                    CurrentFileName = e.CurrentFileName;
                    Update("Progress"); Update("CurrentFileName");
                };
                _fileShredderService.OnFinished += (sender, e) =>
                {
                    // The paths left over (failed or cancelled) stay in the list, so they can be shredded again.
                    var left = e == null ? FileNames.ToList() : (e.RemainingPaths ?? new System.Collections.Generic.List<string>()).Concat(e.ErrorPaths?.Select(p => p.path) ?? Enumerable.Empty<string>()).ToList();
                    // FileNames is bound to the page, so it is rebuilt through the dispatcher; a
                    // null result keeps every listed path, otherwise remaining and failed paths
                    // are joined and Distinct lists a path reported in both only once.
                    Container.Resolve<System.Windows.Threading.Dispatcher>().BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Action)(() =>
                    {
                        FileNames.Clear();
                        foreach (var path in left.Distinct()) FileNames.Add(path);
                        ShredCommand.UpdateCommand();
                    }));
                    // A null result or null deleted list counts as 0 shredded; Progress goes to
                    // 100 even when paths are left, and InProgress false turns the add and shred
                    // commands back on and Cancel off.
                    ShreddedCount = e?.DeletedFilesAndFolders?.Count ?? 0;
                    InProgress = false;
                    Progress = 100;
                    Update("ShreddedCount"); Update("InProgress"); Update("Progress");
                };
            }
        }

        /// <summary>The files and folders to shred (full paths).</summary>
        public ObservableCollection<string> FileNames { get; } = new ObservableCollection<string>();

        public ObservableCollection<DeletionMethodEntry> DeletionMethods => DeletionMethodEntry.DeletionMethodCollection;

        /// <summary>
        /// Instance initializers run after the static constructor, so the Basic_Random entry has
        /// already been added when Get looks it up.
        /// </summary>
        public DeletionMethodEntry SelectedMethod { get; set; } = DeletionMethodEntry.Get(ShredderMethods.Basic_Random);

        public bool InProgress { get; private set; }

        public double Progress { get; private set; }

        public string CurrentFileName { get; private set; }

        public int ShreddedCount { get; private set; }

        public ICommand FileCommand => GetCommand("FileCommand", () =>
        {
            // Several files may be picked at once; Add drops empty names and duplicates.
            OpenFileDialog.Multiselect = true;
            if (OpenFileDialog.ShowDialog() == true)
                Add(OpenFileDialog.FileNames);
        }, () => !InProgress);

        public ICommand FolderCommand => GetCommand("FolderCommand", () =>
        {
            if (BrowserDialogService.ShowDialog() == true)
                Add(new[] { BrowserDialogService.SelectedPath });
        }, () => !InProgress);

        /// <summary>
        /// Removes by string equality; a path that is not listed leaves the collection as it is.
        /// </summary>
        public ICommand RemoveCommand => GetCommand<string>("RemoveCommand", path => FileNames.Remove(path));

        /// <summary>Has the host shred the listed paths with the chosen method.</summary>
        public ICommand ShredCommand => GetCommand("ShredCommand", () =>
        {
            // A null SelectedMethod falls back to the first method; the static constructor leaves
            // DeletionMethods non-empty, so First has an entry. The paths are copied with ToList,
            // so later edits of FileNames don't reach this request.
            var response = FileShredderService.Shred(new FileShredderArgs(FileNames.ToList(), (SelectedMethod ?? DeletionMethods.First()).Method));
            // Only an InProgress answer marks the run as started; any other response leaves the
            // page editable and Cancel disabled.
            InProgress = response.Response == EResponse.InProgress;
            Progress = 0;
            Update("InProgress"); Update("Progress");
            ShredCommand.UpdateCommand();
        }, () => !InProgress && FileNames.Count > 0);

        /// <summary>
        /// Enabled only while InProgress is true, that is between an accepted Shred and the finish
        /// event.
        /// </summary>
        public ICommand CancelCommand => GetCommand("CancelCommand", () => FileShredderService.Cancel(), () => InProgress);

        private void Add(System.Collections.Generic.IEnumerable<string> paths)
        {
            // Null or empty entries are skipped and each path is made absolute with GetFullPath,
            // so a relative and an absolute form of one path end up listed once; a path
            // GetFullPath rejects throws out of the loop.
            foreach (var path in paths.Where(p => !string.IsNullOrEmpty(p)).Select(System.IO.Path.GetFullPath))
                if (!FileNames.Contains(path))
                    FileNames.Add(path);
            // Adding paths can make the list non-empty, which is ShredCommand's second condition,
            // so its CanExecute is re-evaluated.
            ShredCommand.UpdateCommand();
        }
    }
}
