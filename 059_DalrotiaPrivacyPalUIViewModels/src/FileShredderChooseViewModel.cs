/*
 * Drives the page where the user picks files, folders and a deletion method and then starts
 * shredding. Paths go into InputItems through the add commands, and each accepted change of method
 * is written to settings, so the next OnContainerSet restores it. The warning command validates
 * the paths on a background task, then on the dispatcher locks page switching and shows the accept
 * panel. The shred command fills the progress view model, attaches it to the service's events,
 * sends the arguments and clears the list. OnContainerSet must run before any command or property
 * is used, since it creates the list, the checkboxes and the selection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Core.Service.FileShredder;
using Dalrotia.PrivacyPal.UI.Common;
using Dalrotia.PrivacyPal.UI.Resources.Text;
using Microsoft.Practices.Unity;
using DiskInfo = Dalrotia.Optimizer.Core.Common.Library.DiskInfo; // Optimizer's, in 026
using System.Windows.Threading;

namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    public class FileShredderChooseViewModel : FileShredderBaseViewModel
    {
        private FileShredderProgressViewModel _progressViewModel;

		/// <summary>
		/// Backing field for SelectedDeletionItem; OnContainerSet assigns it directly, which skips
		/// the setter's settings writes and change notices.
		/// </summary>
		public DeletionMethodEntry SelectedDelitionItem;

        public ICommand AddFileCommand
        {
            get
            {
                // False makes AddFilesOrFolder use the multi-select file dialog instead of the
                // folder browser.
                return GetCommand("AddFileCommand", new System.Action(() => { AddFilesOrFolder(false); }));
            }
        }

        public ICommand AddDirectoryCommand
        {
            get
            {
                return GetCommand("AddDirectoryCommand", new System.Action(() => { AddFilesOrFolder(true); }));
            }
        }

        public ICommand RemoveItemCommand
        {
            get
            {
                // Removes the item passed as the command parameter; when the list becomes empty
                // the shred button is turned off, and both remove commands are re-notified so
                // their bindings refresh.
                return GetCommand<InputItem>("RemoveItemCommand", (InputItem selected) =>
                {
                    InputItems.Remove(selected);
                    if (InputItems.Count == 0)
                    {
                        ShredActive = false;
                        Update(nameof(ShredActive));
                    }
                    Update(nameof(RemoveAllCommand));
                    Update(nameof(RemoveItemCommand));
                });
            }
        }

        public ICommand RemoveAllCommand
        {
            get
            {
                // The parameter is ignored; Clear empties the whole list and turns ShredActive
                // off.
                return GetCommand<InputItem>("RemoveAllCommand", (InputItem selected) => Clear());
            }
        }

        public ICommand ShredCommand
        {
            get
            {
                return GetCommand("ShredCommand", new System.Action(Shred));
            }
        }

        public ICommand ShowShredWarningPageCommand
        {
            get
            {
                return GetCommand("ShowShredWarningPageCommand", () =>
                {
                    // Validation touches the file system and disks, so it runs off the UI thread;
                    // if any path fails, the warnings are shown and the accept panel stays hidden.
                    TaskFactory.Start("StartCleanup", () =>
                    {
                        if (!ValidateShredderInput())
                        {
                            return;
                        }

                        // View-bound changes are raised on the UI dispatcher; page switching is
                        // disabled while the accept panel is shown, and BackToChooseViewCommand
                        // turns it back on and hides the panel.
                        var dispatcher = Container.Resolve<Dispatcher>();
                        dispatcher.Invoke(() =>
                        {
                            var mainViewModel = (MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel");
                            mainViewModel.SwitchingPagesIsEnabled = false;
                            ShowAccept = true;
                            Update(nameof(ShowAccept));
                        });
                    }, null);
                });
            }
        }

        public ICommand BackCommand
        {
            get
            {
                return GetCommand("BackCommand", new System.Action(Exit));
            }
        }

        public ICommand BackToChooseViewCommand
        {
            get
            {
                return GetCommand("BackToChooseViewCommand", (System.Action) (() =>
                {
                    var mainViewModel = (MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel");
                    mainViewModel.SwitchingPagesIsEnabled = true;
                    ShowAccept = false;
                    Update(nameof(ShowAccept));
                }));
            }
        }

        public ICommand MilitaryActiveCommand
        {
            get
            {
                return GetCommand("MilitaryActiveCommand", new System.Action(() => ToggleMode(SafetyMode.Military)));
            }
        }

        public ICommand BasicActiveCommand
        {
            get
            {
                return GetCommand("BasicActiveCommand", new System.Action(() => ToggleMode(SafetyMode.Basic)));
            }
        }

        public ICommand ProBadgeCommand
        {
            get
            {
                return GetCommand("ProBadgeCommand", (System.Action)
                (() => Messenger.Default.Send(new ShowUpgradeNowMessage { Origin = ShowUpgradeNowMessageOrigin.FileEncryptModulePro })));
            }
        }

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


        public IEnumerable<DeletionMethodEntry> DeletionMethodCollection
        {
            get { return DeletionMethodEntry.DeletionMethodCollection; }
        }

        public ObservableCollection<InputItem> InputItems { get; set; }

        public DeletionMethodEntry SelectedDeletionItem
        {
            get { return SelectedDelitionItem; }
            set
            {
                // Re-selecting the current entry does nothing, and a null value, which ToggleMode
                // can pass when no entry matches, is logged and rejected so the current selection
                // stays.
                if (value == SelectedDelitionItem) return;
                if (value == null)
                {
                    Log.Error(LogModule.PrivacyPal, "FileShredder: invalid DeletionItem");
                    return;
                }

                SelectedDelitionItem = value;
                // The algorithm is stored as the integer value of the enum, and OnContainerSet and
                // ToggleMode parse it back with Enum.Parse.
                SettingsService.SetValue(new SettingsSetArgs() { Section = "Tools", Key = "FileShredderAlgorithm", Value = ((int)SelectedDelitionItem.Method).ToString() });

                // The last military method is saved separately so that switching back from basic
                // in ToggleMode restores it.
                if (SelectedDelitionItem.Mode == SafetyMode.Military)
                {
                    SettingsService.SetValue(new SettingsSetArgs() { Section = "Tools", Key = "FileShredderLastMilitary", Value = ((int)SelectedDelitionItem.Method).ToString() });
                }

                Update(nameof(MilitaryActive));
                Update(nameof(BasicActive));
                Update(nameof(SelectedDeletionItem));
            }
        }

        /// <summary>
        /// Both read SelectedDelitionItem.Mode and so need an entry to be selected.
        /// </summary>
        public bool MilitaryActive
        {
            get { return SelectedDelitionItem.Mode == SafetyMode.Military; }
        }

        public bool BasicActive
        {
            get { return SelectedDelitionItem.Mode == SafetyMode.Basic; }
        }
	    
        private bool _shredActive;
        public bool ShredActive
        {
            get
            {
                return _shredActive;
            }
            // Raises the change notice on every assignment, even when the value is unchanged.
            set
            {
                _shredActive = value;
                Update(nameof(ShredActive));
            }
        }

	    public string MilitaryIcon
        {
            get { return "\ue034"; }
        }

	    public string BasicIcon
        {
            get { return "\ue059"; }
        }

	    public string AddFilesIcon
        {
            get { return "\ue035"; }
        }

	    public string AddFolderIcon
        {
            get { return "\ue036"; }
        }

	    public string RemoveAllIcon
        {
            get { return "\ue027"; }
        }

        /// <summary>
        /// ShowSSDOptions is recomputed by each successful validation; DeleteHiddenSystem goes
        /// straight into FileShredderArgs.
        /// </summary>
        public bool ShowSSDOptions { get; set; }
        public bool DeleteHiddenSystem { get; set; }
        public bool ShowAccept { get; set; }
        public List<ICommand> MenuCommands { get; private set; }

        public CheckboxInfo[] AcceptCheckBoxes { get; private set; }

        protected override void OnContainerSet()
        {
            base.OnContainerSet();

            // Subscribed before anything is added, so every item added later gets MenuCommands and
            // Texts from the handler.
            InputItems = new ObservableCollection<InputItem>();
            InputItems.CollectionChanged += InputItems_CollectionChanged;

            OpenFileDialog.KeepLastPath = true;
            FolderBrowserDialog.KeepLastPath = true;

            // Both options start unchecked and are unchecked again on each successful validation,
            // so a choice never carries over to the next shred.
            AcceptCheckBoxes = new[]
            {
                new CheckboxInfo {Id = "ShredSSD", Title = Localization.FileShredderAcceptShredSSD,Description = Localization.FileShredderAcceptShredSSDDescription, Value = false},
                new CheckboxInfo {Id = "TrimSSD", Title = Localization.FileShredderAcceptTrimSSD,Description = Localization.FileShredderAcceptTrimSSDDescription, Value = false},
            };

            ShowSSDOptions = false;
            DeleteHiddenSystem = false;
            ShowAccept = false;

            // The progress page's view model is resolved by its type name; Shred later fills it
            // and hooks it to the service.
            _progressViewModel = (FileShredderProgressViewModel) Container.Resolve<object>(typeof (FileShredderProgressViewModel).Name);

            // The saved value is an integer string, the default a member name; Enum.Parse reads both.
            var value = SettingsService.GetValue(new SettingsGetArgs {Section = "Tools", Key = "FileShredderAlgorithm", Default = Defaults.FileShredderAlgorithm});
            // A value that is neither a member name nor a number makes Enum.Parse throw; a number
            // outside the enum is accepted and then matches no entry.
            var sm = (ShredderMethods)System.Enum.Parse(typeof(ShredderMethods), value.Value);
            var methodFactory = DeletionMethodFactory.Methods;

            // Adds one entry per factory method to the static collection, in factory order, which
            // is also the order ToggleMode searches for the first basic method.
            foreach(var item in methodFactory)
                DeletionMethodEntry.DeletionMethodCollection.Add(new DeletionMethodEntry(item.ShredderMethod));

            // If no entry has the parsed method, Get returns null and nothing is selected.
            SelectedDelitionItem = DeletionMethodEntry.Get(sm);

            // Built after the selection; items added later receive this list through their
            // constructor and the CollectionChanged handler.
            MenuCommands = new List<ICommand>()
            {
                RemoveAllCommand,
                RemoveItemCommand,
                AddFileCommand,
                AddDirectoryCommand
            };
        }

        private void Shred()
        {
            // Filled and shown before the service starts, so the progress page already holds its
            // texts and starting state when the service's events begin.
            PrepareProgressViewModel();

            FileShredderService.OnStarted += _progressViewModel.FileShredderService_Started;
            FileShredderService.OnProgress += _progressViewModel.FileShredderService_Progress;
            FileShredderService.OnFinished += _progressViewModel.FileShredderService_Finished;

            // Each checkbox is found by Id, and the paths are copied into a new list, so clearing
            // InputItems right after does not change the request.
            var sf = new FileShredderArgs()
            {
                DeleteHiddenSystem = DeleteHiddenSystem,
                ShredSSD = AcceptCheckBoxes.FirstOrDefault(c => c.Id == "ShredSSD").Value,
                TrimSSD = AcceptCheckBoxes.FirstOrDefault(c => c.Id == "TrimSSD").Value,
                FileNames = InputItems.Select(f => f.Path).ToList(),
                DeletionMethod = SelectedDeletionItem.Method
            };

            FileShredderService.Shred(sf);
            // Once the request is sent, the list is emptied and the accept panel hidden, returning
            // the page to its empty state.
            Clear();

            ShowAccept = false;
            Update(nameof(ShowAccept));

        }

        private void PrepareProgressViewModel()
        {
            try
            {
                // The first path is shown as the description; with an empty list this indexer
                // throws, the catch logs it and ShowPage is skipped.
                _progressViewModel.ShredderDescriptionText = InputItems[0].Path;
                _progressViewModel.Action = Localization.FileShredderShreddingAction;
                _progressViewModel.ActionCompleted = Localization.FileShredderShredded;
                _progressViewModel.ActionFailed = Localization.FileShredderFailedShred;
                _progressViewModel.ProgressText = string.Empty;
                _progressViewModel.ProgressText2 = string.Empty;
                _progressViewModel.Progress = 0.00001;
                _progressViewModel.InProgress = true;

                ShowPage("FileShredderProgress");
            }
            catch (System.Exception ex)
            {
                Log.Error(LogModule.PrivacyPal, "FileShredder prepare progress error: " + ex.Message);
            }
        }

        private bool ValidateShredderInput()
        {
            var validations = new List<string>();

            // An empty list adds one general message; the loop below adds one message per path
            // that is missing.
            if (InputItems.Count == 0)
            {
                validations.Add(Localization.FileShredderValidationError);
            }

            foreach (var w in InputItems)
            {
                var exist = false;

                // A path counts as present if it is an existing directory or, failing that, an
                // existing file.
                if (!System.IO.Directory.Exists(w.Path))
                    exist = System.IO.File.Exists(w.Path);
                else
                    exist = true;

                if (!exist)
                    validations.Add(string.Format(Localization.FileShredderErrorMessage, w.Path));
            }

            if (validations.Count == 0)
            {
                // Reached only when every path exists; FirstOrDefault returns null if a checkbox
                // Id is absent, hence the null checks.
                var c = AcceptCheckBoxes.FirstOrDefault(m => m.Id == "ShredSSD");

                if (c != null)
                {
                    c.Value = false;
                    c.Update("Value");
                }

                var t = AcceptCheckBoxes.FirstOrDefault(m => m.Id == "TrimSSD");

                if (t != null)
                {
                    t.Value = false;
                    t.Update("Value");
                }

                ShowSSDOptions = false;

                // Takes the first character of each path, the drive letter for drive paths, and
                // keeps one of each: C:\a.txt, C:\b and D:\c give C and D, and the SSD options
                // show if either is an SSD.
                var diskIds = InputItems.Select(i => i.Path.First()).GroupBy(i => i).Select(g => g.First());

                ShowSSDOptions = diskIds.Any(DiskInfo.IsSSD);
                Update("ShowSSDOptions");
                return true;
            }

            DisplayValidationList(validations);
            return false;
        }

        private void DisplayValidationList(List<string> validations)
        {
            var validationsString = new System.Text.StringBuilder();
            // At most ten messages are listed, with "..." added when there are more: twelve
            // missing paths show ten lines and then "...".
            foreach (var item in validations.Take(10))
            {
                validationsString.AppendLine(item);
            }
            if (validations.Count > 10)
            {
                validationsString.AppendLine("...");
            }

            MessageBox.Show(validationsString.ToString(), MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private void Clear()
        {
            // Clear raises a Reset event with no NewItems, which the handler ignores, so
            // ShredActive is set here directly.
            InputItems.Clear();
            ShredActive = false;
        }

        private void AddFilesOrFolder(bool folders)
        {
            IEnumerable<string> fileNames = null;

            if (folders)
            {
                // ShowDialog returns a nullable bool; anything but true, including null, counts as
                // cancel.
                if (FolderBrowserDialog.ShowDialog() != true)
                {
                    return;
                }
                fileNames = new List<string> { FolderBrowserDialog.SelectedPath };
            }
            else
            {
                OpenFileDialog.Multiselect = true;
                if (OpenFileDialog.ShowDialog() != true)
                {
                    return;
                }

                fileNames = OpenFileDialog.FileNames;
            }

            foreach (var f in fileNames)
            {
                // Paths already in the list and blank paths are skipped; ShredActive turns on once
                // any item is added.
                if (!InputItems.Any(s => s.Path == f) && !string.IsNullOrWhiteSpace(f))
                {
                    InputItems.Add(new InputItem(f, MenuCommands, Texts));
                    ShredActive = true;
                }
            }
        }

        private void ToggleMode(SafetyMode mode)
        {
            // Picking the mode already active changes nothing but still re-raises the notices
            // below.
            if (mode != SelectedDeletionItem.Mode)
            {
                if (mode == SafetyMode.Military)
                {
                    // Military mode restores the last military method saved by the
                    // SelectedDeletionItem setter, or the default when none was saved.
                    var value = SettingsService.GetValue(new SettingsGetArgs { Section = "Tools", Key = "FileShredderLastMilitary", Default = Defaults.FileShredderLastMilitary });
                    var sm = (ShredderMethods)System.Enum.Parse(typeof(ShredderMethods), value.Value);

                    SelectedDeletionItem = DeletionMethodEntry.Get(sm);
                }
                else
                {
                    // Basic mode takes the first basic entry in collection order; if none exists,
                    // null reaches the setter, which rejects it.
                    SelectedDeletionItem = DeletionMethodCollection.Where(e => e.Mode == mode).FirstOrDefault();
                }
            }

            Update("MilitaryActive");
            Update("BasicActive");
            Update("SelectedDeletionItem");
        }

        private void InputItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removals and Clear's Reset carry no NewItems, so only additions are processed.
            if (e.NewItems == null)
            {
                return;
            }

            foreach (var obj in e.NewItems)
            {
                var input = obj as InputItem;
                if (input == null)
                {
                    continue;
                }
                input.MenuCommands = MenuCommands;
                input.Texts = Texts;
            }

            ShredActive = InputItems.Count > 0;
        }
    }
}
