// Added: the defragmenter's optimize page (DefragmenterOptimize), declared nowhere in this version; after the Optimizer's
// (044). The analysed drives' page sends it StartDefragmenterOptimizeMessage; it has the host's defragmenter optimise
// each drive for the user, follows GetStatus while the host is busy with the run, and hands the drives to the done page.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Dalrotia.SystemSpeedup.Core.Common.Library.Defragmenter;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;
using TaskFactory = Dalrotia.SystemSpeedup.Core.Common.Library.TaskFactory;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Tools
{
    public class DefragmenterOptimizeViewModel : DefragmenterBaseViewModel, IViewModelEvents
    {
        private List<char> _letters = new List<char>();
        private CancellationTokenSource _poll;

        /// <summary>The run's progress over all its drives, 0 to 100.</summary>
        public float Progress { get; private set; }

        protected override void OnContainerSet()
        {
            Messenger.Default.Register<StartDefragmenterOptimizeMessage>(this, OnStartDefragmenterOptimizeMessage);
        }

        public bool OnShowView()
        {
            // Back on the page while the user's optimisation runs: follow it again.
            if (IsOptimizeRunning(DefragmenterService))
                StartGetStatusPoll();
            return true;
        }

        public void OnHideView()
        {
            _poll?.Cancel();
            _poll = null;
        }

        public ICommand CancelCommand => GetCommand("CancelCommand", () =>
        {
            if (IsOptimizeRunning(DefragmenterService))
                DefragmenterService.Cancel(new CancelDefragmenterArgs { Requester = DefragRequester.DiskDefragmenter });
        });

        private void OnStartDefragmenterOptimizeMessage(StartDefragmenterOptimizeMessage msg)
        {
            _letters = msg.Drives.Select(d => d.Letter).ToList();
            Progress = 0;
            Update("Progress");
            // Repair is this version's name for the optimisation whose stages the host reports (ProgressStages).
            var response = DefragmenterService.Start(new StartDefragmenterArgs
            {
                Requester = DefragRequester.DiskDefragmenter,
                Drives = msg.Drives.Select(d => new DefragmenterDrive { Drive = d.Letter, Mode = DefragmenterMode.Repair, Fragmentation = d.Fragmentation }).ToList()
            });
            if (response.Response == EResponse.Success)
                StartGetStatusPoll();
            else
                MessageBox.Show(CustomTextHelper.GetDefragmenterIsRunningText(DefragmenterService.GetStatus().Requester), MessageBoxButton.OK, MessageBoxImage.Error, false);
        }

        /// <summary>Polls every 500 ms while the host is busy with the run; its end (done or canceled) goes to the done page.</summary>
        private void StartGetStatusPoll()
        {
            if (_poll != null)
                return;
            var poll = _poll = new CancellationTokenSource();
            TaskFactory.Start("DefragmenterOptimizeGetStatusPoll", () =>
            {
                var status = DefragmenterService.GetStatus();
                while (!poll.IsCancellationRequested && status.Response == EResponse.Busy)
                {
                    if (status.Drives != null && status.Drives.Count > 0)
                    {
                        Progress = status.Drives.Average(d => d.TotalProgress);
                        Update("Progress");
                    }
                    poll.Token.WaitHandle.WaitOne(500);
                    status = DefragmenterService.GetStatus();
                }
                if (poll.IsCancellationRequested)
                    return;
                _poll = null;
                Progress = 100;
                Update("Progress");
                SendMessage("DefragmenterDone", new DefragmenterOptimizeResultsMessage { Drives = _letters });
                Container.Resolve<System.Windows.Threading.Dispatcher>().BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    (Action)(() => ShowPage("DefragmenterDone")));
            });
        }
    }
}
