// The file shredder's choose page (FileShredderMainViewModel's first page, "FileShredderChoose"), which no
// SystemSpeedup file declares; in the shape of PrivacyPal's (059), over SystemSpeedup's file shredder service (127's
// proxy of 095's host service). It collects files and folders, holds the deletion method (saved in the Tools settings),
// asks for confirmation (ShowAccept), then starts the shred and shows FileShredderProgress.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Tools
{
    /// <summary>
    /// Holds the paths to shred, the deletion method and the confirmation state. OnContainerSet
    /// must run first, because the commands use InputItems, AcceptCheckBoxes, MenuCommands and the
    /// progress page it sets up.
    /// </summary>
    public class FileShredderChooseViewModel : FileShredderBaseViewModel, IViewModelEvents
    {
        /// <summary>
        /// Resolved once in OnContainerSet; its handlers receive the service's events during a
        /// shred.
        /// </summary>
        private FileShredderProgressViewModel _progressViewModel;
        /// <summary>
        /// Built on first read of DeletionMethodCollection and reused afterwards.
        /// </summary>
        private List<DeletionMethodEntry> _deletionMethods;
        private DeletionMethodEntry _selectedDeletionItem;
        /// <summary>
        /// Kept true exactly while InputItems is not empty, by the collection handler,
        /// RemoveItemCommand and Clear.
        /// </summary>
        private bool _shredActive;

        [Dependency]
        public IMessageBox MessageBox { get; set; }

        [Dependency]
        public IOpenFileDialog OpenFileDialog { get; set; }

        [Dependency]
        public IFolderBrowserDialog FolderBrowserDialog { get; set; }

        [Dependency]
        public IFileShredderServiceClient FileShredderService { get; set; }

        [Dependency]
        public ISettingsServiceClient SettingsService { get; set; }

        public object Texts => Container.Resolve<Localization>();

        public ObservableCollection<InputItem> InputItems { get; private set; }

        /// <summary>The methods, one entry each (several enum names stand for one method).</summary>
        public IEnumerable<DeletionMethodEntry> DeletionMethodCollection =>
            _deletionMethods ?? (_deletionMethods = DeletionMethodEntry.DeletionMethodCollection.GroupBy(e => e.Method).Select(g => g.First()).ToList());

        public DeletionMethodEntry SelectedDeletionItem
        {
            get { return _selectedDeletionItem; }
            set
            {
                // A null or unchanged selection returns early, so selecting the same method again
                // writes nothing to the settings.
                if (value == null || value == _selectedDeletionItem) return;
                _selectedDeletionItem = value;
                // The method is stored as the decimal text of its enum value, the form ReadMethod
                // parses.
                SettingsService.SetValue(new SettingsSetArgs { Section = "Tools", Key = "FileShredderAlgorithm", Value = ((int)value.Method).ToString() });
                // The last military method is kept apart, so Basic and back to Military restores it.
                if (value.Mode == SafetyMode.Military)
                    SettingsService.SetValue(new SettingsSetArgs { Section = "Tools", Key = "FileShredderLastMilitary", Value = ((int)value.Method).ToString() });
                Update(nameof(SelectedDeletionItem)); Update(nameof(MilitaryActive)); Update(nameof(BasicActive));
            }
        }

        /// <summary>
        /// Both this and BasicActive are false while no method is selected.
        /// </summary>
        public bool MilitaryActive => _selectedDeletionItem?.Mode == SafetyMode.Military;

        public bool BasicActive => _selectedDeletionItem?.Mode == SafetyMode.Basic;

        public bool ShredActive
        {
            get { return _shredActive; }
            set { _shredActive = value; Update(nameof(ShredActive)); }
        }

        public bool ShowAccept { get; private set; }

        /// <summary>
        /// A plain property with no change notice; it is read only when the shred arguments are
        /// built.
        /// </summary>
        public bool DeleteHiddenSystem { get; set; }

        public CheckboxInfo[] AcceptCheckBoxes { get; private set; }

        public List<ICommand> MenuCommands { get; private set; }

        public ICommand AddFileCommand => GetCommand("AddFileCommand", () => AddFilesOrFolder(false));

        public ICommand AddDirectoryCommand => GetCommand("AddDirectoryCommand", () => AddFilesOrFolder(true));

        /// <summary>
        /// The item to remove arrives as the command parameter.
        /// </summary>
        public ICommand RemoveItemCommand => GetCommand<InputItem>("RemoveItemCommand", item =>
        {
            InputItems.Remove(item);
            ShredActive = InputItems.Count > 0;
        });

        public ICommand RemoveAllCommand => GetCommand("RemoveAllCommand", Clear);

        /// <summary>Checks the paths, then asks for confirmation.</summary>
        public ICommand ShowShredWarningPageCommand => GetCommand("ShowShredWarningPageCommand", () =>
        {
            if (!ValidateShredderInput()) return;
            // Both confirmation boxes are unchecked each time the warning opens, so the SSD
            // choices of an earlier shred never carry over.
            foreach (var checkbox in AcceptCheckBoxes) { checkbox.Value = false; checkbox.Update("Value"); }
            SetShowAccept(true);
        });

        public ICommand BackToChooseViewCommand => GetCommand("BackToChooseViewCommand", () => SetShowAccept(false));

        public ICommand ShredCommand => GetCommand("ShredCommand", Shred);

        public ICommand BackCommand => GetCommand("BackCommand", Exit);

        public ICommand MilitaryActiveCommand => GetCommand("MilitaryActiveCommand", () => ToggleMode(SafetyMode.Military));

        public ICommand BasicActiveCommand => GetCommand("BasicActiveCommand", () => ToggleMode(SafetyMode.Basic));

        /// <summary>
        /// The collection is created and its handler attached before anything can add to it. The
        /// progress page is resolved by name with a direct cast, which throws if the registered
        /// object is another type.
        /// </summary>
        protected override void OnContainerSet()
        {
            base.OnContainerSet();
            InputItems = new ObservableCollection<InputItem>();
            InputItems.CollectionChanged += InputItems_CollectionChanged;
            AcceptCheckBoxes = new[]
            {
                new CheckboxInfo { Id = "ShredSSD", Title = Localization.FileShredderAcceptShredSSD, Description = Localization.FileShredderAcceptShredSSDDescription },
                new CheckboxInfo { Id = "TrimSSD", Title = Localization.FileShredderAcceptTrimSSD, Description = Localization.FileShredderAcceptTrimSSDDescription },
            };
            // The item menu reuses the page's own command instances.
            MenuCommands = new List<ICommand> { RemoveAllCommand, RemoveItemCommand, AddFileCommand, AddDirectoryCommand };
            _progressViewModel = (FileShredderProgressViewModel)Container.Resolve<object>(nameof(FileShredderProgressViewModel));
            // The field is set directly, bypassing the setter, so loading the saved method does
            // not write it back to the settings.
            _selectedDeletionItem = DeletionMethodEntry.Get(ReadMethod("FileShredderAlgorithm", Defaults.FileShredderAlgorithm));
        }

        public bool OnShowView()
        {
            // Every show starts on the choose view, never on the confirmation.
            SetShowAccept(false);
            return true;
        }

        public void OnHideView() { }

        /// <summary>The progress page listens to the service before the shred starts, so no event is missed.</summary>
        private void Shred()
        {
            // This must run while InputItems still holds the paths, because the progress page's
            // description is the first path; Clear comes later.
            PrepareProgressViewModel();
            FileShredderService.OnStarted += _progressViewModel.FileShredderService_Started;
            FileShredderService.OnProgress += _progressViewModel.FileShredderService_Progress;
            FileShredderService.OnFinished += _progressViewModel.FileShredderService_Finished;
            // ShredSSD and TrimSSD are read by index, so they depend on the order of
            // AcceptCheckBoxes in OnContainerSet.
            var args = new FileShredderArgs
            {
                DeleteHiddenSystem = DeleteHiddenSystem,
                ShredSSD = AcceptCheckBoxes[0].Value,
                TrimSSD = AcceptCheckBoxes[1].Value,
                FileNames = InputItems.Select(i => i.Path).ToList(),
                DeletionMethod = SelectedDeletionItem.Method,
                SessionId = (uint)System.Diagnostics.Process.GetCurrentProcess().SessionId
            };
            // FileNames was copied with ToList, so clearing the list here leaves the arguments
            // whole.
            Clear();
            SetShowAccept(false);
            // The proxy raises OnStarted, then polls the host on a task until the shred ends.
            FileShredderService.Shred(args);
        }

        private void PrepareProgressViewModel()
        {
            _progressViewModel.ShredderDescriptionText = InputItems.Select(i => i.Path).FirstOrDefault();
            _progressViewModel.Action = Localization.FileShredderShreddingAction;
            _progressViewModel.ActionCompleted = Localization.FileShredderShredded;
            _progressViewModel.ActionFailed = Localization.FileShredderFailedShred;
            _progressViewModel.ProgressText = string.Empty;
            _progressViewModel.ProgressText2 = string.Empty;
            _progressViewModel.Progress = 0.00001;
            _progressViewModel.InProgress = true;
            ShowPage("FileShredderProgress");
        }

        private bool ValidateShredderInput()
        {
            var validations = new List<string>();
            // An empty list gives one message; each path that is neither a directory nor a file
            // gives one more.
            if (InputItems.Count == 0)
                validations.Add(Localization.FileShredderValidationError);
            validations.AddRange(InputItems.Where(i => !System.IO.Directory.Exists(i.Path) && !System.IO.File.Exists(i.Path))
                .Select(i => string.Format(Localization.FileShredderErrorMessage, i.Path)));
            if (validations.Count == 0)
                return true;
            // At most 10 messages are shown, then "...".
            var text = string.Join("\r\n", validations.Take(10)) + (validations.Count > 10 ? "\r\n..." : "");
            // With 12 messages, the first 10 are shown followed by "...".
            MessageBox.Show(text, MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }

        private void AddFilesOrFolder(bool folders)
        {
            IEnumerable<string> fileNames;
            if (folders)
            {
                // ShowDialog returns bool?, so false and null both mean cancel.
                if (FolderBrowserDialog.ShowDialog() != true) return;
                fileNames = new[] { FolderBrowserDialog.SelectedPath };
            }
            else
            {
                // Multiselect is set before every open, so several files can be picked at once.
                OpenFileDialog.Multiselect = true;
                if (OpenFileDialog.ShowDialog() != true) return;
                fileNames = OpenFileDialog.FileNames;
            }
            // Blank paths and paths already listed are skipped, compared case-insensitively. The
            // filter runs lazily while items are added, so a path repeated within one selection is
            // also added only once.
            foreach (var f in fileNames.Where(f => !string.IsNullOrWhiteSpace(f) && !InputItems.Contains(f)))
                InputItems.Add(new InputItem(f, MenuCommands, Texts));
        }

        private void ToggleMode(SafetyMode mode)
        {
            // Clicking the active mode does nothing, so clicking Military never replaces the
            // military method already chosen.
            if (_selectedDeletionItem?.Mode == mode) return;
            // Military restores the last military method saved. Basic takes the first basic entry;
            // if there is none, the result is null and the setter ignores it.
            SelectedDeletionItem = mode == SafetyMode.Military
                ? DeletionMethodEntry.Get(ReadMethod("FileShredderLastMilitary", Defaults.FileShredderLastMilitary))
                : DeletionMethodCollection.FirstOrDefault(e => e.Mode == mode);
        }

        /// <summary>
        /// int.Parse throws FormatException if the stored text is not a number; the cast does not
        /// check that the value names a method.
        /// </summary>
        private ShredderMethods ReadMethod(string key, string defaultValue) =>
            (ShredderMethods)int.Parse(SettingsService.GetValue(new SettingsGetArgs { Section = "Tools", Key = key, Default = defaultValue }).Value);

        private void SetShowAccept(bool show)
        {
            ShowAccept = show;
            Update(nameof(ShowAccept));
        }

        private void Clear()
        {
            InputItems.Clear();
            ShredActive = false;
        }

        /// <summary>Items added from elsewhere (a drop on the list, the progress page's paths left) get the menu and texts.</summary>
        private void InputItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // On a Reset, such as Clear, NewItems is null and no item is touched; OfType skips
            // anything that is not an InputItem.
            foreach (var item in e.NewItems?.OfType<InputItem>() ?? Enumerable.Empty<InputItem>())
            {
                item.MenuCommands = MenuCommands;
                item.Texts = Texts;
            }
            // Recomputed after every change, Clear included.
            ShredActive = InputItems.Count > 0;
        }
    }

    /// <summary>The progress page hands back the paths left (strings) to the choose page's items.</summary>
    public static class InputItemCollectionExtensions
    {
        /// <summary>
        /// Paths are compared ordinally, ignoring case.
        /// </summary>
        public static bool Contains(this ICollection<InputItem> items, string path) =>
            items.Any(i => string.Equals(i.Path, path, System.StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// The item gets no menu or texts; when the collection is the page's InputItems, the
        /// CollectionChanged handler fills both in.
        /// </summary>
        public static void Add(this ICollection<InputItem> items, string path) => items.Add(new InputItem(path, null, null));
    }
}

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// The args are discarded; the call is forwarded to the service's parameterless Cancel.
    /// </summary>
    public static class FileShredderServiceClientExtensions
    {
        /// <summary>The progress page cancels with the user's answer; the host's cancel takes none and keeps what it has shredded.</summary>
        public static DefaultResponse Cancel(this IFileShredderServiceClient service, FileCancelArgs args) => service.Cancel();
    }
}
