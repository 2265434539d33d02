namespace Dalrotia.SystemSpeedup.Core.DeviceOptimization.Command
{
  using System;
  using System.Linq;
  using System.Threading;
  using Dalrotia.Optimizer.Common.Tools;
  using Dalrotia.SystemSpeedup.Core.Common.Library;
  using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
  using Dalrotia.SystemSpeedup.Core.Services.Interface;
  using Microsoft.Practices.Unity;
  using Log = Dalrotia.SystemSpeedup.Core.Common.Library.Log;
  using LogModule = Dalrotia.SystemSpeedup.Core.Common.Library.LogModule;

  /// <summary>
  /// Implements IDeviceOptimizationCommand interface to provide support for cleaning items identified by the cleaners.
  /// </summary>
  public class CleanerCommand : IDeviceOptimizationCommand
  {
    /// <summary>
    /// The currently active device optimization backend
    /// </summary>
    private IDeviceOptimizationBackend _deviceOptimizationBackend;

    private bool _initialized;

    private bool _canceled;

    private IRepairServiceHost _cleaner;

    /// <summary>
    /// Gets or sets the conainer used to resolve the dependencies
    /// </summary>
    [Dependency]
    public IUnityContainer Container { get; set; }

    /// <summary>
    /// Executes the command with the specified arguments
    /// </summary>
    /// <param name="args">The arguments passed to the command</param>
    /// <returns>True if the cleaning was successfully completed or false otherwise</returns>
    public bool Execute(string[] args)
    {
      if (!_initialized)
      {
        // If resolving fails, _initialized stays false and _cleaner null, so the StartRepair call
        // below throws and Execute returns false.
        this.ResolveDependencies();
      }

      // Parse snapshot argument
      var snapshotArg = args.Length >= 2 ? args[1] : "0";
      int snapshotId;
      int.TryParse(snapshotArg, out snapshotId);

      // Try to clean
      this._canceled = false;
      try
      {
        var response = this._cleaner.StartRepair(new RepairStartRepairArgs
        {
          ScanWasCanceledBefore = args.Contains("/canceled", StringComparer.InvariantCultureIgnoreCase),
          SnapshotId = snapshotId
        });

        if (response.Response != EResponse.Ok) throw new Exception("Failed to start repair, response: " + response.Response.ToString());

        RepairStatusResponse status = null;
        do
        {
          // The cleanup should be already in progress, we wait for it to finish
          Thread.Sleep(300);
          // Polled every 300 ms; each poll writes one line of checked items, checked size,
          // repaired items and repaired size.
          status = this._cleaner.GetStatus();

          Log.Info(LogModule.Cleanup, string.Format("Total cleaned: " + status.TotalRepairedItems));
          this._deviceOptimizationBackend.WriteToConsoleOut(string.Join(",",
            new [] {
            status.CheckedRepairItems.ToString(),
            status.CheckedRepairSize.ToString(),
            status.TotalRepairedItems.ToString(),
            status.TotalRepairedSize.ToString()
            }));

        }
        while (!this._canceled && status.Response == EResponse.Busy);

        if (this._canceled || status.Response != EResponse.Repair_Idle) throw new Exception("Repair did not complete, response: " + status.Response.ToString());
      }
      catch (Exception ex)
      {
        Log.Error(LogModule.Cleanup, "Failed to clean items, error = " + ex.Message);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Cancels the repair currently in progress
    /// </summary>
    public void Cancel()
    {
      if (!this._initialized)
      {
        // Nothing is resolved yet, so there is no repair to cancel.
        return;
      }

      this._canceled = true;
      this._cleaner.CancelRepair();
    }

    /// <summary>
    /// Configures the command to work with a specific cleaner
    /// </summary>
    /// <param name="cleanerName">The name of the cleaner</param>
    /// <returns>True if the cleaner is supported or false otherwise</returns>
    public bool SetCleaner(CleanerName cleanerName)
    {
      // Always accepts; the cleaner used is the one resolved from the container.
      return true;
    }


    /// <summary>
    /// Resolves the dependencies of the current instance from the container
    /// </summary>
    private void ResolveDependencies()
    {
      try
      {
        this._deviceOptimizationBackend = this.Container.Resolve<IDeviceOptimizationBackend>();

        this._cleaner = this.Container.Resolve<Cleaner>();

        this._initialized = true;
      }
      catch (Exception ex)
      {
        Log.Error(LogModule.Cleanup, "Cannot resolve cleaner: " + ex.Message);
      }
    }
  }
}
