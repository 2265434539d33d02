// The defragmenter pages' base (declared nowhere in this version; Optimizer 044 holds its own), with only the members the pages use.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;
using TaskFactory = Dalrotia.SystemSpeedup.Core.Common.Library.TaskFactory;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Tools
{
    public class DefragmenterBaseViewModel : ViewModel2
    {
        [Dependency] public IDefragmenterServiceClient DefragmenterService { get; set; }
        [Dependency] public IMixpanelServiceClient MixpanelService { get; set; }
        [Dependency] public IUtilsServiceClient UtilsService { get; set; }
        [Dependency] public ISettingsServiceClient SettingsService { get; set; }
        [Dependency] public IMessageBox MessageBox { get; set; }
        [Dependency] public ILicenseServiceClient LicenseService { get; set; }

        public ObservableCollection<DefragmenterDriveItem> Drives { get; set; }

        public bool AllSelected
        {
            get { return Drives != null && Drives.All(drive => drive.Checked); }
            set
            {
                if (Drives == null) return;
                foreach (var drive in Drives)
                {
                    drive.Checked = value;
                    drive.Update("Checked");
                }
            }
        }

        /// <summary>"System (C:)" from label "System" and name "c:\".</summary>
        protected DefragmenterDriveItem NewDriveItem(UtilsGetDrivesResponseItem item)
        {
            var isSsd = (item.Flags & UtilsGetDrivesFlags.Ssd) != 0;
            var removable = item.Type == UtilsGetDrivesType.UTILS_GET_DRIVES_TYPE_REMOVEABLE_MEDIA;
            var label = String.IsNullOrEmpty(item.Label) ? Localization.Volume : item.Label;
            var name = String.IsNullOrEmpty(item.Name) ? "?" : item.Name.ToUpperInvariant().TrimEnd(Path.DirectorySeparatorChar);
            return new DefragmenterDriveItem
            {
                Letter = !String.IsNullOrWhiteSpace(item.Name) ? item.Name[0] : '?',
                Name = string.Format("{0} ({1})", label, name),
                Icon = !isSsd ? "\uE058" : "\uE057",
                Type = removable ? (isSsd ? DefragmenterDriveItemType.RemovableSsd : DefragmenterDriveItemType.RemovableHdd)
                                 : (isSsd ? DefragmenterDriveItemType.LocalSsd : DefragmenterDriveItemType.LocalHdd)
            };
        }

        /// <summary>Null unless the service answers Success with a list.</summary>
        protected List<UtilsGetDrivesResponseItem> GetSystemDrivesList(IUtilsServiceClient utilsService)
        {
            var response = utilsService.GetLocalDrives();
            return response.Response == EResponse.Success ? response.Drives : null;
        }

        /// <summary>A run the user started on this screen, with a drive being analysed (the host answers Busy while a run goes on).</summary>
        public static bool IsAnalyzeRunning(IDefragmenterServiceClient defragmenterService)
        {
            var status = defragmenterService.GetStatus();
            return status != null && status.Response == EResponse.Busy && status.Requester == DefragRequester.DiskDefragmenter
                   && status.Drives.Any(drive => drive.AnalysingMode);
        }

        public static bool IsOptimizeRunning(IDefragmenterServiceClient defragmenterService)
        {
            var status = defragmenterService.GetStatus();
            return status != null && status.Response == EResponse.Busy && status.Requester == DefragRequester.DiskDefragmenter
                   && status.Drives.Any(drive => drive.OptimizingMode);
        }

        private CancellationTokenSource _poll;

        /// <summary>Polls the host every 500 ms while it is busy with the run; its last status (done or canceled, or null
        /// when the host gave none) goes to onEnd.</summary>
        protected void StartGetStatusPoll(Action<DefragmenterGetStatusResponse> onStatus, Action<DefragmenterGetStatusResponse> onEnd)
        {
            if (_poll != null)
                return;
            var poll = _poll = new CancellationTokenSource();
            TaskFactory.Start("DefragmenterGetStatusPoll", () =>
            {
                var status = DefragmenterService.GetStatus();
                while (!poll.IsCancellationRequested && status != null && status.Response == EResponse.Busy)
                {
                    onStatus(status);
                    poll.Token.WaitHandle.WaitOne(500);
                    status = DefragmenterService.GetStatus();
                }
                if (poll.IsCancellationRequested)
                    return;
                _poll = null;
                onEnd(status);
            });
        }

        /// <summary>The page is left: its poll stops (the host's run goes on).</summary>
        protected void StopGetStatusPoll()
        {
            _poll?.Cancel();
            _poll = null;
        }

        /// <summary>The host's run for these pages is canceled.</summary>
        protected void CancelDefragmenter()
        {
            if (IsAnalyzeRunning(DefragmenterService) || IsOptimizeRunning(DefragmenterService))
                DefragmenterService.Cancel(new CancelDefragmenterArgs { Requester = DefragRequester.DiskDefragmenter });
        }

        /// <summary>The run's progress over all its drives, 0 to 100.</summary>
        protected static float GetProgress(DefragmenterGetStatusResponse status)
        {
            return status.Drives != null && status.Drives.Count > 0 ? status.Drives.Average(d => d.TotalProgress) : 0;
        }

        /// <summary>The page is shown on the UI thread.</summary>
        protected void ShowPageLater(string viewName)
        {
            Container.Resolve<System.Windows.Threading.Dispatcher>().BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() => ShowPage(viewName)));
        }

        /// <summary>Creates the receiving page first, so it is registered for the message.</summary>
        protected void SendMessage<TMessage>(string viewName, TMessage msg)
        {
            if (Container.IsRegistered<object>(viewName))
            {
                Container.Resolve<object>(viewName);
            }

            Messenger.Default.Send(msg);
        }

        protected void ShowPage(string viewName)
        {
            ((DefragmenterMainViewModel)Container.Resolve<object>("DefragmenterMainViewModel")).SetActivePage(viewName);
        }

        /// <summary>Back to the disk tools board.</summary>
        protected void Exit()
        {
            ((DefragmenterMainViewModel)Container.Resolve<object>("DefragmenterMainViewModel")).ActivePage = null;
            ((MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel")).SetContentView("DiskToolsBoardProxy");
        }
    }
}
