/*
 * Hands cleaner items one at a time from a caller to a repair action that runs on its own task.
 * StartRepair clears the shared state and starts the action. CleanItem copies the item into one of
 * the shared scan item fields, signals _itemReady and blocks until CleanResult is set, which
 * signals _resultReady. Setting NoMoreItems also signals _itemReady, so a task blocked in
 * WaitForItem wakes when input ends. If the action throws, a failure flag and a false result
 * release the waiting caller and keep later CleanItem calls from blocking.
 */
using System;
using System.Threading;
using static Dalrotia.Optimizer.Common.Native.ApiDeviceOptimization;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.Core.Host.Services
{
    public abstract class CleanerBackend
    {
        #region Fields
        /// <summary>
        /// Chooses which scan item field MakeItemFrom fills for file and registry items, and starts
        /// the task name.
        /// </summary>
        protected CleanerName CleanerName;
        /// <summary>
        /// Shared buffers that hold one item at a time, so each CleanItem overwrites what the
        /// previous call wrote.
        /// </summary>
        protected JunkFileV1ScanItem _junkFileItem;
        protected RegistryV1ScanItem _registryItem;
        protected PrivacyV1ScanItem _privacyItem;

        /// <summary>
        /// Auto-reset events: each Set releases one waiter and resets, so one item or result signal
        /// matches one wait.
        /// </summary>
        private readonly AutoResetEvent _itemReady = new AutoResetEvent(false);
        private readonly AutoResetEvent _resultReady = new AutoResetEvent(false);
        /// <summary>
        /// Set when the cleaning task has died; no result comes after that, so none is waited for.
        /// </summary>
        private bool _cleanTaskFailed;
        protected MasterScannerMode _scanMode = MasterScannerMode.Scan;
        #endregion Fields

        #region Properties
        private bool _cleanResult;
        /// <summary>
        /// Setting this property is what releases a CleanItem blocked in WaitForResult; assigning
        /// _cleanResult alone would leave the caller waiting.
        /// </summary>
        protected bool CleanResult
        {
            get { return _cleanResult; }
            set
            {
                _cleanResult = value;
                _resultReady.Set();
            }
        }
        private bool _noMoreItems;
        /// <summary>
        /// The setter signals _itemReady with no new item copied, so a task in WaitForItem wakes
        /// and can tell from this flag that input has ended.
        /// </summary>
        protected bool NoMoreItems
        {
            get { return _noMoreItems; }
            set
            {
                _noMoreItems = value;
                _itemReady.Set();
            }
        }
        #endregion Properties

        #region Protected methods

        /// <summary>
        /// Resets state through the backing fields, not the properties, so nothing is signalled
        /// here. Both events are then reset to drop signals left over from an earlier task. It
        /// always returns 0.
        /// </summary>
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
                        action.Invoke();
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are logged and a failed result is signalled, so a CleanItem
                        // waiting on the result is released, and later ones do not wait.
                        Log.Error(LogModule.CleanerModule, "CleanTask fatal error: " + ex.Message);
                        // Set before CleanResult, so once the waiter is released any later
                        // WaitForResult sees the flag and returns at once.
                        _cleanTaskFailed = true;
                        CleanResult = false;
                    }
                }
            );

            return 0;
        }

        /// <summary>
        /// Returns the result the repair task reports, or false without waiting after the task has
        /// failed. Content chooses the copy method; any other value throws
        /// ArgumentOutOfRangeException before anything is signalled.
        /// </summary>
        protected bool CleanItem(ICleanerItem item)
        {
            switch (item.Content)
            {
                case CleanerItemContent.File:
                    MakeItemFrom(item as ICleanerFileItem);
                    break;
                case CleanerItemContent.Registry:
                    MakeItemFrom(item as ICleanerRegistryItem);
                    break;
                case CleanerItemContent.Database:
                    MakeItemFrom(item as ICleanerDatabaseItem);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // Signalled only after the fields are filled, so the task is woken for a fully copied
            // item.
            _itemReady.Set();

            WaitForResult();

            return _cleanResult;
        }

        protected void WaitForItem()
        {
            _itemReady.WaitOne();
        }

        protected void WaitForResult()
        {
            if (!_cleanTaskFailed)
            {
                _resultReady.WaitOne();
            }
        }

        /// <summary>
        /// Junk cleaner items go to _junkFileItem. Every other cleaner gets _privacyItem with its
        /// registry and query fields set empty. Checked becomes true only for the value 1.
        /// </summary>
        private void MakeItemFrom(ICleanerFileItem item)
        {
            // fill item differently depending on the cleaner name
            if (this.CleanerName == CleanerName.Junk)
            {
                _junkFileItem.Content = (uint)item.Content;
                _junkFileItem.RuleCategory = item.RuleCategory;
                _junkFileItem.RuleSubcategory = item.RuleSubcategory;
                _junkFileItem.Checked = item.Checked == 1;
                _junkFileItem.Warning = item.Warning;
                _junkFileItem.FilePath = item.FilePath;
                _junkFileItem.FileName = item.FileName;
                _junkFileItem.Size = item.Size;
                _junkFileItem.Attributes = (uint)item.Attributes;
            }
            else
            {
                _privacyItem.Content = (uint)item.Content;
                _privacyItem.RuleCategory = item.RuleCategory;
                _privacyItem.RuleSubcategory = item.RuleSubcategory;
                _privacyItem.Checked = item.Checked == 1;
                _privacyItem.Warning = item.Warning;
                _privacyItem.FilePath = item.FilePath;
                _privacyItem.FileName = item.FileName;
                _privacyItem.Size = item.Size;
                _privacyItem.Attributes = (uint)item.Attributes;
                _privacyItem.Flags = 0; // not applicable
                _privacyItem.Key = String.Empty;
                _privacyItem.Item = String.Empty;
                _privacyItem.Query = String.Empty;
            }
        }

        /// <summary>
        /// Registry cleaner items go to _registryItem; others go to _privacyItem with the file
        /// fields emptied and Attributes zeroed.
        /// </summary>
        private void MakeItemFrom(ICleanerRegistryItem item)
        {
            // fill item differently depending on the cleaner name
            if (this.CleanerName == CleanerName.Registry)
            {
                _registryItem.Content = (uint)item.Content;
                _registryItem.RuleCategory = item.RuleCategory;
                _registryItem.RuleSubcategory = item.RuleSubcategory;
                _registryItem.Checked = item.Checked == 1;
                _registryItem.Warning = item.Warning;
                _registryItem.Key = item.Key;
                _registryItem.Item = item.Item;
            }
            else
            {
                _privacyItem.Content = (uint)item.Content;
                _privacyItem.RuleCategory = item.RuleCategory;
                _privacyItem.RuleSubcategory = item.RuleSubcategory;
                _privacyItem.Checked = item.Checked == 1;
                _privacyItem.Warning = item.Warning;
                _privacyItem.FilePath = String.Empty;
                _privacyItem.FileName = String.Empty;
                _privacyItem.Key = item.Key;
                _privacyItem.Item = item.Item;
                _privacyItem.Attributes = 0;
                _privacyItem.Query = String.Empty;
            }
        }

        /// <summary>
        /// Always fills _privacyItem: the database path goes into FileName with an empty FilePath,
        /// which DatabaseCleanerItem joins back, since Path.Combine("", name) gives name.
        /// </summary>
        private void MakeItemFrom(ICleanerDatabaseItem item)
        {
            _privacyItem.Content = (uint)item.Content;
            _privacyItem.RuleCategory = item.RuleCategory;
            _privacyItem.RuleSubcategory = item.RuleSubcategory;
            _privacyItem.Checked = item.Checked == 1;
            _privacyItem.Warning = item.Warning;
            _privacyItem.Key = String.Empty;
            _privacyItem.Item = String.Empty;
            _privacyItem.FileName = item.Database;
            _privacyItem.FilePath = String.Empty;
            _privacyItem.Query = item.Query;
            _privacyItem.Format = item.Format;
            _privacyItem.Flags = (uint)item.Flags;
        }

        // methods for handling InProgress status
        protected bool IsInProgress(uint attributes)
        {
            // Tests a single bit of the attribute word and ignores the others.
            return (attributes & 0x10000000u) != 0;
        }

        protected void ResetProgressFlag(ref uint attributes)
        {
            // Clears the same bit IsInProgress tests and keeps all others; for example, 0x10000020
            // becomes 0x00000020.
            attributes &= ~0x10000000u;
        }
        #endregion
    }
}
