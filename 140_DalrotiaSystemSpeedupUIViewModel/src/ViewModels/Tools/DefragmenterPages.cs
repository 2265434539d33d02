// The defragmenter's analysis and optimize pages (DefragmenterAnalyze, DefragmenterOptimize), declared nowhere in
// this version; after the Optimizer's (044). Each has the host's defragmenter run the drives for the user, follows its
// status and hands the drives to the next page by message:
// select -> StartDefragmenterAnalyzeMessage -> analyse -> DefragmenterAnalyzeResultsMessage -> the analysed drives
// (DefragmenterDefragDrives) -> StartDefragmenterOptimizeMessage -> optimise -> DefragmenterOptimizeResultsMessage -> done.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Dalrotia.SystemSpeedup.Core.Common.Library.Defragmenter;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Tools
{
    /// <summary>The analysis of the chosen drives; its results (each drive's fragmentation) go to the analysed drives' page.</summary>
    public class DefragmenterAnalyzeViewModel : DefragmenterBaseViewModel, IViewModelEvents
    {
        private List<char> _letters = new List<char>();

        public float Progress { get; private set; }

        protected override void OnContainerSet()
        {
            Messenger.Default.Register<StartDefragmenterAnalyzeMessage>(this, msg =>
            {
                _letters = msg.Drives;
                Start(_letters.Select(l => new DefragmenterDrive { Drive = l, Mode = DefragmenterMode.Analysis }));
            });
        }

        /// <summary>Back on the page while its run goes on: follow it again.</summary>
        public bool OnShowView()
        {
            if (IsRunning())
                StartGetStatusPoll(OnStatus, OnEnd);
            return true;
        }

        protected virtual bool IsRunning()
        {
            return IsAnalyzeRunning(DefragmenterService);
        }

        public void OnHideView()
        {
            StopGetStatusPoll();
        }

        public ICommand CancelCommand => GetCommand("CancelCommand", CancelDefragmenter);

        protected void Start(IEnumerable<DefragmenterDrive> drives)
        {
            Progress = 0;
            Update("Progress");
            var response = DefragmenterService.Start(new StartDefragmenterArgs { Requester = DefragRequester.DiskDefragmenter, Drives = drives.ToList() });
            if (response.Response == EResponse.Success)
                StartGetStatusPoll(OnStatus, OnEnd);
            else
                MessageBox.Show(CustomTextHelper.GetDefragmenterIsRunningText(DefragmenterService.GetStatus().Requester), MessageBoxButton.OK, MessageBoxImage.Error, false);
        }

        private void OnStatus(DefragmenterGetStatusResponse status)
        {
            Progress = GetProgress(status);
            Update("Progress");
        }

        /// <summary>A canceled analysis, or one whose status was lost, goes back to the drive choice; a finished one hands
        /// its drives on.</summary>
        protected virtual void OnEnd(DefragmenterGetStatusResponse status)
        {
            if (status == null || status.Drives.Any(d => d.IsCanceled))
            {
                ShowPageLater("DefragmenterSelectDrives");
                return;
            }
            var drives = (GetSystemDrivesList(UtilsService) ?? new List<UtilsGetDrivesResponseItem>())
                .Where(sd => !string.IsNullOrWhiteSpace(sd.Name) && _letters.Any(l => char.ToUpperInvariant(l) == char.ToUpperInvariant(sd.Name[0])))
                .Select(sd =>
                {
                    var drive = NewDriveItem(sd);
                    drive.Fragmentation = status.Drives.Where(d => char.ToUpperInvariant(d.Drive) == char.ToUpperInvariant(drive.Letter)).Select(d => d.Fragmentation).FirstOrDefault();
                    drive.Checked = true;
                    return drive.ToDriveInformation();
                }).ToList();
            SendMessage("DefragmenterDefragDrives", new DefragmenterAnalyzeResultsMessage { Drives = drives });
            ShowPageLater("DefragmenterDefragDrives");
        }
    }

    /// <summary>The optimisation of the analysed drives the user checked.</summary>
    public class DefragmenterOptimizeViewModel : DefragmenterAnalyzeViewModel
    {
        private List<char> _letters = new List<char>();

        protected override void OnContainerSet()
        {
            Messenger.Default.Register<StartDefragmenterOptimizeMessage>(this, msg =>
            {
                _letters = msg.Drives.Select(d => d.Letter).ToList();
                // Repair is this version's name for the optimisation whose stages the host reports (ProgressStages).
                Start(msg.Drives.Select(d => new DefragmenterDrive { Drive = d.Letter, Mode = DefragmenterMode.Repair, Fragmentation = d.Fragmentation }));
            });
        }

        protected override bool IsRunning()
        {
            return IsOptimizeRunning(DefragmenterService);
        }

        /// <summary>Done or canceled, the run's drives go to the done page.</summary>
        protected override void OnEnd(DefragmenterGetStatusResponse status)
        {
            SendMessage("DefragmenterDone", new DefragmenterOptimizeResultsMessage { Drives = _letters });
            ShowPageLater("DefragmenterDone");
        }
    }
}
