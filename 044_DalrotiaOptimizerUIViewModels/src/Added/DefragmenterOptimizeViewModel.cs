// Added: the defragmenter's optimise page view model (the DefragmenterOptimize view takes it by name), declared
// nowhere in the Optimizer: on the drives page's StartDefragmenterOptimizeMessage it has the host's defragmenter
// defragment those drives for the user, shows the run's progress through the base's GetStatus poll and, when the
// host has finished, hands the drives to the done page (DefragmenterOptimizeResultsMessage).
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
    public class DefragmenterOptimizeViewModel : DefragmenterBaseViewModel, IViewModelEvents
    {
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
            StopGetStatusPollTask();
        }

        public ICommand CancelCommand => GetCommand("CancelCommand", CancelDefragmenter);

        private void OnStartDefragmenterOptimizeMessage(StartDefragmenterOptimizeMessage msg)
        {
            _letters = msg.Drives.Select(d => d.Letter).ToList();
            Progress = 0;
            Update("Progress");
            var response = DefragmenterService.Start(new StartDefragmenterArgs
            {
                Requester = DefragRequester.User,
                Drives = msg.Drives.Select(d => new DefragmenterDrive { Drive = d.Letter, Mode = DefragmenterMode.DefragOnly, Fragmentation = d.Fragmentation }).ToList()
            });
            if (response.Response == EResponse.Success)
                StartGetStatusPollTask(OnStatus, OnFinished);
            else
                MessageBox.Show(CustomTextHelper.GetDefragmenterIsRunningText(DefragmenterService.GetStatus().Requester), MessageBoxButton.OK, MessageBoxImage.Error, false);
        }

        private void OnStatus(DefragmenterGetStatusResponse status)
        {
            if (status?.Drives != null && status.Drives.Count > 0)
            {
                Progress = status.Drives.Average(d => d.TotalProgress);
                Update("Progress");
            }
        }

        private void OnFinished(bool canceled)
        {
            Progress = 100;
            Update("Progress");
            SendMessage("DefragmenterDone", new DefragmenterOptimizeResultsMessage { Drives = _letters });
            Container.Resolve<System.Windows.Threading.Dispatcher>().BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                (Action)(() => ShowPage("DefragmenterDone")));
        }
    }
}
