// The cleaner items the repair side builds from a scan-result row (the worker's Cleaner, CleanerLogfile,
// RecycleBinCleanerBackend), declared nowhere in SystemSpeedup; after the Optimizer host's CleanerItem.cs (030).
using System;
using System.IO;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Native = Dalrotia.Optimizer.Common.Native.ApiDeviceOptimization;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    /// <summary>Reads a scan-result row (tables keep RuleChecked and, once the user chose, UserChecked).</summary>
    internal static class CleanerItemRow
    {
        /// <summary>
        /// A missing column and a null value both come back as an empty string, so callers only
        /// need to test for "".
        /// </summary>
        public static string Get(DatabaseBackendExecuteResultItem row, string column) =>
            row.TryGetValue(column, out var value) && value != null ? value : "";

        /// <summary>An item as a native scan (the junk, registry and privacy backends) reports it.</summary>
        public static void Fill(CleanerItem item, uint content, string category, string subcategory, bool isChecked, string warning)
        {
            // The content arrives as a raw number and is cast to the enum as it stands.
            item.Content = (CleanerItemContent)content;
            item.RuleCategory = category;
            item.RuleSubcategory = subcategory;
            // Checked is stored as 1 or 0.
            item.Checked = isChecked ? 1 : 0;
            item.Warning = warning;
        }

        public static void Fill(CleanerItem item, DatabaseBackendExecuteResultItem row)
        {
            item.RuleCategory = CleanerItemRow.Get(row, "RuleCategory");
            item.RuleSubcategory = CleanerItemRow.Get(row, "RuleSubcategory");
            var userChecked = CleanerItemRow.Get(row, "UserChecked");
            // The user's choice overrides the rule's default. Any non-empty UserChecked text, even
            // "0", is converted instead of RuleChecked, and only an empty UserChecked falls back
            // to RuleChecked.
            item.Checked = TableHelper.ToInt(userChecked != "" ? userChecked : CleanerItemRow.Get(row, "RuleChecked"));
            item.Warning = CleanerItemRow.Get(row, "Warning");
        }
    }

    /// <summary>
    /// A file item can be built from a stored row or from a native junk or privacy scan item. The
    /// row form also fills EntryKey and ItemsCount, while the native forms fill ModifiedTime.
    /// </summary>
    public class FileCleanerItem : CleanerItem, ICleanerFileItem
    {
        /// <summary>
        /// Leaves every field at its default, with ModifiedTime at DateTime.MinValue.
        /// </summary>
        public FileCleanerItem() { }

        public FileCleanerItem(DatabaseBackendExecuteResultItem row)
        {
            CleanerItemRow.Fill(this, row);
            // Filling from a row sets no Content, so each row constructor sets the kind itself.
            Content = CleanerItemContent.File;
            FilePath = CleanerItemRow.Get(row, "Path");
            FileName = CleanerItemRow.Get(row, "FileName");
            Size = TableHelper.ToLong(CleanerItemRow.Get(row, "FileSize"));
            Attributes = TableHelper.ToInt(CleanerItemRow.Get(row, "Attributes"));
            ItemsCount = TableHelper.ToLong(CleanerItemRow.Get(row, "ItemsCount"));
            EntryKey = CleanerItemRow.Get(row, "EntryKey");
        }

        public FileCleanerItem(Native.JunkFileV1ScanItem item)
        {
            CleanerItemRow.Fill(this, item.Content, item.RuleCategory, item.RuleSubcategory, item.Checked, item.Warning);
            FilePath = item.FilePath;
            FileName = item.FileName;
            Size = item.Size;
            Attributes = (int)item.Attributes;
            // The native time is a Windows file time read as UTC. Items built from rows keep
            // DateTime.MinValue.
            ModifiedTime = DateTime.FromFileTimeUtc(item.ModifiedTime);
        }

        public FileCleanerItem(Native.PrivacyV1ScanItem item)
        {
            CleanerItemRow.Fill(this, item.Content, item.RuleCategory, item.RuleSubcategory, item.Checked, item.Warning);
            FilePath = item.FilePath;
            FileName = item.FileName;
            Size = item.Size;
            Attributes = (int)item.Attributes;
            ModifiedTime = DateTime.FromFileTimeUtc(item.ModifiedTime);
        }

        public string FilePath { get; set; }
        public string FileName { get; set; }
        public long Size { get; set; }
        public int Attributes { get; set; }
        public DateTime ModifiedTime { get; set; } = DateTime.MinValue;
        public string EntryKey { get; set; }
        public long ItemsCount { get; set; }
        /// <summary>
        /// Null parts count as empty: a null FilePath with the FileName "a.tmp" gives "a.tmp".
        /// </summary>
        public string FullFileName => Path.Combine(FilePath ?? "", FileName ?? "");
    }

    /// <summary>
    /// Registry item whose Key and Item come from a row, a registry scan item or a privacy scan
    /// item.
    /// </summary>
    public class RegistryCleanerItem : CleanerItem, ICleanerRegistryItem
    {
        public RegistryCleanerItem(DatabaseBackendExecuteResultItem row)
        {
            CleanerItemRow.Fill(this, row);
            Content = CleanerItemContent.Registry;
            Key = CleanerItemRow.Get(row, "Key");
            Item = CleanerItemRow.Get(row, "Item");
        }

        public RegistryCleanerItem(Native.RegistryV1ScanItem item)
        {
            CleanerItemRow.Fill(this, item.Content, item.RuleCategory, item.RuleSubcategory, item.Checked, item.Warning);
            Key = item.Key;
            Item = item.Item;
        }

        public RegistryCleanerItem(Native.PrivacyV1ScanItem item)
        {
            CleanerItemRow.Fill(this, item.Content, item.RuleCategory, item.RuleSubcategory, item.Checked, item.Warning);
            Key = item.Key;
            Item = item.Item;
        }

        public string Key { get; set; }
        public string Item { get; set; }
    }

    /// <summary>
    /// Database item that reads its fields by column from a row, or takes them from a privacy scan
    /// item.
    /// </summary>
    public class DatabaseCleanerItem : CleanerItem, ICleanerDatabaseItem
    {
        public DatabaseCleanerItem(DatabaseBackendExecuteResultItem row)
        {
            CleanerItemRow.Fill(this, row);
            Content = CleanerItemContent.Database;
            Database = CleanerItemRow.Get(row, "Database");
            Query = CleanerItemRow.Get(row, "Query");
            // The text is converted to int and then cast to uint.
            Format = (uint)TableHelper.ToInt(CleanerItemRow.Get(row, "Format"));
            Value = CleanerItemRow.Get(row, "Value");
            Flags = TableHelper.ToInt(CleanerItemRow.Get(row, "Flags"));
        }

        public DatabaseCleanerItem(Native.PrivacyV1ScanItem item)
        {
            CleanerItemRow.Fill(this, item.Content, item.RuleCategory, item.RuleSubcategory, item.Checked, item.Warning);
            // The privacy scan item supplies the database path in its FileName field.
            Database = item.FileName;
            Query = item.Query;
            Format = item.Format;
            Value = item.Value;
            Flags = (int)item.Flags;
        }

        public string Database { get; set; }
        public string Query { get; set; }
        public uint Format { get; set; }
        public string Value { get; set; }
        public int Flags { get; set; }
    }
}

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
    // The item attributes, flags and kinds the cleaner items services (Junk/Privacy/RegistryItemsService) test and no
    // file declares. Windows7Key is 4 (CleanerItemHelper names a row by its key when Attributes is 4); the native
    // component's other values are not in the repository: these need only differ.
    [Flags]
    public enum EItemAttributes { Inaccessible = 1, Windows7Key = 4 }

    /// <summary>
    /// Inaccessible and HideInUI are separate bits, so an item can carry both, giving the value 3.
    /// </summary>
    [Flags]
    public enum EItemFlags { Inaccessible = 1, HideInUI = 2 }

    /// <summary>Display kinds of a privacy item, after the content kinds (File, Registry, Database, Startup).</summary>
    public enum EItemType { KeyAsName = 4, ValueAsName, RegValueName }
}
