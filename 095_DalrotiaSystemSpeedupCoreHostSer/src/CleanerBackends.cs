// The cleaner backends the host registers by cleaner name (Module.RegisterBackends) and the worker's scanners
// and Cleaner (123) resolve, declared nowhere in SystemSpeedup besides RecycleBinCleanerBackend and PrivacyCleanerBackend;
// after the Optimizer host's (030). Junk and registry items are scanned and cleaned by the product's native library
// (a Windows host part); a defrag item is a fixed drive that the defragmenter service defragments.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Dalrotia.Optimizer.Common.Native;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    /// <summary>
    /// Hands repair items one at a time to the native clean loop running in a task: CleanItem fills the item and
    /// signals, the loop takes it (WaitForItem), cleans it and sets CleanResult, which releases CleanItem.
    /// </summary>
    public abstract class CleanerBackend
    {
        protected CleanerName CleanerName;
        protected ApiDeviceOptimization.JunkFileV1ScanItem _junkFileItem;
        protected ApiDeviceOptimization.RegistryV1ScanItem _registryItem;
        protected ApiDeviceOptimization.PrivacyV1ScanItem _privacyItem;
        protected MasterScannerMode _scanMode;

        private readonly AutoResetEvent _itemReady = new AutoResetEvent(false);
        private readonly AutoResetEvent _resultReady = new AutoResetEvent(false);
        private bool _cleanResult, _noMoreItems;
        /// <summary>Set when the clean task has died: no result comes after that, so none is waited for.</summary>
        private bool _cleanTaskFailed;

        protected bool CleanResult
        {
            get { return _cleanResult; }
            set { _cleanResult = value; _resultReady.Set(); }
        }

        /// <summary>Set when the repair ends: wakes the clean loop with no item, so it stops.</summary>
        protected bool NoMoreItems
        {
            get { return _noMoreItems; }
            set { _noMoreItems = value; _itemReady.Set(); }
        }

        protected int StartRepair(Action action)
        {
            _noMoreItems = false;
            // A new task starts with no item or result left over from a task that failed.
            _cleanTaskFailed = false;
            _itemReady.Reset();
            _resultReady.Reset();
            TaskFactory.Start(CleanerName + "CleanTask", () =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Log.Error(LogModule.Cleaner, "CleanTask fatal error: " + ex.Message);
                    _cleanTaskFailed = true;
                    CleanResult = false;
                }
            }, null);
            return 0;
        }

        protected bool CleanItem(ICleanerItem item)
        {
            var file = item as ICleanerFileItem;
            var registry = item as ICleanerRegistryItem;
            var database = item as ICleanerDatabaseItem;
            if (CleanerName == CleanerName.Junk && file != null)
                _junkFileItem = new ApiDeviceOptimization.JunkFileV1ScanItem
                {
                    Content = (uint)item.Content, RuleCategory = item.RuleCategory, RuleSubcategory = item.RuleSubcategory, Checked = item.Checked == 1,
                    Warning = item.Warning, FilePath = file.FilePath, FileName = file.FileName, Size = file.Size, Attributes = (uint)file.Attributes,
                };
            else if (CleanerName == CleanerName.Registry && registry != null)
                _registryItem = new ApiDeviceOptimization.RegistryV1ScanItem
                {
                    Content = (uint)item.Content, RuleCategory = item.RuleCategory, RuleSubcategory = item.RuleSubcategory, Checked = item.Checked == 1,
                    Warning = item.Warning, Key = registry.Key, Item = registry.Item,
                };
            else
                _privacyItem = new ApiDeviceOptimization.PrivacyV1ScanItem
                {
                    Content = (uint)item.Content, RuleCategory = item.RuleCategory, RuleSubcategory = item.RuleSubcategory, Checked = item.Checked == 1,
                    Warning = item.Warning, FilePath = file?.FilePath ?? string.Empty, FileName = file?.FileName ?? database?.Database ?? string.Empty,
                    Size = file?.Size ?? 0, Attributes = (uint)(file?.Attributes ?? 0), Key = registry?.Key ?? string.Empty, Item = registry?.Item ?? string.Empty,
                    Query = database?.Query ?? string.Empty, Format = database?.Format ?? 0, Flags = (uint)(database?.Flags ?? 0),
                };
            _itemReady.Set();
            WaitForResult();
            return _cleanResult;
        }

        protected void WaitForItem() => _itemReady.WaitOne();

        protected void WaitForResult()
        {
            if (!_cleanTaskFailed)
                _resultReady.WaitOne();
        }
    }

    /// <summary>The repair side shared by the junk and registry backends: each item goes to the native clean loop.</summary>
    public abstract class NativeCleanerBackend : CleanerBackend
    {
        public int RepairItem(ICleanerItem item) => CleanItem(item) ? 0 : 1;

        public int FinishRepair()
        {
            NoMoreItems = true;
            WaitForResult();
            return 0;
        }
    }

    public class JunkCleanerBackend : NativeCleanerBackend, ICleanerBackend
    {
        private ICleanerScanCallback _callback;

        public JunkCleanerBackend() { CleanerName = CleanerName.Junk; }

        public int CancelScan()
        {
            ApiDeviceOptimization.JunkFilesV1CancelScan();
            return 0;
        }

        public int ScanForItems(ICleanerScanCallback callback, int sessionId, MasterScannerMode mode)
        {
            _callback = callback;
            _scanMode = mode;
            ApiCommon.CommonV1SetApplication(1);
            return ApiDeviceOptimization.JunkFilesV1Scan(item =>
            {
                if (_scanMode != MasterScannerMode.Manual || item.Checked)
                    _callback.OnNewItem(new FileCleanerItem(item));
            }, sessionId);
        }

        public int StartRepair(string backupfile) => StartRepair(() =>
        {
            ApiCommon.CommonV1SetApplication(1);
            ApiDeviceOptimization.JunkFilesV1Clean((ref ApiDeviceOptimization.JunkFileV1ScanItem item) =>
            {
                WaitForItem();
                if (NoMoreItems) return false;
                item = _junkFileItem;
                return true;
            }, (item, result) => CleanResult = result);
        });
    }

    public class RegistryCleanerBackend : NativeCleanerBackend, ICleanerBackend
    {
        private ICleanerScanCallback _callback;

        public RegistryCleanerBackend() { CleanerName = CleanerName.Registry; }

        public int CancelScan()
        {
            ApiDeviceOptimization.RegistryV1CancelScan();
            return 0;
        }

        public int ScanForItems(ICleanerScanCallback callback, int sessionId, MasterScannerMode mode)
        {
            _callback = callback;
            _scanMode = mode;
            ApiCommon.CommonV1SetApplication(1);
            return ApiDeviceOptimization.RegistryV1Scan(item =>
            {
                if (_scanMode != MasterScannerMode.Manual || item.Checked)
                    _callback.OnNewItem(new RegistryCleanerItem(item));
            }, sessionId);
        }

        public int StartRepair(string backupfile) => StartRepair(() =>
        {
            ApiCommon.CommonV1SetApplication(1);
            ApiDeviceOptimization.RegistryV1Clean((ref ApiDeviceOptimization.RegistryV1ScanItem item) =>
            {
                WaitForItem();
                if (NoMoreItems) return false;
                item = _registryItem;
                return true;
            }, (item, result) => CleanResult = result);
        });
    }

    /// <summary>One item per fixed drive; repairing it defragments the drive through the defragmenter service.</summary>
    public class DefragCleanerBackend : ICleanerBackend
    {
        [Dependency]
        public IUnityContainer Container { get; set; }

        public int CancelScan() => 0;

        public int StartRepair(string backupfile) => 0;

        public int FinishRepair() => 0;

        public int ScanForItems(ICleanerScanCallback callback, int sessionId, MasterScannerMode mode)
        {
            foreach (var drive in DriveInfo.GetDrives().Where(d => d.IsReady && d.DriveType == DriveType.Fixed))
                callback.OnNewItem(new FileCleanerItem
                {
                    Content = CleanerItemContent.File, RuleCategory = "STR_CAT_DEFRAG", RuleSubcategory = "STR_CAT_DEFRAG", Checked = 1,
                    FilePath = drive.Name, FileName = string.Empty, Size = drive.TotalSize - drive.TotalFreeSpace, EntryKey = drive.Name,
                });
            return 0;
        }

        public int RepairItem(ICleanerItem item)
        {
            var drive = (item as ICleanerFileItem)?.FilePath;
            if (string.IsNullOrEmpty(drive))
                return 1;
            return Container.Resolve<IDefragmenterServiceHost>().Start(new StartDefragmenterArgs
            {
                Requester = DefragRequester.DeviceOptimizer,
                Drives = new List<DefragmenterDrive> { new DefragmenterDrive { Drive = drive[0], Mode = Common.Library.Defragmenter.DefragmenterMode.Defrag } },
            }).Response == EResponse.Success ? 0 : 1;
        }
    }
}
