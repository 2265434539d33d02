// The scan/clean progress base, the one-click fix's clean page and the free-memory check the view models use and
// no first-commit file declares (written from their callers; the Optimizer's 044 has its own on its own services).
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Input;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.Utilities
{
    /// <summary>
    /// A page that runs one master service (scan or clean): showing it starts the service, a background loop polls
    /// its status every 250 ms and passes the statistics to OnProgress until the service stops running, then
    /// OnFinished(cancelled). Hiding the page cancels the run.
    /// </summary>
    public abstract class ProgressHandlingViewModelBase<Tmasterservice, Targs, Tstatistics> : ViewModel2, IViewModelEvents
        where Tmasterservice : IMasterService<Targs, Tstatistics> where Targs : MasterServiceStartArgs
    {
        private CancellationTokenSource _polling;
        private double _progress;
        private long _progressSize;
        private string _statusText;
        private bool _cancelPossible;

        protected abstract Targs GetStartArgs();
        protected abstract void OnFinished(bool cancelled);
        protected abstract void OnProgress(Tstatistics stats);
        protected abstract string GetStatusText();
        protected abstract string GetProgressSizeText();
        protected virtual MasterScannerMode GetScannerMode() => default(MasterScannerMode);

        [Dependency]
        public Tmasterservice MasterService { get; set; }

        [Dependency]
        public IMixpanelServiceClient MixpanelService { get; set; }

        public object Texts => Container.Resolve<Localization>();

        /// <summary>The page shown again when the run cannot start.</summary>
        public string PreviousView { get; set; }

        public double Progress
        {
            get { return _progress; }
            set { _progress = value; Update(nameof(Progress)); }
        }

        public long ProgressSize
        {
            get { return _progressSize; }
            set { _progressSize = value; Update(nameof(ProgressSize)); }
        }

        public string ProgressSizeText => GetProgressSizeText();

        public string StatusText
        {
            get { return _statusText; }
            set { _statusText = value; Update(nameof(StatusText)); }
        }

        public bool CancelPossible
        {
            get { return _cancelPossible; }
            set { _cancelPossible = value; Update(nameof(CancelPossible)); }
        }

        public virtual ICommand CancelCommand => GetCommand("CancelCommand", () =>
        {
            CancelPossible = false;
            MasterService.Cancel();
            StatusText = Localization.CleanerCancelling;
        });

        public virtual bool OnShowView()
        {
            CancelPossible = true;
            StatusText = GetStatusText();
            Progress = 0;
            ProgressSize = 0;
            if (MasterService.Start(GetStartArgs()).Response == EResponse.Error)
            {
                OnFinished(true);
                return true;
            }
            var polling = _polling = new CancellationTokenSource();
            Core.Common.Library.TaskFactory.Start("ProgressUpdating", () => Poll(polling));
            return true;
        }

        public virtual void OnHideView()
        {
            if (_polling == null) return;
            _polling.Cancel();
            MasterService.Cancel();
        }

        private void Poll(CancellationTokenSource polling)
        {
            while (!polling.IsCancellationRequested)
            {
                var status = MasterService.GetStatus();
                if (status.Response != EResponse.Running)
                {
                    _polling = null;
                    OnFinished(status.Response == EResponse.Cancelled || status.Response == EResponse.Cancelling);
                    return;
                }
                OnProgress(status.Statistics);
                polling.Token.WaitHandle.WaitOne(250);
            }
        }
    }
}

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    using Dalrotia.SystemSpeedup.UI.ViewModels.Utilities;

    /// <summary>The one-click fix's clean step: runs the master cleaner over the selected results, then shows the done page.</summary>
    public class OneClickFixOptimizingViewModel : ProgressHandlingViewModelBase<IMasterCleanerServiceClient, MasterServiceStartCleanArgs, MasterCleanerStatistics>
    {
        protected override MasterServiceStartCleanArgs GetStartArgs() =>
            new MasterServiceStartCleanArgs { SessionId = System.Diagnostics.Process.GetCurrentProcess().SessionId, Mode = MasterScannerMode.OneClickFix };

        protected override void OnProgress(MasterCleanerStatistics stats)
        {
            Progress = stats.Progress;
            ProgressSize = stats.Size;
        }

        protected override string GetStatusText() => Localization.CleanerOptimizing;

        protected override string GetProgressSizeText() => Localization.CleanerOptimizingStatusTip;

        protected override void OnFinished(bool cancelled)
        {
            Messenger.Default.Send(new ScannerResultsSendOptimizedEventMessage { Source = OptimizedEventMessageSource.FromOneClickFix });
            Container.Resolve<System.Windows.Threading.Dispatcher>().Invoke(new Action(() =>
                ((MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel")).SetContentView(cancelled ? PreviousView : "OneClickFixDone",
                    PanelAnimationInfo.Animation.Fade, PanelAnimationInfo.Direction.Right)));
        }
    }

    /// <summary>The free physical memory a scan or clean needs (kernel32's GlobalMemoryStatusEx).</summary>
    public static class MemoryUsage
    {
        public const ulong OneHundredFiftyMegabyte = 150UL * 1024 * 1024;
        public const ulong OneHundredMegabyte = 100UL * 1024 * 1024;

        [StructLayout(LayoutKind.Sequential)]
        private struct MemoryStatusEx
        {
            public uint Length, MemoryLoad;
            public ulong TotalPhys, AvailPhys, TotalPageFile, AvailPageFile, TotalVirtual, AvailVirtual, AvailExtendedVirtual;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GlobalMemoryStatusEx(ref MemoryStatusEx status);

        /// <summary>False only when the system reports less free physical memory than needed.</summary>
        public static bool Available(ulong bytes)
        {
            var status = new MemoryStatusEx { Length = (uint)Marshal.SizeOf(typeof(MemoryStatusEx)) };
            try
            {
                return !GlobalMemoryStatusEx(ref status) || status.AvailPhys >= bytes;
            }
            catch (Exception)
            {
                return true; // no kernel32: nothing to check against
            }
        }

        public static void ShowLowMemoryWarning(IUnityContainer container, string action) =>
            container.Resolve<IMessageBox>().Show(Localization.LowMemoryError, MessageBoxButton.OK, MessageBoxImage.Warning);
    }
}

namespace Dalrotia.SystemSpeedup.UI.Common
{
    /// <summary>Opens the detailed results of one category (from PreviousViewKey).</summary>
    public class ShowScannerCategoryResultsMessage
    {
        public string PreviousViewKey { get; set; }
        public string Category { get; set; }
        public string Subcategory { get; set; }
        public bool DisableList { get; set; }
        public char Icon { get; set; }
    }
}
