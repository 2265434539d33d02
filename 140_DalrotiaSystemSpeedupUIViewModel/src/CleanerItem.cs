/*
 * Runs the repair for one scanner item through a repair service that the Unity container resolves
 * under the item's name, and blocks the caller until that service reports it has finished. The
 * service's progress and finished events write counts back into the scanner item, and Repair then
 * sets the item's final flags and icon. Container must be injected before RepairService is read.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using System.Threading;
using System.Windows.Threading;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
  internal class CleanerItem
  {
    private readonly OptimizingScannerItem _scannerItem;
    /// <summary>
    /// Reset at the start of each repair and set by RepairServiceOnFinished; Repair waits on it.
    /// </summary>
    private readonly ManualResetEvent _repairFinishedEvent = new ManualResetEvent(false);
    private IRepairServiceClient _repairService;

    public CleanerItem(OptimizingScannerItem item)
    {
      _scannerItem = item;
    }

    [Dependency]
    public IUnityContainer Container { get; set; }

    public string Name
    {
      get { return _scannerItem.Name; }
    }

    public IRepairServiceClient RepairService
    {
      get
      {
          // The service is resolved and subscribed only once; if nothing is registered under the
          // item's name, the property returns null and Repair skips the service call.
          if (_repairService == null && Container.IsRegistered<IRepairServiceClient>(_scannerItem.Name))
          {
            _repairService = Container.Resolve<IRepairServiceClient>(_scannerItem.Name);
            _repairService.OnStarted += RepairServiceOnStarted;
            _repairService.OnProgress += RepairServiceOnProgress;
            _repairService.OnFinished += RepairServiceOnFinished;
          }

        return _repairService;
      }
    }

    /// <summary>
    /// Unchecked items skip the service call but still get their final flags and icon set below.
    /// </summary>
    public void Repair(bool scanWasCanceledBefore, OptimizingScannerItem info)
    {

        if (info.IsChecked)
        {
            info.Scanned = false;

            // Reset before StartRepair so a set left over from an earlier repair cannot release
            // the wait early.
            _repairFinishedEvent.Reset();

            var args = new RepairStartRepairArgs
            {
                ScanWasCanceledBefore = scanWasCanceledBefore,
                ItemsToRepair = info.ExpertMode ? RepairItemsToRepair.Selected : RepairItemsToRepair.Safe
            };

            var repairService = RepairService;
            if (repairService != null)
            {
                repairService.StartRepair(args);

                // Blocks until RepairServiceOnFinished sets the event.
                _repairFinishedEvent.WaitOne();
            }
        }

        Log.Spam(LogModule.MGui, "Repair Finished " + _scannerItem.Name);

        info.Scanned = true;
        info.Optimized = true;
        // Example: IsChecked true, CheckedCount 5, TotalCount 10 gives true and a Fail icon;
        // TotalCount 0 always gives false and a Success icon.
        info.NotOptimized = (!info.IsChecked || info.CheckedCount < info.TotalCount) && info.TotalCount > 0;
        info.SetIcon(info.NotOptimized ? ScannerInfoIcon.Fail : ScannerInfoIcon.Success);
    }

    private void RepairServiceOnStarted(object sender)
    {
      Log.Info(LogModule.MGui, "RepairServiceOnStarted", false);
    }

    private void RepairServiceOnProgress(object sender, ScannerProgressEventArgs e)
    {
        Log.Spam(LogModule.MGui, "RepairServiceOnProgress " + _scannerItem.Name);

        // The handler waits on this event until the dispatcher has run the update, so each
        // progress event is applied before the service continues.
        var evt = new ManualResetEvent(false);

        Container.Resolve<System.Windows.Threading.Dispatcher>().BeginInvoke(() =>
            {
            Log.Spam(LogModule.MGui, "RepairServiceOnProgress " + _scannerItem.Name + " Invoke");

            // SelectedCount from the service raises TotalCount, so the statistics never show fewer
            // items than were selected.
            if ("Defrag".Equals(_scannerItem.Name) && _scannerItem.TotalCount < e.SelectedCount)  // no scan performed
            {
                _scannerItem.TotalCount = e.SelectedCount;
                _scannerItem.UpdateStatistics();
            }

             // A progress event with no counted items leaves the checked figures unchanged.
             if (e.TotalCount > 0)
             {
                 _scannerItem.CheckedCount = e.TotalCount;
                 _scannerItem.CheckedSize = e.TotalSize;
                 _scannerItem.UpdateStatistics();
             }

             evt.Set();
             });

        evt.WaitOne();

        Log.Spam(LogModule.MGui, "RepairServiceOnProgress " + _scannerItem.Name + " done");
    }

    private void RepairServiceOnFinished(object sender, ScannerProgressEventArgs e)
    {
      Log.Info(LogModule.MGui, string.Format("RepairServiceOnFinished {0}: solved {1}, size {2}", _scannerItem.Name, _scannerItem.TotalCount, _scannerItem.TotalSize), false);

      // Same correction as in the progress handler, applied again in case no progress event
      // carried it.
      if ("Defrag".Equals(_scannerItem.Name) && _scannerItem.TotalCount < e.SelectedCount) // no scan performed
      {
          _scannerItem.TotalCount = e.SelectedCount;
          _scannerItem.UpdateStatistics();
      }

      // Example: TotalCount 10 and e.TotalCount 8 logs that 2 items failed to repair.
      if (e.TotalCount != _scannerItem.TotalCount)
      {
          Log.Warning(LogModule.MGui, string.Format("{0} cleaner failed to repair {1} items", Name, _scannerItem.TotalCount - e.TotalCount));
      }

      // repair is done, mark it as optimized
      _scannerItem.CheckedCount = _scannerItem.TotalCount;
      _scannerItem.CheckedSize = _scannerItem.TotalSize;
      _scannerItem.Update();
      // Releases the thread waiting in Repair, so this must come after the item has been updated.
      _repairFinishedEvent.Set();
    }
  }
}
