/*
 * Runs the privacy cleaner through the native device optimization API. A scan passes each native
 * item to a caller-supplied callback as a file, registry or database cleaner item. A repair feeds
 * queued items to the native clean routine one at a time. In on-access mode, cookie database
 * entries whose domain is in a tracking list loaded from a definition file are relabelled as
 * tracking and checked. Repair uses shared state such as NoMoreItems, CleanResult and _privacyItem
 * together with WaitForItem and WaitForResult. The expected order is StartRepair, then RepairItem
 * for each item, then FinishRepair.
 */
using Dalrotia.Optimizer.Common.Native;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class PrivacyCleanerBackend : CleanerBackend, ICleanerBackend
    {
        #region members

        /// <summary>
        /// Set at the start of each scan; ScanCallback uses it for every item the native scan
        /// reports.
        /// </summary>
        private ICleanerScanCallback _callback;
        /// <summary>
        /// Filled only for on-access scans and reset to null once the native scan call returns.
        /// </summary>
        private List<string> _trackingDomains;

        [Dependency]
        public IUnityContainer Container { get; set; }

        #endregion

        #region methods

        public PrivacyCleanerBackend()
        {
            CleanerName = CleanerName.Privacy;
        }


        /// <summary>
        /// Asks the native scanner to stop and returns 0 regardless of outcome.
        /// </summary>
        public int CancelScan()
        {
            ApiDeviceOptimization.PrivacyV1CancelScan();
            return 0;
        }

        /// <summary>
        /// Setting NoMoreItems makes GetNextItem return false, which ends the native clean loop.
        /// The method then waits for the result to arrive.
        /// </summary>
        public int FinishRepair()
        {
            NoMoreItems = true;
            WaitForResult();
            return 0;
        }

        /// <summary>
        /// Maps a failed CleanItem to 1 and success to 0.
        /// </summary>
        public int RepairItem(ICleanerItem item)
        {
            if (!CleanItem(item))
            {
                return 1;
            }

            return 0;
        }

        public int ScanForItems(ICleanerScanCallback callback, int sessionId, MasterScannerMode mode)
        {
            _callback = callback;
            _scanMode = mode;
            // Only on-access scans load the domain list from disk; other modes get an empty list,
            // and ScanCallback never checks it outside on-access mode.
            _trackingDomains = mode == MasterScannerMode.OnAccess ? LoadTrackingDomains() : new List<string>();
            try
            {
                ApiCommon.CommonV1SetApplication(1);
                // The native scan reports items through ScanCallback. Its return code is passed
                // straight back to the caller.
                return ApiDeviceOptimization.PrivacyV1Scan(ScanCallback, sessionId);
            }
            finally
            {
                _trackingDomains = null;
            }
        }

        private void ScanCallback(ApiDeviceOptimization.PrivacyV1ScanItem item)
        {
            // In manual mode, items the native scanner left unchecked are dropped and never reach
            // the callback.
            if (_scanMode == MasterScannerMode.Manual && !item.Checked)
            {
                return;
            }

            // A cookie entry such as ".example.com/" is matched as "example.com". When it matches,
            // the subcategory COOKIES becomes COOKIES_TRACKING, the item is checked and its
            // warning is cleared.
            if (item.Content == (uint)ApiDeviceOptimization.PrivacyV1Content.Database &&
                _scanMode == MasterScannerMode.OnAccess &&
                item.RuleSubcategory.Contains("COOKIES") &&
                IsTrackingDomain(item.Value))
            {
                item.RuleSubcategory = item.RuleSubcategory + "_TRACKING";
                item.Checked = true;
                item.Warning = string.Empty;
            }

            switch (item.Content)
            {
                case (uint)ApiDeviceOptimization.PrivacyV1Content.File:
                    _callback.OnNewItem(new FileCleanerItem(item));
                    break;

                case (uint)ApiDeviceOptimization.PrivacyV1Content.Registry:
                    _callback.OnNewItem(new RegistryCleanerItem(item));
                    break;

                case (uint)ApiDeviceOptimization.PrivacyV1Content.Database:
                    _callback.OnNewItem(new DatabaseCleanerItem(item));
                    break;

                default:
                    // An unknown content type throws from inside the native scan callback.
                    throw new Exception($"unsupported privacy item type: {item.Content}");
            }
        }

        #endregion

        #region cleanprovider

        public int StartRepair(string backupfile)
        {
            // The lambda sets the application id and runs the native clean. It takes items from
            // GetNextItem and reports each outcome to ResultCallback.
            return StartRepair(() =>
                {
                    ApiCommon.CommonV1SetApplication(1);
                    ApiDeviceOptimization.PrivacyV1Clean(
                            GetNextItem,
                            ResultCallback);
                }
            );
        }

        private void ResultCallback(ApiDeviceOptimization.PrivacyV1ScanItem item, bool result)
        {
            Log.Verbose(LogModule.Privacy, $@"Cleaning Privacy item ""{ Path.Combine(item.FilePath, item.FileName) }"" result: {result}");
            // CleanResult receives the outcome of the item just cleaned.
            CleanResult = result;
        }

        /// <summary>
        /// Called by native code for each item. It blocks until an item is queued or NoMoreItems is
        /// set, then copies _privacyItem into the native buffer without freeing the old contents.
        /// </summary>
        private bool GetNextItem(IntPtr item)
        {
            WaitForItem();

            if (NoMoreItems)
            {
                return false;
            }

            Marshal.StructureToPtr(_privacyItem, item, false);

            return true;
        }

        #endregion

        #region private

        /// <summary>
        /// Returns an empty list when loading fails or the file is blank. Otherwise the text is
        /// split on Environment.NewLine with empty entries kept, so a trailing newline adds an
        /// empty string.
        /// </summary>
        private List<string> LoadTrackingDomains()
        {
            var trackingDomainList = string.Empty;
            if (!Container.Resolve<IDefinitionFileLoaderBackend>().Load(ref trackingDomainList, @"sdf\PrivacyCookies.sdf", string.Empty))
            {
                return new List<string>();
            }
            if (string.IsNullOrWhiteSpace(trackingDomainList))
            {
                return new List<string>();
            }
            return trackingDomainList.Split(new string[] { Environment.NewLine }, StringSplitOptions.None).ToList();
        }

        private bool IsTrackingDomain(string domain)
        {
            var trimmedDomain = domain.TrimStart('.').TrimEnd('/');
            // Leading dots and trailing slashes are trimmed first. The comparison is exact and
            // case-sensitive, and PLINQ spreads it across threads.
            return _trackingDomains.AsParallel().Any(l => l.Equals(trimmedDomain));
        }

        #endregion
    }
}
