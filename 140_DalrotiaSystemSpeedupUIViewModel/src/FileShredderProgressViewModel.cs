/*
 * Drives the file shredder's progress page. The service's started, progress and finished events
 * update the bound progress value, texts and icon, and fill a result list of shredded and failed
 * paths. Progress is measured as bytes done across all overwrite passes, using fields that carry
 * over from one progress event to the next. When the run ends the handlers detach themselves and
 * the failed and leftover paths are kept; BackToTools hands those paths back to the choose page
 * and resets this page. Cancel flags the run, asks the user a yes/no question and passes the
 * answer to the service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Unity;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Tools;
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class FileShredderProgressViewModel : FileShredderBaseViewModel
    {
        #region Fields

        /// <summary>
        /// Maps each deletion error reason to the localized text shown beside a failed path in the
        /// result list; Ok maps to an empty string.
        /// </summary>
        private Dictionary<DeletionErrors, string> DeletionErrorToString = new Dictionary
            <DeletionErrors, string>
        {
            {DeletionErrors.Ok,""},
            {DeletionErrors.CancelledByUser, Localization.Aborted},
            {DeletionErrors.DeletionFileFailed, Localization.FileShredderFileFailed},
            {DeletionErrors.DeletionIsNotAllowedForTheFile, Localization.FileShredderFileNotAllowed},
            {DeletionErrors.FileNotFound, Localization.FileShredderFileNotFound},
            {DeletionErrors.FileRenameFailed, Localization.FileShredderFileRenameFailed},
            {DeletionErrors.FileSystemAttribute, Localization.FileShredderFileSystemAttribute},
            {DeletionErrors.FolderDeletionFailed, Localization.FileShredderFolderFailed},
            {DeletionErrors.DeletionIsNotAllowedForTheFolder, Localization.FileShredderFolderNotAllowed},
            {DeletionErrors.FolderRenameFailed, Localization.FileShredderFolderRenameFailed},
            {DeletionErrors.FolderSystemAttribute, Localization.FileShredderFolderSystemAttribute},
            {DeletionErrors.NoSsdShred, Localization.FileShredderNoSsdShred}
        };

        private readonly string _timeNotification = Localization.FileShredderProgressSubtitle;
        private readonly string _showDetailsOn = Localization.FileShredderDetailsShow;
        private readonly string _showDetailsOff = Localization.FileShredderDetailsHide;
        private readonly string _shreddedProgress = Localization.FileShredderShreddedPercentage;
        private readonly string _notDeleted = Localization.FileShredderNotDeletedText;
        private readonly string _wereDeleted = Localization.FileShredderDeletedFilesFolders;
        private readonly string _cancelTxt = Localization.FileShredderCancelQuestion;
        private readonly string _messageBoxCaption = "Dalrotia System Speedup";

        /// <summary>
        /// Resolved from the container by name each time BackToTools runs, not at construction.
        /// </summary>
        private FileShredderChooseViewModel _fileShredderViewModel;

        /// <summary>
        /// Bytes counted as shredded so far, summed over all passes; reset to 0 when a run starts
        /// and capped at the total in the smaller-run branch of SetProgressValue.
        /// </summary>
        private long _totalCompleted;
        private bool _inProgress = true;
        private string _icon = "\xE007";

        /// <summary>
        /// Paths left over or failed in the last run; BackToTools copies them back into the choose
        /// page's input list.
        /// </summary>
        private List<string> _remainingPaths = new List<string>();

        /// <summary>
        /// Receives the user's answer to the cancel question, which the dialog may return as null,
        /// and is set to true again in BackToTools.
        /// </summary>
        public bool? deleteFile = false;

        /// <summary>
        /// RemainingData from the previous progress event; SetProgressValue compares against it to
        /// work out how many bytes were written since then.
        /// </summary>
        private long _previousValue = 0;
        private double _progress;
        private string _progressText;
        private string _progressText2;
        private string _shredderDescriptionText;
        /// <summary>
        /// Becomes true once an event reports a non-zero total size or a deleted path. Together
        /// with IsCanceled and the leftover paths, it decides whether the run counts as completed.
        /// </summary>
        private bool _anyFileDeleted;
        private bool _isCanceled;
        private bool _showResult = false;
        private string _detailsText;

        /// <summary>
        /// Number of progress events since the pass number last changed; a value of 0 marks the
        /// first event of a new pass.
        /// </summary>
        private int progressCounter = 0;

        /// <summary>
        /// Pass number reported by the previous progress event.
        /// </summary>
        private int _previousPass = 0;

        #endregion Fields

        public FileShredderProgressViewModel()
        {
            _detailsText = Localization.FileShredderDetailsShow;
            DeletedFilesAndFolders = new ObservableCollection<Tuple<bool, string, string>>();
        }

        #region Properties

        [Dependency]
        public IFileShredderService FileShredderService { get; set; }

        [Dependency]
        public IMessageBox MessageBox { private get; set; }

        public object Texts
        {
            get
            {
                return Container.Resolve<Localization>();
            }
        }

        /// <summary>
        /// Each entry is (succeeded, path, error text); failed entries carry the mapped reason text
        /// and deleted ones an empty string.
        /// </summary>
        public ObservableCollection<Tuple<bool, string, string>> DeletedFilesAndFolders { get; private set; }

        public bool IsCanceled
        {
            get { return _isCanceled; }
            set
            {
                _isCanceled = value;
                Update("IsCanceled");
            }
        }

        public bool ShowResult
        {
            get { return _showResult; }
            set
            {
                _showResult = value;
                Update("ShowResult");
            }
        }

        public string Action { get; set; }

        public string ActionCompleted { get; set; }

        public string ActionFailed { get; set; }

        public string DetailsText
        {
            get { return _detailsText; }
            set
            {
                _detailsText = value;
                Update("DetailsText");
            }
        }

        public string Icon
        {
            get { return _icon; }
            set
            {
                _icon = value;
                Update("Icon");
            }
        }

        public bool InProgress
        {
            get { return _inProgress; }
            set
            {
                _inProgress = value;
                Update("InProgress");
            }
        }

        public double Progress
        {
            get { return _progress; }
            set
            {
                _progress = value;
                Update("Progress");
            }
        }

        public string ProgressText
        {
            get { return _progressText; }
            set
            {
                _progressText = value;
                Update("ProgressText");
            }
        }

        public string ProgressText2
        {
            get { return _progressText2; }
            set
            {
                _progressText2 = value;
                Update("ProgressText2");
            }
        }

        public string ShredderDescriptionText
        {
            get { return _shredderDescriptionText; }
            set
            {
                _shredderDescriptionText = value;
                Update("ShredderDescriptionText");
            }
        }

        #endregion Properties

        #region Commands

        public ICommand DoneCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }

        public ICommand ShowDeletedResultCommand { get; private set; }

        #endregion Commands

        #region Overrides

        /// <summary>
        /// DoneCommand returns to the choose page, CancelCommand stops the run and
        /// ShowDeletedResultCommand toggles the result list.
        /// </summary>
        protected override void OnContainerSet()
        {
            base.OnContainerSet();
            DoneCommand = GetCommand("BackToFileTools", () => BackToTools());
            CancelCommand = GetCommand("Cancel", () => Cancel());
            ShowDeletedResultCommand = GetCommand("ShowDeleted", () => SendDeletionResultMessage());
        }

        #endregion Overrides

        #region Methods

        /// <summary>
        /// IsCanceled is set before the question is asked, so progress events that arrive meanwhile
        /// already hand the flag back to the service. The answer, possibly null, reaches the
        /// service inside FileCancelArgs.
        /// </summary>
        public void Cancel()
        {
            IsCanceled = true;
            deleteFile = SendUserCancelDecisionMessage(_cancelTxt);
            FileShredderService.Cancel(new FileCancelArgs(deleteFile));
            _anyFileDeleted = false;
            ShowResult = false;
            DetailsText = _showDetailsOn;
        }

        /// <summary>
        /// Merges leftover paths into the choose page's input list, skipping ones already listed,
        /// and enables shredding if that list is not empty. It then navigates there and resets this
        /// page. For example, leftovers {a, b} with input {b} give input {b, a}.
        /// </summary>
        public void BackToTools()
        {
            _anyFileDeleted = false;
            _fileShredderViewModel = (FileShredderChooseViewModel)Container.Resolve<object>(typeof(FileShredderChooseViewModel).Name);
            foreach (var remainingPath in _remainingPaths)
            {
                if (!_fileShredderViewModel.InputItems.Contains(remainingPath))
                {
                    _fileShredderViewModel.InputItems.Add(remainingPath);
                }
            }
            if(_fileShredderViewModel.InputItems.Count != 0)
            {
                _fileShredderViewModel.ShredActive = true;
            }
            ShowPage("FileShredderChoose");
            IsCanceled = false;
            deleteFile = true;
            ShowResult = false;
            DetailsText = _showDetailsOn;
            ClearAll();
        }

        public void FileShredderService_Started(object sender)
        {
            // Restarts the byte count and sets the bar to a tiny non-zero value, whereas ClearAll
            // resets it to exactly 0.
            _totalCompleted = 0;
            Progress = 0.00001;
            SetProgressButtons();
            ProgressText = Action;
            ProgressText2 = string.Empty;
        }

        public void FileShredderService_Progress(object sender, DeletionProgressEventArgs e)
        {
            // Any event with a non-zero total size counts as something having been shredded.
            if (e.TotalFileSizes != 0)
                _anyFileDeleted = true;

            // Hands the current cancel flag back to the event's sender through the args.
            e.IsCanceled = IsCanceled;
            Console.WriteLine(e.TotalFileSizes);
            SetProgressValue(e);

            ShredderDescriptionText = e.CurrentFileName;

            // Runs whose total size exceeds 10000000 show the extra subtitle text, which is
            // cleared again on start and finish.
            if (e.TotalFileSizes > 10000000)
                ProgressText2 = _timeNotification;
        }

        public void FileShredderService_Finished(object sender, DeletionFinishedEventArgs args)
        {
            // The handlers detach themselves, so no further events reach this page until they are
            // attached again.
            FileShredderService.OnStarted -= FileShredderService_Started;
            FileShredderService.OnProgress -= FileShredderService_Progress;
            FileShredderService.OnFinished -= FileShredderService_Finished;
            // Leftover paths plus the path of each error entry are kept for BackToTools.
            _remainingPaths = args.RemainingPaths;
            _remainingPaths.AddRange(args.ErrorPaths.Select(t => t.path));
            if (args.DeletedFilesAndFolders.Count != 0)
                _anyFileDeleted = true;

            // Success needs something deleted, no cancel and no remaining paths. Both branches
            // fill the bar to 100; only the text differs.
            if (_anyFileDeleted && !IsCanceled && args.RemainingPaths.Count == 0)
            {
                Progress = 100;
                ProgressText = ActionCompleted;
            }
            else
            {
                Progress = 100;
                ProgressText = ActionFailed;
            }
            ProgressText2 = string.Empty;
            SetFinishedButtons();

            // Each Add runs synchronously through the dispatcher, failed entries before deleted
            // ones. A Reason with no entry in DeletionErrorToString makes the lookup throw
            // KeyNotFoundException.
            foreach (var item in args.ErrorPaths)
            {
                Container.Resolve<Dispatcher>()
                    .Invoke(() => DeletedFilesAndFolders.Add(new Tuple<bool, string, string>(false, item.path, DeletionErrorToString[item.Reason])));
            }

            foreach (var path in args.DeletedFilesAndFolders)
            {
                Container.Resolve<Dispatcher>()
                    .Invoke(() => DeletedFilesAndFolders.Add(new Tuple<bool, string, string>(true, path, "")));
            }
            // The count covers both failed and deleted entries.
            ShredderDescriptionText = string.Format(_wereDeleted, DeletedFilesAndFolders.Count);
            // The error box reporting the remaining count appears only when leftover or failed
            // paths exist.
            if (_remainingPaths.Count > 0)
            {
                SendFailedProcessMessage(string.Format(_notDeleted, args.RemainingPaths.Count));
            }
        }
        #endregion Methods

        private void SendFailedProcessMessage(string message)
        {
            Container.Resolve<Dispatcher>().Invoke(() => MessageBox.Show(message, _messageBoxCaption, MessageBoxButton.OK,
                                                         MessageBoxImage.Error));
        }

        /// <summary>
        /// Toggles the result list and switches the details button text to match.
        /// </summary>
        private void SendDeletionResultMessage()
        {
            ShowResult = !ShowResult;
            if (ShowResult == false)
            {
                DetailsText = _showDetailsOn;
            }
            else
            {
                DetailsText = _showDetailsOff;
            }
        }

        /// <summary>
        /// Invoke runs the dialog on the dispatcher's thread and waits for it, so the captured goOn
        /// holds the dialog's result when it is returned.
        /// </summary>
        private bool? SendUserCancelDecisionMessage(string message)
        {
            bool? goOn = false;
            Container.Resolve<Dispatcher>()
                .Invoke(
                    () => goOn = MessageBox.Show(message, _messageBoxCaption, MessageBoxButton.YesNo, MessageBoxImage.Warning));
            return goOn;
        }

        /// <summary>
        /// Turns one progress event into a percentage of TotalFileSizes × TotalPasses. Above
        /// 200000000 it adds the drop in RemainingData since the last event; otherwise it adds
        /// CurrentFileSize per pass step.
        /// </summary>
        private void SetProgressValue(DeletionProgressEventArgs e)
        {
            var totalSize = e.TotalFileSizes * e.TotalPasses;

            long passCompletedSize = 0;

            // A new pass number restarts the per-pass event count.
            if (_previousPass != e.Passes)
            {
                progressCounter = 0;
            }

            if (totalSize > 200000000)
            {
                // RemainingData grew, so a new file or pass has begun; only the part written so
                // far is counted. For example, CurrentFileSize 300000000 with RemainingData
                // 250000000 adds 50000000.
                if (e.RemainingData > _previousValue)
                {
                    passCompletedSize = e.CurrentFileSize - e.RemainingData;
                }
                else if (e.RemainingData == _previousValue && progressCounter == 0)
                {
                    passCompletedSize = e.CurrentFileSize;
                }
                else if (e.RemainingData == _previousValue)
                {
                    passCompletedSize = 0;
                }
                else if (e.RemainingData < _previousValue)
                {
                    passCompletedSize = _previousValue - e.RemainingData;
                }
                _totalCompleted += passCompletedSize;
            }
            else
            {
                // For smaller runs, a pass change adds one file size per pass stepped; otherwise
                // the event adds CurrentFileSize × Passes. For example, sizes 1000 over 3 passes
                // give a total of 3000; an event with CurrentFileSize 500 moving from pass 0 to 1
                // adds 500, so Progress is 16.67 and the text shows 16.
                if (_previousPass != e.Passes)
                {
                    _totalCompleted += (e.CurrentFileSize * (Math.Abs(e.Passes - _previousPass)));
                }
                else
                {
                    _totalCompleted += (e.CurrentFileSize * e.Passes);
                }
				// The cap keeps the smaller-run percentage at or below 100.
				if (_totalCompleted > totalSize)
				{
					_totalCompleted = totalSize;
				}
            }

			// A zero total gives 0 instead of dividing by zero.
			Progress = totalSize == 0 ? 0 : _totalCompleted * 1.0 / totalSize * 100;

            // Stored after the percentage is computed, so the next event compares against this
            // one.
            _previousValue = e.RemainingData;
            ProgressText = string.Format(_shreddedProgress, Math.Floor(Progress).ToString());
            _previousPass = e.Passes;
            progressCounter++;
        }

        private void SetProgressButtons()
        {
            InProgress = true;
            Icon = "\xE007";
        }

        /// <summary>
        /// The success test mirrors the one in FileShredderService_Finished but checks
        /// _remainingPaths, which also holds the error paths.
        /// </summary>
        private void SetFinishedButtons()
        {
            InProgress = false;
            if (_anyFileDeleted && !IsCanceled && _remainingPaths.Count == 0)
            {
                Icon = "\xE021"; //done
            }
            else
            {
                Icon = "\xE025";
            }
        }

        /// <summary>
        /// Resets the page for the next run. The icon field is written directly, so no Icon change
        /// notification is raised here.
        /// </summary>
        private void ClearAll()
        {
            Progress = 0;
            InProgress = true; ;
            _icon = "\xE007";
            DeletedFilesAndFolders.Clear();
        }
    }
}
