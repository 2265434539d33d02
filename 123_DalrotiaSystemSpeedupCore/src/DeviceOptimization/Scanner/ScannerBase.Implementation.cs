/*
 * Runs a scan for cleaners that bring their own scanning backends, buffering found rows in memory
 * and writing them to per-content database tables. StartScan starts a worker thread that loads
 * exclusions, resets the checked stores and then starts an inner thread that runs each registered
 * backend, passing this object as the callback for found items. While the inner thread runs, the
 * worker flushes the buffers about every 500 ms; when it ends, the worker flushes what is left,
 * applies the checked stores and records statistics. Rows pass from the backend threads to the
 * worker through _scanResults, which both sides lock, and each content must be registered with
 * AddItemContent before rows for it arrive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Host.Services;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.DeviceOptimization.Scanner
{
  // Base class used to implement a cleaner that has its own implementation
  // of scanning/repairing contrary to the generic cleaner that uses the definition files
  public abstract class ScannerNativeBase : ScannerBase, IScannerServiceHost, ICleanerScanCallback
  {
    /// <summary>
    /// Created over DatabaseService in OnContainerSet and loaded for CleanerName by LoadExclusions
    /// at the start of each scan.
    /// </summary>
    protected CleanerDynamicExclusions DynamicExclusions;
    protected int SessionId; // the last session id (sent by UI) used when calling a StartScan
    protected LicenseFeature AnalyseFeature;
    protected LicenseFeature AnalyseFullFeature;
    /// <summary>
    /// Built only for ClickFix scans, null for other modes, and cleared again once a scan finishes
    /// normally.
    /// </summary>
    protected OneClickFixMapping OneClickFixMapping;

    /// <summary>
    /// The outer worker of the current scan; ScanIsBusy checks it, and the worker sets it back to
    /// null as its last step.
    /// </summary>
    private Thread _scanThread;
    private bool _skipCreatedWithin;
    private int _skipCreatedWithinRange;
    /// <summary>
    /// When set, rows are written with update-or-insert keyed on EntryKey and each batch's counted
    /// growth is scaled down.
    /// </summary>
    private bool _scanRemoveDuplicates;
    /// <summary>
    /// The Default totals count only rows whose RuleChecked column is true, while the All totals
    /// count every row kept; StartScan resets all four to zero.
    /// </summary>
    private long _scanDefaultItemsCount;
    private long _scanDefaultItemsSize;
    private long _scanAllItemsCount;
    private long _scanAllItemsSize;
    /// <summary>
    /// Filled once, on first use, by the subclass's RegisterBackends.
    /// </summary>
    private Dictionary<string, ICleanerBackend> _scanBackends;

    /// <summary>
    /// Per-content buffer of rows not yet written, the table they go to and the checked store for
    /// that content.
    /// </summary>
    protected class ScannerData
    {
      public string ScanResultsTableName;
      public readonly List<TableRowItem> Items = new List<TableRowItem>(100);
      public readonly CleanerCheckedStore CheckedStore = new CleanerCheckedStore();

      public ScannerData(string tableName)
      {
        ScanResultsTableName = tableName;
      }
    }
    protected Dictionary<CleanerItemContent, ScannerData> _scanResults = new Dictionary<CleanerItemContent, ScannerData>();

    protected readonly CleanerExclusions Exclusions = new CleanerExclusions();
    /// <summary>
    /// Starts true, is set false when a scan starts and true by CancelScan; UpdateStatistics stores
    /// it as 1 or 0.
    /// </summary>
    private bool _canceled = true;
    /// <summary>
    /// Key of the backend now scanning; AddToScanResults stamps it on rows that carry no backend.
    /// </summary>
    protected string ActiveBackend = string.Empty;

    protected abstract void RegisterBackends(Dictionary<string, ICleanerBackend> backends);
    protected abstract void UnloadExclusions();
    protected abstract bool IsScannerModeSupported(MasterScannerMode mode);
    protected abstract void OnItemFound(ICleanerItem item);

    /// <summary>
    /// Adding the same content twice throws, and AddToScanResults throws for a content never added;
    /// contents added before OnContainerSet also get their checked store initialised there.
    /// </summary>
    protected void AddItemContent(CleanerItemContent itemContent, string tableName)
    {
      _scanResults.Add(itemContent, new ScannerData(tableName));
    }

    /// <summary>
    /// Called by the worker after all backends finish and before the final forced flush, so rows it
    /// buffers are still written.
    /// </summary>
    protected Action OnScanEnd;

    /// <summary>
    /// Does nothing when no IAcpService is registered in the container.
    /// </summary>
    private void NotifyScanFinish()
    {
      if (Container.IsRegistered<IAcpService>())
      {
        Container.Resolve<IAcpService>().NotifyScanFinished(this);
      }
    }

    private void NotifyScanStart()
    {
      if (Container.IsRegistered<IAcpService>())
      {
        Container.Resolve<IAcpService>().NotifyScanStarted(this);
      }
    }

    protected bool ScanIsBusy()
    {
      bool retVal = CleanerCommonUtils.ThreadIsBusy(ref _scanThread);
      Log.Spam(LogModule.Cleanup, "ScanIsBusy: <" + GetType().Name + "> " + retVal);
      return retVal;
    }

    /// <summary>
    /// The first call creates the dictionary and lets the subclass fill it; later calls return the
    /// same instance.
    /// </summary>
    protected Dictionary<string, ICleanerBackend> GetScanBackends()
    {
      if (_scanBackends == null)
      {
        _scanBackends = new Dictionary<string, ICleanerBackend>();
        RegisterBackends(_scanBackends);
      }

      return _scanBackends;
    }

    //flush to database scan results
    protected void FlushDbItems(bool forceInsert, ScannerData scannerData)
    {
      Log.Spam(LogModule.Cleanup, "UpdateDb: <" + GetType().Name + ">");
      List<Dictionary<string, string>> list = null;

      ////update db
      var items = 0;
      lock (_scanResults)
      {
        items = scannerData.Items.Count;
        // Reads as (fewer than five and not forced) or empty: a batch of 3 waits unless
        // forceInsert is true, and an empty buffer is never written.
        if (items < 5 && !forceInsert || items <= 0)
        {
          return;
        }

        // The rows are copied out and the buffer cleared under the lock, so backends can keep
        // adding while the slower database write runs outside it.
        list = scannerData.Items.Select(item => item.Data).ToList();
        scannerData.Items.Clear();
      }

      if (list == null)
      {
        return;
      }

      Log.Verbose(LogModule.Cleanup,
        "UpdateDb: <" + GetType().Name + $">: Flushing {items} items");

      // update UI statistics
      Func<Dictionary<string, string>, long> getFileSize = (fields) =>
      {
        // Rows without a FileSize column add 0 to the size totals.
        return fields.ContainsKey(CleanerFileItemsColumn.FileSize.ToString())
          ? TableHelper.ToLong(fields[CleanerFileItemsColumn.FileSize.ToString()])
          : 0;
      };

      // Rows modified within the skip range are left out; the others keep their ModifiedTime, which the
      // host's item queries read for the same setting.
      list = list.Where(item => !SkipItemFromResults(item)).ToList();
      // Earlier totals are kept so the scaling below applies to this batch only: 100 items before
      // and a batch of 40 gives 100 + round(38) = 138, not round(140 × 0.95).
      long prevDefaultCount = _scanDefaultItemsCount, prevDefaultSize = _scanDefaultItemsSize;
      long prevAllCount = _scanAllItemsCount, prevAllSize = _scanAllItemsSize;
      foreach (var i in list)
      {
        _scanAllItemsCount++;
        _scanAllItemsSize += getFileSize(i);
      }

      foreach (var i in list.Where(item => !IgnoreItemForStatistics(item)))
      {
        _scanDefaultItemsCount++;
        _scanDefaultItemsSize += getFileSize(i);
      }

      if (_scanRemoveDuplicates)
      {
        // note that insert can update items if existing to get the latest records; the 0.95 factor
        // scales only this batch's additions, not the running totals
        _scanDefaultItemsCount = prevDefaultCount + (long)Math.Round((_scanDefaultItemsCount - prevDefaultCount) * 0.95);
        _scanDefaultItemsSize = prevDefaultSize + (long)Math.Round((_scanDefaultItemsSize - prevDefaultSize) * 0.95);
        _scanAllItemsCount = prevAllCount + (long)Math.Round((_scanAllItemsCount - prevAllCount) * 0.95);
        _scanAllItemsSize = prevAllSize + (long)Math.Round((_scanAllItemsSize - prevAllSize) * 0.95);

        // update on english object name because a value could have multiple different translations
        var keys = new List<Dictionary<string, string>>();
        foreach (var i in list)
        {
          // Each key holds only EntryKey, so a row lacking that column throws here.
          keys.Add(new Dictionary<string, string> { { CleanerFileItemsColumn.EntryKey.ToString(), i[CleanerFileItemsColumn.EntryKey.ToString()] } });
        }
        DatabaseService.BulkUpdateInsert(scannerData.ScanResultsTableName, list, keys);
      }
      else
      {
        // Without duplicate removal, rows are inserted as they are with no key matching.
        DatabaseService.BulkInsert(scannerData.ScanResultsTableName, list);
      }
    }

    protected void ClearDb(string tableName)
    {
      Log.Info(LogModule.Cleanup, "ClearDb: <" + GetType().Name + ">");
      DatabaseService.Clear(tableName);
    }

    /// <summary>
    /// The base runs first, then exclusions are set up and a checked store is initialised for each
    /// content registered so far; contents added after this get no Init here.
    /// </summary>
    protected override void OnContainerSet()
    {
      base.OnContainerSet();

      Exclusions.Init(Container);
      DynamicExclusions = new CleanerDynamicExclusions(DatabaseService);

      foreach (var i in _scanResults)
      {
        i.Value.CheckedStore.Init(i.Key, DatabaseService, LicenseService);
      }
    }

    private void InitStatistics()
    {
      // Stamps the scan start in local time, to the minute, under General/LastScan.
      SettingsService.SetValue(new SettingsSetArgs
      {
        Section = "General",
        Key = "LastScan",
        Value = DateTime.Now.ToString("yyyy-MM-ddTHH:mm")
      });
    }

    private void UpdateStatistics()
    {
      // Each statistics key is the cleaner name followed by the statistics key name; the found
      // counts written are the All totals, not the checked ones.
      var cleaner = CleanerName.ToString();

      // statistics internal db
      DbAccessHelper.WriteLongValue(DatabaseService, DbTable.CleanerStatistics.ToString(), cleaner + StatisticsServiceKey.LastScanTimestamp,
        TimestampHelper.DateTimeToUnixTimestamp(DateTime.Now));
      DbAccessHelper.WriteLongValue(DatabaseService, DbTable.CleanerStatistics.ToString(), cleaner + StatisticsServiceKey.LastScanCanceled,
        _canceled ? 1 : 0);
      DbAccessHelper.WriteLongValue(DatabaseService, DbTable.CleanerStatistics.ToString(), cleaner + StatisticsServiceKey.LastScanProduct,
        (long)ServiceHelper.GetProduct(LicenseService));
      DbAccessHelper.WriteLongValue(DatabaseService, DbTable.CleanerStatistics.ToString(), cleaner + StatisticsServiceKey.LastScanFoundItems,
        _scanAllItemsCount);
      DbAccessHelper.WriteLongValue(DatabaseService, DbTable.CleanerStatistics.ToString(), cleaner + StatisticsServiceKey.LastScanFoundSize,
        _scanAllItemsSize);

      // update ame status possibly
      ServiceHelper.UpdateAmeStatus(Container, false);
    }

    private bool IgnoreItemForStatistics(Dictionary<string, string> item)
    {
      // Rows not marked RuleChecked are left out of the Default totals; a row without that column
      // throws here.
      return !TableHelper.ToBool(item[CleanerFileItemsColumn.RuleChecked.ToString()]);
    }

    private bool SkipItemFromResults(Dictionary<string, string> item)
    {
      var skip = false;
      var keyExists = item.ContainsKey("ModifiedTime");
      // Both flags are evaluated with &, which gives the same result as && here.
      if (_skipCreatedWithin & keyExists)
      {
        // With a 30-day range, a row modified 10 days ago is skipped and one modified 45 days ago
        // is kept; a ModifiedTime in the future gives a negative span and is skipped too.
        skip = (DateTime.Now - TableHelper.ToDateTime(item["ModifiedTime"])).TotalDays <= _skipCreatedWithinRange;
      }

      return skip;
    }

    protected void AddToScanResults(CleanerItemContent itemContent, TableRowItem data)
    {
      lock (_scanResults)
      {
        // A missing or empty Backend column is filled with ActiveBackend, so rows from other code
        // keep their own value.
        if (!(data.ContainsKey(CleanerFileItemsColumn.Backend.ToString()) &&
              !string.IsNullOrEmpty(data[CleanerFileItemsColumn.Backend.ToString()].ToString())))
        {
          data[CleanerFileItemsColumn.Backend.ToString()] = ActiveBackend;
        }
        _scanResults[itemContent].Items.Add(data);
      }
    }

    public DefaultResponse GetStatus()
    {
      Log.Spam(LogModule.Cleanup, "GetStatus: <" + GetType().Name + "> " + ScanIsBusy());

      return new DefaultResponse
      {
        Response = ScanIsBusy() ? EResponse.Busy : EResponse.Idle
      };
    }

    public ScannerStatisticsResponse GetStatistics()
    {
      Log.Spam(LogModule.Cleanup, "GetStatistics: <" + GetType().Name + "> " + ScanIsBusy());

      // The totals change only when a flush runs, so they can trail the backends by one flush
      // cycle and by batches of fewer than five rows.
      return new ScannerStatisticsResponse
      {
        Response = ScanIsBusy() ? EResponse.Busy : EResponse.Idle,
        TotalFoundItems = _scanAllItemsCount,
        TotalFoundSize = _scanAllItemsSize,
        CheckedFoundItems = _scanDefaultItemsCount,
        CheckedFoundSize = _scanDefaultItemsSize
      };
    }

    protected virtual void LoadExclusions()
    {
      DynamicExclusions.Load(CleanerName);
    }

    protected void ResetCheckScanDataExists()
    {
      //Reset CheckScanDataExists as there is new scan data
      var cleanerRegKey = Path.Combine(GlobalDefinitions.RegKey, "Scanner");
      // A missing value reads as 1, and 1 is written only when the stored value differs.
      var deleteScanDataExistErrNumber = RegistryHelper.ReadInteger(cleanerRegKey, "CheckScanDataExists", 1);

      if (deleteScanDataExistErrNumber != 1)
      {
        RegistryHelper.WriteInteger(cleanerRegKey, "CheckScanDataExists", 1);
      }
    }

    /// <summary>
    /// Returns at once: IncorrectState while a scan runs, NotUsed when the feature is off or the
    /// mode unsupported, otherwise ScanStarted before any scanning has happened.
    /// </summary>
    public virtual DefaultResponse StartScan(ScannerStartScanArgs args)
    {
      Log.Info(LogModule.HostDeviceOptimization, "Got start scan command");
      var result = new DefaultResponse();

      // This reset happens even when the scan is then refused.
      ResetCheckScanDataExists();

      if (!ScanIsBusy())
      {
        // check license
        var analyseFeatureAvailable = ServiceHelper.IsFeatureEnabled(AnalyseFeature, Container);
        Log.Info(LogModule.HostDeviceOptimization, "AnalyseFeature is enabled: " + analyseFeatureAvailable);
        if (analyseFeatureAvailable && IsScannerModeSupported(args.Mode))
        {
          Log.Info(LogModule.Cleanup, "StartScan <" + GetType().Name + "> -> Start");
          var scanStartTime = DateTime.Now;

          // update cleaner info
          _canceled = false;
          // reset item count and sizes
          _scanDefaultItemsCount = 0;
          _scanDefaultItemsSize = 0;
          _scanAllItemsCount = 0;
          _scanAllItemsSize = 0;

          // store session id
          SessionId = args.SessionId;

          // load ui settings
          _skipCreatedWithin = ServiceHelper.ReadSetting(SettingsService, "Scanner", "SkipCreatedWithinEnabled", "0") == 1;
          // The range is in days, 30 when unset, and is compared in SkipItemFromResults.
          _skipCreatedWithinRange = ServiceHelper.ReadSetting(SettingsService, "Scanner", "SkipCreatedWithin", "30");
          _scanRemoveDuplicates = ServiceHelper.ReadSetting(SettingsService, "Scanner", "RemoveDuplicates", "1") == 1;

          // main thread that starts scanning workers
          _scanThread = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, args.Priority, delegate
          {
            // preparation thread (worker)
            NotifyScanStart();
            try
            {
              Log.Verbose(LogModule.Cleanup, "ScanThread preparing");

              // load exclusions
              LoadExclusions();

              // update app state
              InitStatistics();

              // load one click fix mapping (used to resolve matching destinations with what OCF handles)
              OneClickFixMapping = args.Mode == MasterScannerMode.ClickFix
                ? new OneClickFixMapping(@"sdf\OneClickFixMapping.sdf", Container.Resolve<IDefinitionFileLoaderBackend>(),
                    ServiceHelper.GetProduct(LicenseService) == LicenseProduct.MacDevice)
                : null;

              // init the checked store (to know previous state)
              foreach (var item in _scanResults)
              {
                // Every checked store is reset before the backends run, and applied again once all
                // rows are flushed.
                item.Value.CheckedStore.Reset();
              }

              Log.Verbose(LogModule.Cleanup, "ScanThread scanning");

              // scan thread
              var thread = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, args.Priority, delegate
              {
                try
                {
                  foreach (var i in GetScanBackends())
                  {
                    Log.Verbose(LogModule.Cleanup, "ScanForItems start: " + i.Key);
                    ActiveBackend = i.Key;
                    // Passing this makes the backend report items through OnNewItem and progress
                    // through OnProgress.
                    i.Value.ScanForItems(this, args.SessionId, args.Mode);
                    Log.Verbose(LogModule.Cleanup, "ScanForItems finished: " + i.Key);

                    // Cancellation is checked only between backends; a backend already running is
                    // stopped through its own CancelScan.
                    if (_canceled)
                    {
                      break;
                    }
                  }
                }
                catch (Exception ex)
                {
                  Log.Error(LogModule.Cleanup, "ScanForItems failed: " + ex.Message + " " + ex.StackTrace);
                  var exception = ex.InnerException;
                  while (exception != null)
                  {
                    Log.Error(LogModule.Cleanup, "innerException: " + exception.Message + "\n" + exception.StackTrace + "\n");
                    exception = exception.InnerException;
                  }
                }
              });

              // update db thread (flush)
              do
              {
                // update db thread (flush)
                foreach (var i in _scanResults)
                {
                  FlushDbItems(false, i.Value);
                }
              }
              while (!thread.Join(500));

              // mandatory: wait for scan thread to finish

              Log.Verbose(LogModule.Cleanup, "ScanThread: done");

              // after scan
              if (OnScanEnd != null)
              {
                OnScanEnd();
              }

              foreach (var results in _scanResults)
              {
                Log.Verbose(LogModule.Cleanup, "ScanThread saving found items");

                // flush any remained scanned items
                FlushDbItems(true, results.Value);

                Log.Verbose(LogModule.Cleanup, "ScanThread finalizing");

                // apply checked changes
                results.Value.CheckedStore.Apply();
              }

              // update ui info
              UpdateStatistics();

              // unload exclusions
              UnloadExclusions();

              // free one click fix
              OneClickFixMapping = null;
            }
            catch (Exception ex)
            {
              // Any failure while preparing, flushing or finishing cancels the scan, and the
              // statistics update and exclusion unloading after it are skipped.
              Log.Error(LogModule.Cleanup, "Scan thread error: " + ex.Message);
              Log.Error(LogModule.Cleanup, "Canceling scan because of unrecoverable errors");
              CancelScan();
            }
            Log.Verbose(LogModule.Cleanup, "ScanThread finished");
            // These steps run whether or not the scan failed, leaving the scanner free for the
            // next StartScan.
            ActiveBackend = string.Empty;
            NotifyScanFinish();
            Log.Info(LogModule.Cleanup, "Scan finished - time: " + (DateTime.Now - scanStartTime).TotalSeconds + " seconds");
            _scanThread = null;
          });

          result.Response = EResponse.ScanStarted; // the answer the worker's ScannerCommand waits on
        }
        else
        {
          Log.Info(LogModule.Cleanup, "StartScan <" + GetType().Name + "> -> Not needed");
          result.Response = EResponse.NotUsed;
        }
      }
      else
      {
        Log.Info(LogModule.Cleanup, "StartScan <" + GetType().Name + "> -> Busy");
        result.Response = EResponse.IncorrectState;
      }

      return result;
    }

    /// <summary>
    /// Always answers Ok, whatever the arguments.
    /// </summary>
    public DefaultResponse ScanCanBeStarted(ScannerStartScanArgs args)
    {
      return new DefaultResponse
      {
        Response = EResponse.Ok
      };
    }

    /// <summary>
    /// Sets the flag, then cancels every backend on a separate task so the caller is not blocked;
    /// returns Failed when no scan is running.
    /// </summary>
    public DefaultResponse CancelScan()
    {
      var result = new DefaultResponse();

      // scan thread
      if (ScanIsBusy())
      {
        Log.Info(LogModule.Cleanup, "CancelScan <" + GetType().Name + "> canceling");
        _canceled = true;

        TaskFactory.Start("CancelScan", delegate
        {
          foreach (var i in GetScanBackends().Values)
          {
            i.CancelScan();
          }
        });

        result.Response = EResponse.Ok;
      }
      else
      {
        Log.Warning(LogModule.Cleanup, "CancelScan <" + GetType().Name + "> not running");
        result.Response = EResponse.Failed;
      }

      return result;
    }

    // callbacks from backends
    public void OnNewItem(ICleanerItem item)
    {
      // A null item is logged and dropped, and an exception from OnItemFound is logged and
      // swallowed so the backend's scan goes on.
      try
      {
        if (item == null)
        {
          Log.Error(LogModule.HostDeviceOptimization, "OnNewItem bad item");
          return;
        }
        OnItemFound(item);
      }
      catch (Exception ex)
      {
        Log.Error(LogModule.Cleanup, "OnNewItem <" + GetType().Name + ">: " + ex.Message);
      }
    }

    /// <summary>
    /// Progress is only logged; nothing is stored or passed on.
    /// </summary>
    public void OnProgress(string location)
    {
      Log.Spam(LogModule.Cleanup, "OnProgress <" + GetType().Name + "> " + location);
    }
  }
}
