// The defragmenter pages' view models that no first-commit file declares (each view takes its view model by
// name): the drive choice (DefragmenterSelectDrives, after its SystemSpeedup twin in 140), the analysis
// (DefragmenterAnalyze) and the optimisation (DefragmenterOptimize). Each runs the host's defragmenter for the user
// through the base's GetStatus poll and hands its drives to the next page by message:
// select -> StartDefragmenterAnalyzeMessage -> analyse -> DefragmenterAnalyzeResultsMessage -> the analysed drives
// (DefragmenterDefragDrives) -> StartDefragmenterOptimizeMessage -> optimise -> DefragmenterOptimizeResultsMessage -> done.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Dalrotia.Optimizer.Core.Common.Library.Defragmenter;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.ViewModels.ViewModels.Tools
{
    /// <summary>The drives to analyse: the local fixed and removable drives, with their last defragmentation (host statistics).</summary>
    public class DefragmenterSelectDrivesViewModel : DefragmenterBaseViewModel, IViewModelEvents
    {
        /// <summary>
        /// Registers nothing; this page builds all its data in OnShowView.
        /// </summary>
        protected override void OnContainerSet() { }

        public bool OnShowView()
        {
            // Drives are rebuilt on every show, so checks from an earlier visit don't carry over.
            var stats = DefragmenterService.GetStatistics();
            Drives = new System.Collections.ObjectModel.ObservableCollection<DefragmenterDriveItem>();
            // A null drive list gives an empty page rather than an error.
            foreach (var item in GetSystemDrivesList(UtilsService) ?? new List<UtilsGetDrivesResponseItem>())
            {
                // Only fixed and removable drives are offered, and only fixed ones start checked.
                if (item.Type != UtilsGetDrivesType.Fixed && item.Type != UtilsGetDrivesType.Removable)
                    continue;
                var drive = NewDriveItem(item);
                drive.Checked = item.Type == UtilsGetDrivesType.Fixed;
                // Among the statistics entries whose first character matches the drive letter in
                // either case, the latest LastDefragmentation is kept; entries "c:" and "C:\" both
                // count for drive C, and with no match the result is DateTime.MinValue.
                drive.LastDefragmentation = (stats.Drives ?? new List<DefragmenterGetStatisticsResponseItem>())
                    .Where(d => !string.IsNullOrEmpty(d.Drive) && char.ToUpperInvariant(d.Drive[0]) == char.ToUpperInvariant(drive.Letter))
                    .Select(d => d.LastDefragmentation).DefaultIfEmpty(DateTime.MinValue).Max();
                // Every check toggle refreshes AllSelected and whether Analyze may run.
                drive.CheckedChanged += sender => { Update("AllSelected"); AnalyzeCommand.UpdateCommand(); };
                Drives.Add(drive);
            }
            Update("Drives");
            Update("AllSelected");
            AnalyzeCommand.UpdateCommand();
            return true;
        }

        public void OnHideView()
        {
            // With Drives null, AnalyzeCommand's CanExecute is false while the page is hidden; the
            // next OnShowView builds a new list.
            Drives = null;
        }

        public ICommand BackCommand => GetCommand("BackCommand", Exit);

        public ICommand AnalyzeCommand => GetCommand("AnalyzeCommand", () =>
        {
            MixpanelHelper.SendClickEvent(MixpanelService, "defragmenter analyze");
            // Checked drives whose letter is '?' are left out of the request.
            SendMessage("DefragmenterAnalyze", new StartDefragmenterAnalyzeMessage { Drives = Drives.Where(d => d.Checked && d.Letter != '?').Select(d => d.Letter).ToList() });
            ShowPage("DefragmenterAnalyze");
        }, () => Drives != null && Drives.Any(d => d.Checked));
    }

    /// <summary>The analysis of the chosen drives; its results (each drive's fragmentation) go to the analysed drives' page.</summary>
    public class DefragmenterAnalyzeViewModel : DefragmenterBaseViewModel, IViewModelEvents
    {
        /// <summary>
        /// The letters of the current analysis, kept so OnFinished can report one result per drive.
        /// </summary>
        private List<char> _letters = new List<char>();
        /// <summary>
        /// The latest status that had drives; OnFinished reads each drive's fragmentation from it.
        /// </summary>
        private DefragmenterGetStatusResponse _last;

        public float Progress { get; private set; }

        protected override void OnContainerSet()
        {
            Messenger.Default.Register<StartDefragmenterAnalyzeMessage>(this, msg =>
            {
                // _last is cleared so fragmentation from an earlier analysis can't be reported for
                // this one.
                _letters = msg.Drives;
                _last = null;
                var response = DefragmenterService.Start(new StartDefragmenterArgs
                {
                    Requester = DefragRequester.User,
                    Drives = _letters.Select(l => new DefragmenterDrive { Drive = l, Mode = DefragmenterMode.Analyze }).ToList()
                });
                // When the start is refused no poll starts, and the error text names the requester
                // taken from a fresh GetStatus.
                if (response.Response == EResponse.Success)
                    StartGetStatusPollTask(OnStatus, OnFinished);
                else
                    MessageBox.Show(CustomTextHelper.GetDefragmenterIsRunningText(DefragmenterService.GetStatus().Requester), MessageBoxButton.OK, MessageBoxImage.Error, false);
            });
        }

        public bool OnShowView()
        {
            // Coming back to the page while the analysis runs resumes following it.
            if (IsAnalyzeRunning())
                StartGetStatusPollTask(OnStatus, OnFinished);
            return true;
        }

        public void OnHideView() { }

        public ICommand CancelCommand => GetCommand("CancelCommand", CancelDefragmenter);

        private void OnStatus(DefragmenterGetStatusResponse status)
        {
            // A missing or empty status is ignored, so _last keeps the latest status that had
            // drives.
            if (status?.Drives == null || status.Drives.Count == 0)
                return;
            _last = status;
            // Average of the drives' TotalProgress: drives at 40 and 80 give 60.
            Progress = status.Drives.Average(d => d.TotalProgress);
            Update("Progress");
        }

        private void OnFinished(bool canceled)
        {
            // A cancelled run goes back to drive choice without results; otherwise each analysed
            // letter gets its fragmentation from the last status, or 0 when there was none or
            // GetDriveStatus found no entry.
            var next = canceled ? "DefragmenterSelectDrives" : "DefragmenterDefragDrives";
            if (!canceled)
                SendMessage(next, new DefragmenterAnalyzeResultsMessage
                {
                    Drives = _letters.Select(l => new DefragmenterAnalyzeResultsMessageDrive { Letter = l, Fragmentation = _last == null ? 0 : GetDriveStatus(_last, l)?.Fragmentation ?? 0 }).ToList()
                });
            // BeginInvoke queues the page switch on the dispatcher's thread, whatever thread calls
            // OnFinished.
            Container.Resolve<System.Windows.Threading.Dispatcher>().BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() => ShowPage(next)));
        }
    }

    /// <summary>The optimisation of the analysed drives the user checked.</summary>
    public class DefragmenterOptimizeViewModel : DefragmenterBaseViewModel, IViewModelEvents
    {
        /// <summary>
        /// The letters of the current optimisation, passed to the done page when it ends.
        /// </summary>
        private List<char> _letters = new List<char>();

        /// <summary>The run's progress over all its drives, 0 to 100.</summary>
        public float Progress { get; private set; }

        protected override void OnContainerSet()
        {
            Messenger.Default.Register<StartDefragmenterOptimizeMessage>(this, OnStartDefragmenterOptimizeMessage);
        }

        public bool OnShowView()
        {
            // Back on the page while the user's optimisation runs: follow it again.
            if (IsOptimizeRunning())
                StartGetStatusPollTask(OnStatus, OnFinished);
            return true;
        }

        public void OnHideView()
        {
            // Leaving the page stops the poll; OnShowView starts it again if the optimisation is
            // still running.
            StopGetStatusPollTask();
        }

        public ICommand CancelCommand => GetCommand("CancelCommand", CancelDefragmenter);

        private void OnStartDefragmenterOptimizeMessage(StartDefragmenterOptimizeMessage msg)
        {
            // The letters are kept for the done page and Progress is reset so the view doesn't
            // start from the previous run's 100.
            _letters = msg.Drives.Select(d => d.Letter).ToList();
            Progress = 0;
            Update("Progress");
            // Each drive carries the fragmentation found by the analysis into the defrag request.
            var response = DefragmenterService.Start(new StartDefragmenterArgs
            {
                Requester = DefragRequester.User,
                Drives = msg.Drives.Select(d => new DefragmenterDrive { Drive = d.Letter, Mode = DefragmenterMode.Defrag, Fragmentation = d.Fragmentation }).ToList()
            });
            if (response.Response == EResponse.Success)
                StartGetStatusPollTask(OnStatus, OnFinished);
            else
                MessageBox.Show(CustomTextHelper.GetDefragmenterIsRunningText(DefragmenterService.GetStatus().Requester), MessageBoxButton.OK, MessageBoxImage.Error, false);
        }

        private void OnStatus(DefragmenterGetStatusResponse status)
        {
            // Statuses without drives leave Progress unchanged.
            if (status?.Drives != null && status.Drives.Count > 0)
            {
                Progress = status.Drives.Average(d => d.TotalProgress);
                Update("Progress");
            }
        }

        private void OnFinished(bool canceled)
        {
            // Completion and cancellation both end on the done page, with Progress at 100 and the
            // run's letters.
            Progress = 100;
            Update("Progress");
            SendMessage("DefragmenterDone", new DefragmenterOptimizeResultsMessage { Drives = _letters });
            Container.Resolve<System.Windows.Threading.Dispatcher>().BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                (Action)(() => ShowPage("DefragmenterDone")));
        }
    }
}
