/*
 * Runs one scan at a time for entity type IBo. StartScan loads exclusions, then a low-priority
 * thread starts the injected cleaner's Scan with this object as callback and flushes found items
 * into the business service every 250 ms until the scan task ends. The cleaner drives
 * OnInitialize, OnNewItem, OnProgress and OnDeinitialize; subclasses implement OnNewItem and can
 * use MatchExclusion and UpdateScoreCountersForDetectedItem. Clients poll GetStatus, GetCategories
 * and GetItems, which read the shared ScannerStatistics, and may call CancelScan. Properties
 * marked [Dependency] are filled by the Unity container and are used by every command.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Host.Domain.Business;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;
using Dalrotia.SystemSpeedup.Infrastructure.Domain.Business;
using Microsoft.Practices.Unity;
using SpeedupInterface;

#endregion

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    /// <summary>
    ///   Scanner service base to run within the service host
    /// </summary>
    internal abstract partial class ScannerServiceBase<IBo> : HostPipeService, IScannerServiceCommunication,
                                                              IScannerServiceBase, ICleanerScanCallback
        where IBo : IBusinessEntity
    {
        protected ScannerServiceBase() {}

        [Dependency]
        public IBusinessService BusinessService { get; set; }

        [Dependency]
        public IExclusionListBackend ExclusionList { get; set; }

        [Dependency]
        public IDefinitionFileLoaderBackend DefinitionFileLoader { get; set; }

        [Dependency]
        public ISettingsService SettingsService { get; set; }

        [Dependency]
        public ILicenseService LicenseService { get; set; }

        #region ICleanerScanCallback Members
        public abstract void OnNewItem(ICleanerItem item);
        #endregion

        /// <summary>
        /// Items waiting to be written to the business service; UpdateDb drains the list while
        /// holding a lock on the list itself.
        /// </summary>
        protected readonly List<IBo> _foundItems = new List<IBo>();
        /// <summary>
        /// Shared with client polling calls; Reset, the overview build and the item build all run
        /// under a lock on this object.
        /// </summary>
        protected readonly ScannerStatistics _statistics = new ScannerStatistics();

        protected ICleanerBackend _cleaner;
        protected string _backupFilename = "Cleaner.bak";
        protected List<IBo> _scanResultDbItems;
        protected Thread scanThread;

        /// <summary>
        ///   ExclusionType for this scanner instance
        /// </summary>
        protected ExclusionType _exclusionType;
        /// <summary>
        /// Starts true so UpdateScore writes nothing until StartScan clears it; CancelScan sets it
        /// again.
        /// </summary>
        private bool _canceled = true;

        /// <summary>
        ///   current scanning exclusion list
        /// </summary>
        private List<string> _exclusions;

        /// <summary>
        ///   sessionId for this scanner instance
        /// </summary>
        private int _sessionId;

        /// <summary>
        /// Settings keys for the score values, empty unless a derived class assigns them.
        /// </summary>
        protected string _issueKey = "";
        protected string _sizeKey = "";
        protected string _timestampKey = "";

        /// <summary>
        ///   is the scanner initialized ?
        /// </summary>
        private bool _initialized;

        private bool _allowOptimize;

        /// <summary>
        /// Set to Scanning by StartScan, and to Stopped when the scan task ends or CancelScan runs;
        /// Repairing makes CancelScan only set the cancel flag.
        /// </summary>
        private CleanerState _cleanerState;

        /// <summary>
        /// Running totals for the current scan: reset by StartScan, raised by
        /// UpdateScoreCountersForDetectedItem and written by UpdateScore.
        /// </summary>
        private decimal _sizeScore = 0;
        private decimal _issueScore = 0;

        #region Default Commands

        /// <summary>
        ///   uses in cooperation with the IsAlive method
        /// </summary>
        protected bool IsBusy()
        {
            var ret = false;

            if (scanThread != null)
            {
                if (scanThread.IsAlive)
                {
                    ret = true;
                }
                else
                {
                    // A finished thread is dropped so later checks skip it and StartScan can
                    // create a new one.
                    scanThread = null;
                }
            }

            Log.Spam(LogModule.SERVICES_SPEEDUP_SCANNERS, "IsBusy: <" + typeof (IBo).Name + "> " + ret);
            return ret;
        }

        protected void UpdateDb(bool saveChanges)
        {
            Log.Spam(LogModule.SERVICES_SPEEDUP_SCANNERS, "UpdateDb: <" + typeof (IBo).Name + ">" + saveChanges);

            lock (_foundItems)
            {
                if (_foundItems.Count > 0)
                {
                    // Items are passed as one batch and the list is then emptied, so each queued
                    // item is handed over once.
                    var batch = new IBo[_foundItems.Count];
                    for (int i = 0; i < _foundItems.Count; i++)
                    {
                        batch[i] = _foundItems[i];
                    }
                    BusinessService.AddRange(batch);
                    _foundItems.Clear();
                }

                // The periodic loop in StartScan passes false, so only the call from
                // OnDeinitialize commits.
                if (saveChanges)
                {
                    BusinessService.SaveChanges();
                }
            }
        }

        protected void ClearDb()
        {
            Log.Info(LogModule.SERVICES_SPEEDUP_SCANNERS, "ClearDb: <" + typeof (IBo).Name + ">");
            BusinessService.ClearAll<IBo>();
        }

        protected void LoadExclusions()
        {
            _exclusions = ExclusionList.Get(_exclusionType, _sessionId);
            // For file exclusions, each non-blank entry also gets a variant whose directory goes
            // through ServiceHelper.GetShortPathName, so both long and short spellings match.
            // Entries that throw get no variant.
            if (_exclusionType == ExclusionType.File || _exclusionType == ExclusionType.File8Dot3)
            {
                var shortExclusions = new List<string>();
                for (int i = 0; i < _exclusions.Count; ++i)
                {
                    if (String.IsNullOrWhiteSpace(_exclusions[i])) continue;
                    try
                    {
                        shortExclusions.Add(System.IO.Path.Combine(
                            ServiceHelper.GetShortPathName(System.IO.Path.GetDirectoryName(_exclusions[i])),
                            System.IO.Path.GetFileName(_exclusions[i])));
                    }
                    catch (Exception)
                    {
                    }
                }
                _exclusions.AddRange(shortExclusions);
            }

            string output = "";
            // Exclusions from sdf\exclusions.sdf are added on top of the list, keeping only lines
            // that start with this scanner's exclusion type name in any case.
            if (DefinitionFileLoader.Load(ref output, "sdf\\exclusions.sdf", ""))
            {
                DefinitionFileLoader.Expand(ref output, _sessionId);
                // Carriage returns are removed so CRLF and LF files split the same way; an empty
                // trailing line fails the prefix test and is dropped.
                var buffer = new List<string>(output.Replace("\r", "").Split('\n'));
                if (buffer.Count > 0)
                {
                    for (int i = buffer.Count - 1; i >= 0; i--)
                    {
                        if (!buffer[i].StartsWith("" + _exclusionType, StringComparison.CurrentCultureIgnoreCase))
                        {
                            buffer.RemoveAt(i);
                            continue;
                        }
                        // Keeps the text after the first '=', so File=C:\Temp\* becomes C:\Temp\*.
                        // A line without '=' is kept whole, because IndexOf gives -1 and Substring
                        // starts at 0.
                        buffer[i] = buffer[i].Substring(buffer[i].IndexOf("=", StringComparison.CurrentCultureIgnoreCase) + 1);
                    }
                }
                _exclusions.AddRange(buffer);
            }
        }

        protected bool MatchExclusion(string value)
        {
            if (_exclusions.Count > 0)
            {
                // Tries an exact, case-insensitive match first; otherwise each entry is treated as
                // a wildcard pattern.
                if (_exclusions.FirstOrDefault(item => item.Equals(value, StringComparison.InvariantCultureIgnoreCase)) != null)
                {
                    Log.Info(LogModule.SERVICES_SPEEDUP_SCANNERS, "Excluded item: " + value);
                    return true;
                }

                for (int i = 0; i < _exclusions.Count; i++)
                {
                    // Turns wildcards into regex: '?' matches one character, '*' matches one or
                    // more, and a trailing '*' matches zero or more. For example, C:\Temp\*
                    // becomes C:\\Temp\\.* and matches C:\Temp\a.log. The pattern is not anchored,
                    // so a match anywhere inside value counts.
                    var exclusion = Regex.Escape(_exclusions[i]).Replace("\\*", ".+?").Replace("\\?", ".");
                    if (exclusion.EndsWith(".+?"))
                    {
                        exclusion = exclusion.Remove(exclusion.Length - 3, 3);
                        exclusion += ".*";
                    }
                    var regex = new Regex(exclusion, RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
                    if (!String.IsNullOrWhiteSpace(exclusion) && regex.IsMatch(value))
                    {
                        Log.Info(LogModule.SERVICES_SPEEDUP_SCANNERS, "Excluded: " + value);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        ///   Service Method to Get the Status of the scan.
        /// </summary>
        public ScannerCommandStatusResponse GetStatus()
        {
            // Busy after OnInitialize gives rcScanning and busy before it gives rcInitializing; a
            // dead or never started thread gives rcFinished.
            var detailedResponse = IsBusy() ? (_initialized ? EResponse.rcScanning : EResponse.rcInitializing) : EResponse.rcFinished;

            Log.Spam(LogModule.SERVICES_SPEEDUP_SCANNERS, "GetStatus: <" + typeof (IBo).Name + "> " + detailedResponse + " " + _statistics.Count + " " + _statistics.Size);

            return new ScannerCommandStatusResponse {Count = _statistics.Count, Size = _statistics.Size, Response = detailedResponse};
        }

        /// <summary>
        ///   Get the categorie overview for the victim found
        /// </summary>
        public ScannerDisplayOverviewResponseArgs GetCategories()
        {
            Log.Spam(LogModule.SERVICES_SPEEDUP_SCANNERS, "GetCategories <" + typeof (IBo).Name + ">");

            var buffer = new ScannerDisplayOverviewResponseArgs();
            lock (_statistics)
            {
                // Cumulative per-subcategory totals since the last reset.
                buffer.Response = _statistics.BuildOverviewResponse();
            }
            return buffer;
        }

        /// <summary>
        ///   Get the victim items found since the last call
        /// </summary>
        public ScannerDisplayItemDetailResponseArgs GetItems()
        {
            Log.Spam(LogModule.SERVICES_SPEEDUP_SCANNERS, "GetItems <" + typeof (IBo).Name + ">");

            var buffer = new ScannerDisplayItemDetailResponseArgs();
            lock (_statistics)
            {
                // Returns only items added since the previous call, because building the response
                // empties the pending list.
                buffer.Items = _statistics.BuildItemsResponse();
            }
            return buffer;
        }

        public DefaultResponse ExcludeItems(ScannerExcludeItemsArgs args)
        {
            foreach (var id in args.ItemsIds)
            {
                // Builds an entity holding only the id so Delete can remove the stored result with
                // that id; the response is rcOk in every case.
                var bo = BusinessService.CreateNew<IBoScanResult>();
                bo[ScanResultProps.id] = id;
                BusinessService.Delete(bo);
            }

            return new DefaultResponse {Response = EResponse.rcOk};
        }

        /// <summary>
        ///   Service Method to start the scan for the delivered session.
        /// </summary>
        /// <param name = "args">scan arguments holding the session id</param>
        public DefaultResponse StartScan(ScannerStartScanArgs args)
        {
            var response = new DefaultResponse();

            // Only one scan runs per instance; a request while the thread is alive gets rcBusy.
            if (IsBusy())
            {
                Log.Error(LogModule.SERVICES_SPEEDUP_SCANNERS, "StartScan <" + typeof (IBo).Name + "> -> Busy");

                response.Response = EResponse.rcBusy;
                return response;
            }

            Log.Info(LogModule.SERVICES_SPEEDUP_SCANNERS, "StartScan <" + typeof (IBo).Name + "> -> Start");

            // Clears per-scan state before the thread starts so GetStatus, CancelScan and
            // UpdateScore see the new run.
            _initialized = false;
            _canceled = false;
            _issueScore = 0;
            _sizeScore = 0;
            _cleanerState = CleanerState.Scanning;

            _sessionId = args.SessionId;

            // Exclusions for the new session are loaded on the calling thread before scanning
            // begins.
            LoadExclusions();

            scanThread = TaskFactory.StartLowPrio(MethodBase.GetCurrentMethod().Name, () =>
                                                                                           {
                                                                                               // The cleaner's Scan runs on its own task with this
                                                                                               // object as callback, while this thread keeps
                                                                                               // flushing found items.
                                                                                               var task =
                                                                                                   TaskFactory.Start(
                                                                                                       MethodBase.
                                                                                                           GetCurrentMethod
                                                                                                           (
                                                                                                               ).Name,
                                                                                                       () => _cleaner.
                                                                                                                 Scan(
                                                                                                                     args.
                                                                                                                         SessionId,
                                                                                                                     (int)
                                                                                                                     _exclusionType,
                                                                                                                     this));

                                                                                               bool saveChanges = false;
                                                                                               // UpdateDb runs once before each 250 ms wait, and
                                                                                               // the loop stops when the task completes; items
                                                                                               // arriving after the last pass are left for
                                                                                               // OnDeinitialize.
                                                                                               do
                                                                                               {
                                                                                                   UpdateDb(saveChanges);
                                                                                               } while (!task.Wait(250));

                                                                                               _cleanerState = CleanerState.Stopped;
                                                                                           });

            response.Response = EResponse.rcOk;

            return response;
        }

        /// <summary>
        ///   Cancels the current cleaner scan
        /// </summary>
        public DefaultResponse CancelScan()
        {
            var ret = new DefaultResponse();

            // While repairing, only the flag is set so UpdateScore skips. During a scan, the
            // cleaner is also told to stop, on its own task so this call returns at once.
            if (_cleanerState == CleanerState.Repairing)
            {
                Log.Info(LogModule.SERVICES_SPEEDUP_SCANNERS, "CancelScan <" + typeof (IBo).Name + "> repairing");
                _canceled = true;
                ret.Response = EResponse.rcOk;
            }
            else if (IsBusy())
            {
                Log.Warning(LogModule.SERVICES_SPEEDUP_SCANNERS, "CancelScan <" + typeof (IBo).Name + "> canceling");
                _canceled = true;
                TaskFactory.Start("CancelScan", () => { _cleaner.CancelScan(); });
                ret.Response = EResponse.rcOk;
            }
            else
            {
                Log.Warning(LogModule.SERVICES_SPEEDUP_SCANNERS, "CancelScan <" + typeof (IBo).Name + "> not running");
                ret.Response = EResponse.rcNotFound;
            }

            // Every branch leaves the state Stopped, including when nothing was running.
            _cleanerState = CleanerState.Stopped;

            return ret;
        }
        #endregion

        protected void UpdateScoreCountersForDetectedItem(ICleanerItem item)
        {
            // For example, two file items of 100 and 50 plus one registry item give an issue score
            // of 3 and a size score of 150.
            _issueScore++;

            if (item is ICleanerFileItem)
            {
                _sizeScore += (item as ICleanerFileItem).Size;
            }
        }
    }
}
