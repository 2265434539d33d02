namespace Dalrotia.Optimizer.Core.Host.Services
{
    using Dalrotia.Optimizer.Common.Native;
    using Dalrotia.Optimizer.Common.Tools;
    using Dalrotia.Optimizer.Core.Common.Library;
    using Dalrotia.Optimizer.Core.Services.Interface;
    using Dalrotia.Optimizer.Core.Services.Library;
    using System.IO;

    /// <summary>
    /// Implementation for the junk files cleaner backend. 
    /// </summary>
    public class JunkCleanerBackend : CleanerBackend, ICleanerBackend
    {
        /// <summary>
        /// Scan callback
        /// </summary>
        private ICleanerScanCallback _callback;

        /// <summary>
        /// Whether in progress or not
        /// </summary>
        private bool _inProgress = false;


        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="JunkCleanerBackend"/> class.
        /// </summary>
        public JunkCleanerBackend()
        {
            CleanerName = CleanerName.Junk;
        }
        #endregion

        /// <summary>
        /// Cancels the scan
        /// </summary>
        /// <returns>backend errors</returns>
        public int CancelScan()
        {
            // Cancellation goes straight to the native engine, which ends the pending
            // JunkFilesV1Scan call.
            ApiDeviceOptimization.JunkFilesV1CancelScan();
            return 0;
        }

        /// <summary>
        /// Finish the repair
        /// </summary>
        /// <returns>backend errors</returns>
        public int FinishRepair()
        {
            // NoMoreItems must be set before waiting so GetNextItem returns false and the native
            // clean loop can finish.
            NoMoreItems = true;
            WaitForResult();
            return 0;
        }

        /// <summary>
        /// Repairs the item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        public int RepairItem(ICleanerItem item)
        {
            // Returns 2 when the engine reported the item as still in progress, 0 on success and 1
            // when CleanItem failed.
            if(CleanItem(item))
                if (this._inProgress == true)
                    return 2; // in progress
                else
                    return 0;

            return 1; // general error
        }

        /// <summary>
        /// Scans for items.
        /// </summary>
        /// <param name="callback">The callback interface.</param>
        /// <param name="sessionId">The session identifier.</param>
        /// <param name="mode">The scanner mode.</param>
        /// <returns></returns>
        public int ScanForItems(ICleanerScanCallback callback, int sessionId, MasterScannerMode mode)
        {
            _callback = callback;
            _scanMode = mode;

            // The application id must be set on the native engine before scanning; the scan result
            // code is returned unchanged.
            ApiCommon.CommonV1SetApplication(4);
            return ApiDeviceOptimization.JunkFilesV1Scan(ScanCallback, sessionId);
        }

        /// <summary>
        /// Scan callback. Passes the result directly through CleanerScanCallback interface's OnNewItem
        /// </summary>
        /// <param name="item">scan result item</param>
        private void ScanCallback(ApiDeviceOptimization.JunkFileV1ScanItem item)
        {
            // In Recommended mode only items the engine marked as checked are passed on.
            if (_scanMode == MasterScannerMode.Recommended && !item.Checked) // No editing selected for scan mode
                return;

            _callback.OnNewItem(new FileCleanerItem(item));
        }

        /// <summary>
        /// Starts the repair.
        /// </summary>
        /// <param name="backupfile">The backup parameter is not used yet.</param>
        /// <returns></returns>
        public int StartRepair(string backupfile)
        {
            return StartRepair(
                () =>
                {
                    // Runs on the repair thread, so the application id is set again there before
                    // cleaning.
                    ApiCommon.CommonV1SetApplication(4);
                    ApiDeviceOptimization.JunkFilesV1Clean(GetNextItem, ResultCallback);
                }
                );
        }

        /// <summary>
        /// Result callback. Updates the <see cref="CleanResult"/> with the actual result.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="result">if set to <c>true</c> it is successful</param>
        private void ResultCallback(ApiDeviceOptimization.JunkFileV1ScanItem item, bool result)
        {
            Log.Verbose((LogModule)MessageCategory.VfsBackend, string.Format("Cleaning Junk item \"{0}\" result: {1}", Path.Combine(item.FilePath, item.FileName), result));
            // The engine reports in-progress state through the item attributes, which RepairItem
            // turns into code 2.
            this._inProgress = IsInProgress(item.Attributes);
            CleanResult = result;
        }

        /// <summary>
        /// Gets the next item. It waits for the main thread to set up an item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        private bool GetNextItem(ref ApiDeviceOptimization.JunkFileV1ScanItem item)
        {
            // Blocks until the main thread sets up an item or NoMoreItems is raised by
            // FinishRepair.
            WaitForItem();

            if (NoMoreItems)
            {
                return false;
            }
            item = _junkFileItem;
            // The progress flag is cleared before handing the item over, and _inProgress is reset
            // so a stale state from the previous item is not reported.
            ResetProgressFlag(ref item.Attributes);
            this._inProgress = false;

            return true;
        }
    }
}
