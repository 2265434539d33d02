/*
 * Runs a repair pass through an external device-optimization backend and reports its progress.
 * StartRepair checks that no work is running and that every repair license feature is enabled,
 * then starts a lowest-priority thread that waits for item selection, clears maintenance data when
 * that service is registered, and launches the backend with arguments built from cleaner
 * statistics. The output handler overwrites four counters under a lock, and GetStatus reads them
 * under the same lock. CancelRepair raises a flag that GetStatus reports until the service is no
 * longer busy.
 */
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Host.Interfaces;
using Dalrotia.Optimizer.Core.Host.Services.Utilities;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Core.Services.Interface.Container;
using Dalrotia.Optimizer.Common.Tools;
using Microsoft.Practices.Unity;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Dalrotia.Optimizer.Core.Host.Services
{
  public class RepairService : DeviceOptimizerServiceBase, IRepairServiceHost
  {
    /// <summary>
    /// Every one of these features must be enabled, so a single disabled one yields NotAllowed.
    /// </summary>
    private readonly LicenseFeature[] _repairFeatures =
    {
      LicenseFeature.RemediateModule,
      LicenseFeature.RemediateSafe,
      LicenseFeature.RemediateNormal
    };

    /// <summary>
    /// Each parsed output line overwrites these values rather than adding to them.
    /// </summary>
    private long _checkedFiles;
    private long _checkedSize;
    private long _repairedFiles;
    private long _repairedSize;

    private readonly object _statisticsSync = new object();

    /// <summary>
    /// GetStatus resets this only once IsBusy is false, so status stays Canceling until the work
    /// actually stops.
    /// </summary>
    private bool _canceling;

    [Dependency]
    public IStatisticsServiceHost StatisticsService { get; set; }


    [Dependency]
    public IResultItemsServiceHost ResultItemsService { get; set; }

	  protected override void OnContainerSet()
    {
      // StartRepair relies on this backend having been resolved here once the container is
      // assigned.
      DeviceOptimizationBackend = Container.Resolve<IDeviceOptimizationBackend>();
    }


    public DefaultResponse StartRepair(RepairStartRepairArgs args)
    {
      Log.Info(LogModule.ServiceRepair, "Got start scan command");
      var res = new DefaultResponse();
      if (!IsBusy())
      {
        var repairEnabled = _repairFeatures.All(repairFeature => ServiceHelper.IsFeatureEnabled(repairFeature, Container));

        Log.Info(LogModule.ServiceRepair, string.Format("RepairFeature is enabled: {0}", repairEnabled));
        if (repairEnabled)
        {
          Log.Info(LogModule.ServiceRepair, "StartRepair -> Start");
          // Success is returned as soon as the thread is started, so a selection timeout or a
          // backend failure does not show in this response.
          _scanThread = TaskFactory.Start("RepairThread", ThreadPriority.Lowest,
            () =>
            {
              // On timeout the thread exits without launching the backend and leaves the counters
              // unchanged.
              if (!WaitForSelectionComplete())
              {
                Log.Error(
                  LogModule.ServiceRepair,
                  "Selection of items didn't end in time, optimization is cancelled.");
                return;
              }

              if (Container.IsRegistered<IOnWatchService>())
              {
                Container.Resolve<IOnWatchService>().ClearMaintenanceData();
              }

              DeviceOptimizationBackend.StartProcessAndWait(CreateParams());
            }
          );
          res.Response = EResponse.Success;
        }
        else
        {
          Log.Info(LogModule.ServiceRepair, "StartRepair -> Not allowed");
          res.Response = EResponse.NotAllowed;
        }
      }
      else
      {
        Log.Info(LogModule.ServiceRepair, "StartRepair -> Busy");
        res.Response = EResponse.Busy;
      }

      return res;
    }

    /// <summary>
    /// Wait max 30s for the selection process to complete -> Timeout 30s
    /// </summary>
    private bool WaitForSelectionComplete()
    {
      for (int i = 0; i < 300; ++i)
      {
        // The status is checked before each sleep, so if selection is already Ready the method
        // returns without waiting.
        if (ResultItemsService.GetStatusSetCategoryItemsChecked().Response == EResponse.Ready)
        {
          return true;
        }
        Thread.Sleep(100);
      }

      return false;
    }

    private string CreateParams()
    {
      string param = "/Cleaner";

      // This scans every cleaner except web_cheap. The first one whose last scan was canceled
      // appends the flag once and ends the loop, so the result is either "/Cleaner" or "/Cleaner
      // /canceled".
      CleanerName[] cleaners = (CleanerName[])Enum.GetValues(typeof(CleanerName));
      for (int iCleaner = 0; iCleaner < cleaners.Length; iCleaner++)
      {
        if (cleaners[iCleaner] != CleanerName.web_cheap)
        {
          var responseGetCleaner = StatisticsService.GetCleaner(new StatisticsGetCleanerArgs
          {
            Name = cleaners[iCleaner].ToString()
          });

          if (responseGetCleaner.LastScanCanceled)
          {
            param += " /canceled";
            break;
          }
        }
      }

      return param;
    }


    protected override void ProcessOnOutputDataReceived(object sender, DataReceivedEventArgs dataReceivedEventArgs)
    {
      if (string.IsNullOrWhiteSpace(dataReceivedEventArgs.Data))
      {
        return;
      }

      Log.Verbose(LogModule.ServiceRepair, Name + " executable progress: " + dataReceivedEventArgs.Data);

      string[] splitInput = dataReceivedEventArgs.Data.Split(',');

      // Lines with fewer than four comma-separated fields are ignored, and any fields past the
      // fourth are unused. A field that fails to parse sets its counter to 0, because TryParse
      // writes 0 on failure.
      if (splitInput.Length >= 4)
      {
        lock (_statisticsSync)
        {
          // Data we need is sent by the cleaner in this order - checked files,checked size,removed files,removed size
          long.TryParse(splitInput[0], out _checkedFiles);
          long.TryParse(splitInput[1], out _checkedSize);
          long.TryParse(splitInput[2], out _repairedFiles);
          long.TryParse(splitInput[3], out _repairedSize);
        }
      }
    }

    public DefaultResponse CancelRepair()
    {
      _canceling = true;

      return CancelDeviceOptimizer();
    }

    public RepairStatusResponse GetStatus()
    {
      // The counters are read here outside the lock, so the logged values can differ from the ones
      // returned below.
      Log.Spam(LogModule.ServiceRepair, "GetStatus: <" + GetType().Name + "> " + _repairedFiles + " " + _repairedSize);
      var response = new RepairStatusResponse();

      lock (_statisticsSync)
      {
        response.TotalRepairedItems = _repairedFiles;
        response.TotalRepairedSize = _repairedSize;

        response.CheckedRepairItems = _checkedFiles;
        response.CheckedRepairSize = _checkedSize;
      }

      if (IsBusy())
      {
        // _canceling is not locked, so a cancel that races with this read may show as Running for
        // one poll.
        response.Response = _canceling ? EResponse.Canceling : EResponse.Running;
      }
      else
      {
        _canceling = false;
        response.Response = EResponse.Ready;
      }

      return response;
    }
  }
}
