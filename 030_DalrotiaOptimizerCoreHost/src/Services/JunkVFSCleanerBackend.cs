namespace Dalrotia.Optimizer.Core.Host.Services
{
    using Dalrotia.Optimizer.Common.Native;
    using Dalrotia.Optimizer.Common.Tools;
    using Dalrotia.Optimizer.Core.Common.Library;
    using Dalrotia.Optimizer.Core.Common.Library.VirtualFileSystem;
    using Dalrotia.Optimizer.Core.Services.Interface;
    using Dalrotia.Optimizer.Core.Services.Library;
    using Dalrotia.Optimizer.Core.Host.Services.VFS;
    using Microsoft.Practices.Unity;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Dalrotia.Optimizer.Infrastructure.Exception;
    using Dalrotia.Optimizer.Core.Services.Utility;

    /// <summary>
    /// Implementation for the virtual file system cleaner backend. 
    /// </summary>
    public class JunkVFSCleanerBackend : CleanerBackend, ICleanerBackend
    {
        /// <summary>
        /// Gets or sets the settings service.
        /// </summary>
        /// <value>The settings service.</value>
        [Dependency]
        public ISettingsServiceHost SettingsService { get; set; }

        /// <summary>
        /// Gets or sets the scanner.
        /// </summary>
        /// <value>The scanner.</value>
        [Dependency]
        public IScanner Scanner { get; set; }

        /// <summary>
        /// Dependency injection container
        /// </summary>
        [Dependency]
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// Whether to cancel the current scan or not
        /// </summary>
        private bool _cancel = false;

        /// <summary>
        /// Callback of the current scan
        /// </summary>
        private ICleanerScanCallback _scanCallback;

        /// <summary>
        /// Whether the scanner handlers are attached or not
        /// </summary>
        private bool _handlersAttached = false;

        /// <summary>
        /// Total size of repairable Scan items
        /// </summary>
        private long _size = 0;

        /// <summary>
        /// Total number of items which will be repaired
        /// </summary>
        private long _count = 0;

        /// <summary>
        /// Whether in progress or not
        /// </summary>
        private bool _inProgress = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="JunkVFSCleanerBackend"/> class.
        /// </summary>
        public JunkVFSCleanerBackend()
        {
            CleanerName = CleanerName.Junk;
        }

        /// <summary>
        /// Cancels the scan.
        /// </summary>
        /// <returns>backend errors</returns>
        public int CancelScan()
        {
            // Sets the _cancel flag checked in ScanForItems so drives still queued are skipped,
            // and signals the scanner.
            _cancel = true;
            Scanner.Cancel();
            return 0;
        }

        /// <summary>
        /// Finishes the repair process. It waits for the repair thread to finish.
        /// </summary>
        /// <returns>backend errors</returns>
        public int FinishRepair()
        {
            // Setting NoMoreItems before waiting makes the blocked GetNextItem return false, which
            // ends the native clean loop so WaitForResult can return.
            NoMoreItems = true;
            WaitForResult();

            return 0;
        }

        /// <summary>
        /// Repairs the item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>backend errors</returns>
        public int RepairItem(ICleanerItem item)
        {
            // Returns 2 when the native engine flagged the item as still in progress, 0 on success
            // and 1 when CleanItem failed.
            if (CleanItem(item))
                if (this._inProgress)
                    return 2; // in progress
                else
                    return 0;

            return 1; // general error
        }

        /// <summary>
        /// Gets the scan locations.
        /// </summary>
        /// <returns>list of letters representing scan locations</returns>
        private List<string> GetScanLocations()
        {
            // The setting is a semicolon list such as "c:;d:"; only the first character of each
            // entry is kept, giving "c" and "d".
            var setting = SettingsService.GetValue(new SettingsGetArgs { Section = "Scanner", Key = "AdditionalLocations", Default = "" });
            if (setting.Response == EResponse.Ok && !string.IsNullOrWhiteSpace(setting.Value))
            {
                var drives = setting.Value.Split(new char[] { ';' });

                // An empty entry, as after a trailing ';', yields "\0" from FirstOrDefault and so
                // matches no drive.
                return drives.Select(drive => drive.FirstOrDefault().ToString()).ToList();
            }
            else
            {
                // With no setting, a failed read or a blank value, only drive C is scanned.
                return new List<string> { "c" };
            }
        }

        /// <summary>
        /// Retrieves a list of NTFS Drives
        /// </summary>
        /// <returns>list of DriveInfo</returns>
        private List<DriveInfo> GetLocalDrives()
        {
            var locations = this.GetScanLocations();
            var allDrives = DriveInfo.GetDrives();

            // A drive must be listed, ready, formatted NTFS and fixed or removable; IsReady is
            // tested before DriveFormat, which would throw on a drive that is not ready.
            return allDrives.Where(
                (drive) => locations.Any((s) =>
                    s.Equals(
                        drive.RootDirectory.Name.FirstOrDefault().ToString(),
                        StringComparison.InvariantCultureIgnoreCase)) &&
                        drive.IsReady &&
                        drive.DriveFormat.Equals("ntfs", StringComparison.InvariantCultureIgnoreCase) &&
                        ( drive.DriveType == DriveType.Fixed ||
                          drive.DriveType == DriveType.Removable )).ToList();
        }

        /// <summary>
        /// Converts ticks to .Net DateTime
        /// </summary>
        /// <param name="ticks">ticks to convert</param>
        /// <returns>DateTime</returns>
        private DateTime TicksToDateTime(Int64 ticks)
        {
            try
            {
                // Ticks outside the DateTime range throw, so such modified times fall back to
                // DateTime.MinValue instead of aborting the item.
                return new DateTime(ticks);
            }
            catch (Exception)
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Creates the file item.
        /// </summary>
        /// <param name="rule">The rule.</param>
        /// <param name="item">The item.</param>
        /// <returns>ICleanerItem</returns>
        private ICleanerItem CreateFileItem(IRule rule, IFSItem item)
        {
            var temp = new FileCleanerItem
            {
                Content = CleanerItemContent.File,
                RuleCategory = rule.Category,
                RuleSubcategory = rule.SubCategory,
                FilePath = item.Path,
                FileName = item.Name,
                Size = item.FullSize,
                Attributes = (int)item.Attributes,
                ModifiedTime = TicksToDateTime(item.Modified),
                Checked = rule.Checked ? 1 : 0
            };

            // Running totals grow for every item reported and are never reset in this class, so
            // they add up across scans.
            _size += temp.Size;
            _count += 1;
            return temp;
        }

        /// <summary>
        /// Scans for items.
        /// </summary>
        /// <param name="callback">The callback interface.</param>
        /// <param name="sessionId">The session identifier.</param>
        /// <param name="mode">The scanner mode.</param>
        /// <returns>backend errors</returns>
        public int ScanForItems(ICleanerScanCallback callback, int sessionId, MasterScannerMode mode)
        {
            _scanMode = mode;
            _cancel = false;

            // Handlers are added once and report to the callback of the current scan.
            _scanCallback = callback;
            if (!_handlersAttached)
            {
            _handlersAttached = true;
            this.Scanner.OnNewItem += (rule, item) =>
                {
                    // In Recommended mode only items of checked rules are reported; other modes
                    // report everything.
                    if (_scanMode == MasterScannerMode.Recommended && !rule.Checked) // No editing selected for scan mode
                        return;

                    _scanCallback.OnNewItem(CreateFileItem(rule, item));
                };

            this.Scanner.OnProgress += (progress) =>
                {
                    // Progress text is left empty for the caller; the numeric progress only goes
                    // to the log.
                    _scanCallback.OnProgress(string.Empty); // Can be displayed as progress details
                    Log.Info((LogModule)MessageCategory.VfsBackend, "Progress: " + progress);
                };
            }

            var drives = this.GetLocalDrives();

            foreach (var drive in drives)
            {
                // _cancel is cleared at the start of the scan and checked only between drives, so
                // a drive already being scanned is not interrupted here.
                if (_cancel)
                {
                    break;
                }

                Log.Verbose((LogModule)MessageCategory.VfsBackend, "Scanning start drive " + drive);

                // A fresh IFSItem source is resolved per drive; the last argument is true for
                // every mode except Recommended.
                this.Scanner.Scan(drive, Container.Resolve<IFileSystem>(), sessionId, true, mode != MasterScannerMode.Recommended);

                Log.Verbose((LogModule)MessageCategory.VfsBackend, "Scanning stop drive " + drive);
            }
            
            return 0; // errors
        }

        /// <summary>
        /// Starts the repair process.
        /// </summary>
        /// <param name="backupfile">The backup parameter is not used yet.</param>
        /// <returns>backend errors</returns>
        public int StartRepair(string backupfile)
        {
            return StartRepair(
                () =>
                {
                    // The application id must be set on the native engine before it starts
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
            Log.Verbose((LogModule)MessageCategory.VfsBackend, string.Format("Cleaning VFS item \"{0}\" result: {1}", Path.Combine(item.FilePath, item.FileName), result));
            // The in-progress state is read from the attributes the engine returns, and RepairItem
            // reports it as code 2.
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
            // Blocks until the main thread hands over an item or sets NoMoreItems.
            WaitForItem();

            if (NoMoreItems)
            {
                return false;
            }
            item = _junkFileItem;
            // The progress flag is cleared before the item goes to the engine so a leftover flag
            // is not read as in progress, and _inProgress is reset to match.
            ResetProgressFlag(ref item.Attributes);
            this._inProgress = false;

            return true;
        }
    }
}
