/*
 * Runs the privacy scan and clean through native device-optimization calls and adapts them to the
 * cleaner interface. ScanForItems stores the callback and mode, and the native scan then pushes
 * items into ScanCallback, which wraps each one by content type and forwards it. Repair hands the
 * native clean to the inherited StartRepair. GetNextItem pulls the items and ResultCallback stores
 * each outcome in CleanResult. FinishRepair sets NoMoreItems so that GetNextItem returns false,
 * then waits for the result.
 */
using System;
using System.IO;

using Dalrotia.Optimizer.Common.Native;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;

using ApiDO = Dalrotia.Optimizer.Common.Native.ApiDeviceOptimization;

namespace Dalrotia.Optimizer.Core.Host.Services
{
    /// <summary>
    /// helper for convenient cleaning of file items
    /// </summary>
    public class PrivacyCleanerBackend : CleanerBackend, ICleanerBackend
    {
        public PrivacyCleanerBackend()
        {
            this.CleanerName = CleanerName.Privacy;
        }

        public int CancelScan()
        {
            ApiDO.PrivacyV1CancelScan();
            return (int)0;
        }

        public int FinishRepair()
        {
            this.NoMoreItems = true;
            this.WaitForResult();
            return (int)0;
        }

        public int RepairItem(ICleanerItem item)
        {
            // Returns 1, not -1, when the item could not be cleaned.
            return this.CleanItem(item) ? 0 : 1;
        }

        private ICleanerScanCallback _callback;

        public int ScanForItems(ICleanerScanCallback callback, int sessionId, MasterScannerMode mode)
        {
            _callback = callback;
            this._scanMode = mode;
            // The Host id is set here before scanning, and again inside the repair action right
            // before the native clean.
            ApiCommon.CommonV1SetApplication((uint)CleanerName.Host);

            return (int)ApiDO.PrivacyV1Scan(ScanCallback, sessionId);

        }

        private void ScanCallback(ApiDO.PrivacyV1ScanItem item)
        {
            // when callback creates task, retrieval won't work so skip creating unchecked items
            if (this._scanMode == MasterScannerMode.ActionCenter && !item.Checked)
            {
                return;
            }

            switch (item.Content)
            {
                // Content codes are 0 for file, 1 for registry and 2 for database; any other code
                // throws inside the native callback.
                case 0:
                    _callback.OnNewItem(new FileCleanerItem(item));
                    break;
                case 1:
                    _callback.OnNewItem(new RegistryCleanerItem(item));
                  break;
                case 2:
                    _callback.OnNewItem(new DatabaseCleanerItem(item));
                  break;
                default:
                  throw new System.Exception("unsupported privacy item type: " + item.Content.ToString());
            }
        }

        public int StartRepair(string backupfile)
        {
            return this.StartRepair(() =>
            {
                ApiCommon.CommonV1SetApplication((uint)CleanerName.Host);
                ApiDO.PrivacyV1Clean(GetNextItem, ResultCallback);
            });
        }

        private void ResultCallback(ApiDO.PrivacyV1ScanItem item, bool result)
        {
            Log.Verbose(LogModule.Privacy, string.Format("Cleaning Privacy item \"{0}\" result: {1}", Path.Combine(item.FilePath, item.FileName), result));
            this.CleanResult = result;
        }

        private bool GetNextItem(ref ApiDO.PrivacyV1ScanItem item)
        {
            // Waits through the inherited WaitForItem. NoMoreItems is checked only after the wait,
            // so once FinishRepair sets it, this returns false and hands back no item.
            this.WaitForItem();

            if (this.NoMoreItems)
            {
                return false;
            }

            item = this._privacyItem;
            return true;
        }
    }
}
