/*
 * Collects junk-file findings reported by the cleaner backend and turns them into scan result rows
 * on a background task. OnItemFound runs on the reporting thread and only queues each file item
 * together with the backend active at that moment. ProcessResultCache, started by StartScan,
 * drains that queue in batches, drops excluded paths and builds rows in parallel. When the scan
 * ends, the OnScanEnd callback calls Stop, which signals the task and blocks until the remaining
 * queued items have been turned into rows.
 */
using System;
using System.IO;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.DeviceOptimization.Scanner
{
    /// <summary>
    /// Implements the CCleaner Interface
    /// </summary>
    public class JunkScanner : ScannerNativeBase
    {
        /// <summary>
        /// The running batch task; ProcessResultCache sets it back to null when it exits.
        /// </summary>
        private Task _cacheTask;
        /// <summary>
        /// Set by Stop to end the batch loop; reset at each StartScan so a signal left from an
        /// earlier scan does not end the new loop at once.
        /// </summary>
        private readonly ManualResetEvent _stop = new ManualResetEvent(false);
        
        /// <summary>
        /// Queue between OnItemFound (adds) and ProcessResultCache (drains); both add and drain
        /// happen under a lock on this list.
        /// </summary>
        private readonly List<Tuple<ICleanerFileItem, string>> _resultCache =
            new List<Tuple<ICleanerFileItem, string>>();

        /// <summary>
        /// Constructs a Scanner object
        /// </summary>
        public JunkScanner()
        {
            CleanerName = CleanerName.Junk;
            AddItemContent(CleanerItemContent.FileItem, "CleanerFileItems");
            AnalyseFeature = LicenseFeature.DEVICE_OPTIMIZATION;
            AnalyseFullFeature = LicenseFeature.DEVICE_OPTIMIZATION_PRO;
        }

        protected override void RegisterBackends(Dictionary<string, ICleanerBackend> backends)
        {
            // One backend is registered, keyed and resolved from the container by the same name,
            // the CleanerName string.
            backends.Add(CleanerName.ToString(), Container.Resolve<ICleanerBackend>(CleanerName.ToString()));
        }

        /// <summary>
        /// Implements the IMasterScanner interface.
        /// Checks if the scanner supports this operation mode which is relevant for scan and clean
        /// </summary>
        /// <param name="mode"> The operation mode </param>
        protected override bool IsScannerModeSupported(MasterScannerMode mode)
        {
            // Every mode is accepted.
            return true;
        }


        /// <summary>
        /// Loads the exclusions.
        /// </summary>
        protected override void LoadExclusions()
        {
            try
            {
                // If Load throws, base.LoadExclusions is skipped and the error is only logged, not
                // rethrown.
                Exclusions.Load( ExclusionType.PATH, SessionId );
                base.LoadExclusions();
            }
            catch ( Exception ex )
            {
                Log.Error( LogModule.OD_PRIVACY_SCANNER, "Can't load exclusions " + ExclusionType.PATH.ToString() + ": " + ex.Message );
            }
        }
        
        /// <summary>
        /// Unloads the exclusions.
        /// </summary>
        protected override void UnloadExclusions()
        {
            Exclusions.Unload( ExclusionType.PATH );
        }

        public override DefaultResponse StartScan(ScannerStartScanArgs args)
        {
            // The consumer task is started before base.StartScan so items queued during the scan
            // are picked up.
            _stop.Reset();
            _cacheTask = new Task(ProcessResultCache);
            _cacheTask.Start();
            OnScanEnd = () => Stop();
            return base.StartScan(args);
        }

        private void Stop()
        {
            _stop.Set();
            // ProcessResultCache nulls _cacheTask in its finally block, so a local copy keeps the
            // null check and the Wait on the same task.
            Task cacheTask = _cacheTask;
            if (cacheTask != null)
            {
                cacheTask.Wait();
            }
        }

        private void ProcessResultCache()
        {
            try
            {
                // A Task started this way runs on a pool thread, so the priority is restored in
                // finally before the thread is reused.
                Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
                var cache = new List<Tuple<ICleanerFileItem, string>>();
                // WaitOne(500) returns false after a 500 ms timeout while unsignalled, so batches
                // run about every half second; once Stop signals, it returns true at once and the
                // loop only continues while items are still queued.
                do
                {
                    lock (_resultCache)
                    {
                        // Items are moved into a local list so the lock is held only for the copy,
                        // not while rows are built.
                        cache.AddRange(_resultCache);
                        _resultCache.Clear();
                    }

                    // Leaves one core free: 8 processors give 7 workers; 1 processor gives 0,
                    // raised to 1.
                    var parallelOptions = new ParallelOptions { MaxDegreeOfParallelism = Math.Max(1, Environment.ProcessorCount - 1) };
                    System.Threading.Tasks.Parallel.For(0, cache.Count, parallelOptions, i =>
                    {
                        var fileInfo = cache[i].Item1;
                        var activeBackend = cache[i].Item2;
                        var location = CleanerItemHelper.GetLocation(fileInfo);
                        
                        // An item is dropped when either the loaded or the dynamic PATH exclusions
                        // match its location.
                        if (Exclusions.Match(ExclusionType.PATH, location) || DynamicExclusions.Match(ExclusionType.PATH, location))
                        {
                            Log.Verbose(LogModule.OD_JUNK_SCANNER, "OnItemFound File: " + fileInfo.FileName + " is excluded");
                            return;
                        }

                        var tableRow = new ScannerTableRowItem(CleanerItemContent.FileItem);
                        // A directory is detected by the Directory attribute bit; its Path becomes
                        // FilePath joined with FileName (C:\Temp and Cache give C:\Temp\Cache) and
                        // FileName is left empty.
                        var isDirectory = (fileInfo.Attributes & (int)System.IO.FileAttributes.Directory) > 0;
                        tableRow[CleanerFileItemsColumn.Backend] = activeBackend;
                        tableRow[CleanerFileItemsColumn.RuleCategory] = fileInfo.RuleCategory;
                        tableRow[CleanerFileItemsColumn.RuleSubcategory] = fileInfo.RuleSubcategory;
                        // The numeric Checked flag becomes a bool, and both the rule and user
                        // check columns start with that value.
                        tableRow[CleanerFileItemsColumn.RuleChecked] = tableRow[CleanerFileItemsColumn.UserChecked] = fileInfo.Checked != 0;
                        tableRow[CleanerFileItemsColumn.Path] = isDirectory ? Path.Combine(fileInfo.FilePath, fileInfo.FileName) : fileInfo.FilePath;
                        tableRow[CleanerFileItemsColumn.FileName] = isDirectory ? "" : fileInfo.FileName;
                        tableRow[CleanerFileItemsColumn.FileSize] = fileInfo.Size;
                        tableRow[CleanerFileItemsColumn.Attributes] = fileInfo.Attributes;
                        tableRow[CleanerFileItemsColumn.ItemsCount] = fileInfo.ItemsCount;
                        tableRow[CleanerFileItemsColumn.Warning] = fileInfo.Warning;
                        // The key is lower-cased, so it is the same whatever case the backend
                        // reports the name in.
                        tableRow[CleanerFileItemsColumn.EntryKey] = fileInfo.FullFileName.ToLower();
                        tableRow["ModifiedTime"] = fileInfo.ModifiedTime;
                        
                        // Called from several worker threads at once, so AddToScanResults has to
                        // tolerate concurrent calls.
                        AddToScanResults(CleanerItemContent.FileItem, tableRow);
                    } );
                    // Emptied so the next pass only handles newly drained items.
                    cache.Clear();
                }
                while (!_stop.WaitOne(500) || _resultCache.Count != 0);
            }
            finally
            {
                Thread.CurrentThread.Priority = ThreadPriority.Normal;
                // Cleared on exit so a later Stop finds no task to wait on.
                _cacheTask = null;
            }
        }
        
        protected override void OnItemFound(ICleanerItem item)
        {
            if (item is ICleanerFileItem fileItem)
            {
                // Items rejected by OneClickFixMapping are dropped before they are queued.
                if (OneClickFixMapping != null && !OneClickFixMapping.MapItem(item))
                {
                    return;
                }
                
                lock (_resultCache)
                {
                    // ActiveBackend is read now, when the item is reported, because the row is
                    // built later on the batch task.
                    _resultCache.Add(new Tuple<ICleanerFileItem, string>(fileItem, ActiveBackend));
                }
            }
            else
            {
                // Non-file items are logged and ignored.
                Log.Error(LogModule.OD_JUNK_SCANNER, "OnItemFound wrong item type (non file): " + item.RuleCategory + " " + item.RuleSubcategory + " " + item.Content.ToString());
            }
        }
    }
}
