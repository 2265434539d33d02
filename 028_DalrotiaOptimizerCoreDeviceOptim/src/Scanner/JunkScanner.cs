/*
 * Scans for junk files through a single backend and turns each kept file item into a file result
 * row. OnItemFound only queues items in _resultCache, which is guarded by locking on the list
 * itself. A below-normal-priority task, started by StartScan, drains that queue in passes about
 * every 500 ms, drops excluded locations and builds rows in parallel. Stop is set as the scan-end
 * handler: it signals _stop and waits for the task. After the signal the task keeps draining until
 * the queue is empty, so items queued late still become rows.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Common.Tools.Extensions;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Host.Database;
using Dalrotia.Optimizer.Core.Host.Services.Utilities;
using Dalrotia.Optimizer.Core.Services.Interface;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrotia.Optimizer.Core.DeviceOptimization.Scanner
{
  // Observable scanner
  public class JunkScanner : ScannerNativeBase
  {
    #region (constructors)

    /// <summary>
    /// Scanner class for junks
    /// </summary>
    public JunkScanner()
      : base()
    {
      // Store cleaner name specific values
      CleanerName = CleanerName.Junk;
      // File items are the only content kind this scanner reports, registered under the name
      // "CleanerFileItems".
      AddItemContent(CleanerItemContent.File, "CleanerFileItems");

      // License features
      AnalyseFeature = LicenseFeature.FeatureDeleteTempFilesQuick;
      AnalyseFullFeature = LicenseFeature.FeatureDeleteTempFiles;
    }

    #endregion (constructors)

    #region (members)

    /// <summary>
    /// Background drainer for _resultCache. StartScan creates it, and the task sets this field back
    /// to null in its own finally block when it ends.
    /// </summary>
    Task _cacheTask;
    /// <summary>
    /// Created unsignalled and reset at every StartScan, so a stop signal from an earlier scan does
    /// not end the new drain loop at once.
    /// </summary>
    readonly ManualResetEvent _stop = new ManualResetEvent(false);

    /// <summary>
    /// Found file items, each paired with the backend name that was active when it arrived.
    /// OnItemFound fills it and ProcessResultCache empties it, both under a lock on this list.
    /// </summary>
    readonly List<Tuple<ICleanerFileItem, string>> _resultCache = new List<Tuple<ICleanerFileItem, string>>();


    #endregion (members)

    #region (methods)

    protected override void RegisterBackends(Dictionary<string, ICleanerBackend> backends)
    {
      // The backend is resolved from the container under the cleaner's name and stored under that
      // same key.
      backends.Add(CleanerName.ToString(), Container.Resolve<ICleanerBackend>(CleanerName.ToString()));
    }

    /// <summary>
    /// load the exclusions for this scan type
    /// </summary>
    protected override void LoadExclusions()
    {
      // A load failure is logged and swallowed, so the scan still runs. In that case
      // base.LoadExclusions is skipped, because it comes after the call that threw.
      try
      {
        Exclusions.Load(ExclusionType.FilesIs, SessionId);
        base.LoadExclusions();
      }
      catch (Exception e)
      {
        Log.Error(LogModule.DeviceOptimization, "Can't load exlusions " + ExclusionType.FilesIs + ": " + e.Message);
      }
    }

    protected override void UnloadExclusions()
    {
      Exclusions.Unload(ExclusionType.FilesIs);
    }

    public override DefaultResponse StartScan(ScannerStartScanArgs args)
    {
      // Clears any earlier stop signal and starts the drainer before the base scan begins
      // producing items.
      _stop.Reset();
      _cacheTask = new Task(ProcessResultCache);
      _cacheTask.Start();
      // Installed before base.StartScan so the handler is already in place when the scan ends.
      OnScanEnd = Stop;
      var res = base.StartScan(args);
      return res;
    }

    void Stop()
    {
      _stop.Set();
      // Copied to a local because the task nulls _cacheTask in its finally block; the local cannot
      // turn null between the check and Wait.
      Task cacheTask = _cacheTask;
      if (cacheTask != null)
      {
        cacheTask.Wait();
      }
    }

    void ProcessResultCache()
    {
      try
      {
        // make thread less important
        Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;

        List<Tuple<ICleanerFileItem, string>> toFix = new List<Tuple<ICleanerFileItem, string>>();
        // Each pass swaps all queued items into toFix under the lock and then works on the copy,
        // so OnItemFound is blocked only for the swap. The loop goes on until stop is signalled
        // and the queue is found empty.
        do
        {
          lock (_resultCache)
          {
            toFix.AddRange(_resultCache);
            _resultCache.Clear();
          }

          ParallelOptions options = new ParallelOptions();
          // Leaves one processor free: 8 processors give 7 workers, while 1 processor gives 1
          // because a degree of 0 is not allowed.
          options.MaxDegreeOfParallelism = Math.Max(1, Environment.ProcessorCount - 1);
          Parallel.For(0, toFix.Count, options, i =>
            {
              ICleanerFileItem item = toFix[i].Item1;
              string backend = toFix[i].Item2;

              // Check if some critical file is found by the junks scan so some files
              // can be excluded. Also removes ./, ./../ tokens
              string location = CleanerItemHelper.GetLocation(item);
              // An item matching either the loaded or the dynamic FilesIs exclusions produces no
              // row.
              if (Exclusions.Match(ExclusionType.FilesIs, location) || DynamicExclusions.Match(ExclusionType.FilesIs, location))
              {
                Log.Verbose(LogModule.JunkScanner, "OnItemFound File: " + item.FileName + " is excluded");
                return;
              }

              TableRowItem row = new TableRowItem();
              // For a directory the name joins the path, e.g. FilePath "C:\Temp" and FileName
              // "cache" give Path "C:\Temp\cache" and an empty FileName.
              bool isDir = (item.Attributes & (uint)FileAttributes.Directory) > 0;

              // Use datebase constant to access the columns
              row[CleanerFileItemsColumn.Backend] = backend; // Target
              row[CleanerFileItemsColumn.RuleCategory] = item.RuleCategory;
              row[CleanerFileItemsColumn.RuleSubcategory] = item.RuleSubcategory;
              // The user's check starts equal to the rule's check; any nonzero Checked counts as
              // checked.
              row[CleanerFileItemsColumn.RuleChecked] = row[CleanerFileItemsColumn.UserChecked] = item.Checked != 0; // Check
              row[CleanerFileItemsColumn.Path] = isDir ? Path.Combine(item.FilePath, item.FileName) : item.FilePath;
              row[CleanerFileItemsColumn.FileName] = isDir ? "" : item.FileName;
              row[CleanerFileItemsColumn.FileSize] = item.Size;
              row[CleanerFileItemsColumn.Attributes] = item.Attributes;
              row[CleanerFileItemsColumn.Warning] = item.Warning;
              // Lowercased so entry keys of the same file compare equal regardless of case.
              row[CleanerFileItemsColumn.EntryKey] = item.FullFileName.ToLower(); // Full includes filename already
              row["ModifiedTime"] = item.ModifiedTime;

              // Add to result list
              AddToScanResults(CleanerItemContent.File, row);
            });

          // Emptied so the next pass only holds newly swapped items.
          toFix.Clear();
        } while (!_stop.WaitOne(500) || _resultCache.Count != 0);
      }
      finally
      {
        // Restores priority because the task runs on a reused thread-pool thread.
        Thread.CurrentThread.Priority = ThreadPriority.Normal;
        _cacheTask = null;
      }
    }

    /// <summary>
    /// Called for every found item. Mapping and type checks are done here, and the rest of the work
    /// is deferred to ProcessResultCache.
    /// </summary>
    protected override void OnItemFound(ICleanerItem item)
    {
      /* Note: the OnItemFound is called in the scan loop of
       * the cleaner backend. The thread loading the files waits
       * until this function returns and cannot stop until this
       * function have finished.
       */
      if (item is ICleanerFileItem)
      {
        // When a one-click mapping is set and rejects the item, the item is dropped before it is
        // queued.
        if (OneClickFixMapping != null && !OneClickFixMapping.MapItem(item))
        {
          return;
        }

        ICleanerFileItem fileItem = (ICleanerFileItem)item;
        lock (_resultCache)
        {
          // ActiveBackend is captured now, because by the time the item is processed another
          // backend may be active.
          _resultCache.Add(new Tuple<ICleanerFileItem, string>(fileItem, ActiveBackend));
        }
      }
      else
      {
        // Non-file items are only logged and never reach the result queue.
        Log.Error(LogModule.JunkScanner, "OnItemFound wrong item type (non file): " + item.RuleCategory + " " + item.RuleSubcategory + " " + item.Content);
      }
    }

    #endregion (methods)
  }
}
