/*
 * Cleaner items of three kinds, file, registry and database, each built from a native scan record
 * or from a database result row. Scan record constructors copy fields and take Content from the
 * record. Row constructors read columns by enum name through the base constructor and set Content
 * to their own kind. The shared base holds the fields CleanerBackend reads for every kind, with
 * Checked kept as an int.
 */
using System;
using static Dalrotia.Optimizer.Common.Native.ApiDeviceOptimization;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Host.Database;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Database;
using System.IO;

namespace Dalrotia.Optimizer.Core.Host.Services
{
    public abstract class CleanerItem : ICleanerItem
    {
        /// <summary>
        /// Leaves every property at its default value.
        /// </summary>
        protected CleanerItem()
        {
        }

        /// <summary>
        /// Reads the shared columns through CleanerFileItemsColumn names for all three kinds;
        /// RuleCategory, RuleSubcategory and Warning are taken as stored, and UserChecked goes
        /// through TableHelper.ToInt.
        /// </summary>
        protected CleanerItem(DatabaseBackendExecuteResultItem item)
        {
            RuleCategory = item[CleanerFileItemsColumn.RuleCategory.ToString()];
            RuleSubcategory = item[CleanerFileItemsColumn.RuleSubcategory.ToString()];
            Checked = TableHelper.ToInt(item[CleanerFileItemsColumn.UserChecked.ToString()]);
            Warning = item[CleanerFileItemsColumn.Warning.ToString()];
        }

        #region ICleanerItem implementation
        public CleanerItemContent Content { get; set; }
        public string RuleCategory { get; set; }
        public string RuleSubcategory { get; set; }
        /// <summary>
        /// Scan record constructors map true to 1 and false to 0, and CleanerBackend treats only 1
        /// as checked.
        /// </summary>
        public int Checked { get; set; }
        public string Warning { get; set; }
        #endregion
    }

    public class FileCleanerItem : CleanerItem, ICleanerFileItem
    {
        public FileCleanerItem()
        {
        }

        public FileCleanerItem(JunkFileV1ScanItem item)
        {
            // Cast from the record's number, so Content keeps whatever value the scanner reported.
            Content = (CleanerItemContent)item.Content;
            RuleCategory = item.RuleCategory;
            RuleSubcategory = item.RuleSubcategory;
            Checked = item.Checked ? 1 : 0;
            Warning = item.Warning;
            FilePath = item.FilePath;
            FileName = item.FileName;
            Size = item.Size;
            // In the default unchecked context, an unsigned attribute word with the top bit set
            // becomes a negative int.
            Attributes = (int)item.Attributes;
            ModifiedTime = TimestampHelper.UnixTimestampToDateTime(item.ModifiedTime);
        }

        public FileCleanerItem(PrivacyV1ScanItem item)
        {
            Content = (CleanerItemContent)item.Content;
            RuleCategory = item.RuleCategory;
            RuleSubcategory = item.RuleSubcategory;
            Checked = item.Checked ? 1 : 0;
            Warning = item.Warning;
            FilePath = item.FilePath;
            FileName = item.FileName;
            Size = item.Size;
            Attributes = (int)item.Attributes;
            ModifiedTime = TimestampHelper.UnixTimestampToDateTime(item.ModifiedTime);
        }

        public FileCleanerItem(DatabaseBackendExecuteResultItem item): base(item)
        {
            Content = CleanerItemContent.File;
            FilePath = item[CleanerFileItemsColumn.Path.ToString()];
            FileName = item[CleanerFileItemsColumn.FileName.ToString()];
            Size = TableHelper.ToLong(item[CleanerFileItemsColumn.FileSize.ToString()]);
            Attributes = TableHelper.ToInt(item[CleanerFileItemsColumn.Attributes.ToString()]);
            // Rows give no modification time, so DateTime.MinValue is used.
            ModifiedTime = DateTime.MinValue;
            // Filled only from a database row; the scan record constructors leave EntryKey null.
            EntryKey = item[CleanerFileItemsColumn.EntryKey.ToString()];
        }

        #region Implementation of ICleanerFileItem

        public string FilePath { get; set; }
        public string FileName { get; set; }
        public long Size { get; set; }
        public int Attributes { get; set; }
        public DateTime ModifiedTime { get; set; }
        public string EntryKey { get; set; }

        /// <summary>
        /// Joins path and name with Path.Combine; when FileName is rooted, the result is FileName
        /// alone.
        /// </summary>
        public string FullFileName
        {
            get
            {
                return Path.Combine(FilePath, FileName);
            }
        }
        #endregion
    }

    public class RegistryCleanerItem : CleanerItem, ICleanerRegistryItem
    {
        public RegistryCleanerItem()
        {
        }

        public RegistryCleanerItem(RegistryV1ScanItem item)
        {
            Content = (CleanerItemContent)item.Content;
            RuleCategory = item.RuleCategory;
            RuleSubcategory = item.RuleSubcategory;
            Checked = item.Checked ? 1 : 0;
            Warning = item.Warning;
            Key = item.Key;
            Item = item.Item;
        }

        /// <summary>
        /// Takes only Key and Item from the privacy record and ignores its file and query fields.
        /// </summary>
        public RegistryCleanerItem(PrivacyV1ScanItem item)
        {
            Content = (CleanerItemContent)item.Content;
            RuleCategory = item.RuleCategory;
            RuleSubcategory = item.RuleSubcategory;
            Checked = item.Checked ? 1 : 0;
            Warning = item.Warning;
            Key = item.Key;
            Item = item.Item;
        }

        public RegistryCleanerItem(DatabaseBackendExecuteResultItem item) : base(item)
        {
            Content = CleanerItemContent.Registry;
            Key = item[CleanerRegistryItemsColumn.Key.ToString()];
            Item = item[CleanerRegistryItemsColumn.Item.ToString()];
        }

        #region Implementation of ICleanerRegistryItem
        public string Key { get; set; }
        public string Item { get; set; }
        #endregion
    }

    public class DatabaseCleanerItem : CleanerItem, ICleanerDatabaseItem
    {
        public DatabaseCleanerItem()
        {
        }

        public DatabaseCleanerItem(PrivacyV1ScanItem item)
        {
            Content = (CleanerItemContent)item.Content;
            RuleCategory = item.RuleCategory;
            RuleSubcategory = item.RuleSubcategory;
            Checked = item.Checked ? 1 : 0;
            Warning = item.Warning;
            // Joins FilePath and FileName; records filled by CleanerBackend for a database item
            // have an empty FilePath, so the name alone comes back.
            Database = Path.Combine(item.FilePath, item.FileName);
            Query = item.Query;
            Format = item.Format;
            Value = item.Value;
            Flags = (int)item.Flags;
        }

        public DatabaseCleanerItem(DatabaseBackendExecuteResultItem item)
            : base(item)
        {
            Content = CleanerItemContent.Database;
            Database = item[CleanerDatabaseItemsColumn.Database.ToString()];
            Query = item[CleanerDatabaseItemsColumn.Query.ToString()];
            // Read as an int from the row and cast to uint, so a negative stored value wraps to a
            // large unsigned one.
            Format = (uint)TableHelper.ToInt(item[CleanerDatabaseItemsColumn.Format.ToString()]);
            Value = item[CleanerDatabaseItemsColumn.Value.ToString()];
            Flags = TableHelper.ToInt(item[CleanerDatabaseItemsColumn.Flags.ToString()]);
        }

        #region Implementation of DatabaseCleanerItem

        public string Database { get; set; }
        public string Query { get; set; }
        public uint Format { get; set; }
        public string Value { get; set; }
        public int Flags {get; set;}
        #endregion Implementation of DatabaseCleanerItem
    }
}
