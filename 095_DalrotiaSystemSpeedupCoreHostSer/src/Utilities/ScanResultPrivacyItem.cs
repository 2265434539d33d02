/*
 * Turns one database result row into a cleaner item whose values cannot change after construction.
 * The base class reads each named column once in its constructor, converts numeric columns to int
 * or long and time columns to Unix timestamps, and stores strings unchanged in readonly fields.
 * The derived class adds no state; it exposes those fields through read-only properties and casts
 * integer codes to the cleaner enum types, so one object can be passed as a file, registry or
 * database cleaner item.
 */
using System;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using SpeedupInterface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
    /// <summary>
    /// Fields are protected so the derived class can expose them, and readonly so they are fixed
    /// once the constructor finishes.
    /// </summary>
    public class ScanResultPrivacyItem2
    {
        protected readonly int _Content;
        protected readonly int _Attributes;
        protected readonly string _RuleCategory;
        protected readonly string _RuleSubCategory;
        protected readonly int _Flags;
        protected readonly string _Value;
        protected readonly long _AccessedTime;
        protected readonly long _CreatedTime;
        protected readonly string _FileName;
        protected readonly long _ModifiedTime;
        protected readonly long _Size;
        protected readonly string _Key;
        protected readonly string _Path;
        protected readonly int _Reason;
        protected readonly int _Root;
        protected readonly string _Item;
        protected readonly string _Database;
        protected readonly int _Format;
        protected readonly string _Query;

        /// <summary>
        /// Every column lookup and conversion happens here once, so the property getters only
        /// return stored values.
        /// </summary>
        public ScanResultPrivacyItem2(DatabaseBackendExecuteResultItem data)
        {
            _Content = Core.Host.Database.TableHelper.ToInt(data["Content"]);
            _Attributes = Core.Host.Database.TableHelper.ToInt(data["Attributes"]);
            _RuleCategory = data["RuleCategory"];
            // The column is read as RuleSubcategory, with a lowercase c.
            _RuleSubCategory = data["RuleSubcategory"];
            _Flags = Core.Host.Database.TableHelper.ToInt(data["Flags"]);
            _Value = data["Value"];
            // Each time column takes two steps: TableHelper.ToDateTime turns the stored value into
            // a DateTime, then TimestampHelper.DateTimeToUnixTimestamp turns that into a long Unix
            // timestamp.
            _AccessedTime = TimestampHelper.DateTimeToUnixTimestamp(Core.Host.Database.TableHelper.ToDateTime(data["AccessedTime"]));
            _CreatedTime = TimestampHelper.DateTimeToUnixTimestamp(Core.Host.Database.TableHelper.ToDateTime(data["CreatedTime"]));
            _FileName = data["FileName"];
            _ModifiedTime = TimestampHelper.DateTimeToUnixTimestamp(Core.Host.Database.TableHelper.ToDateTime(data["ModifiedTime"]));
            // The size is read from the FileSize column, not from a column named Size.
            _Size = Core.Host.Database.TableHelper.ToLong(data["FileSize"]);
            _Key = data["Key"];
            _Path = data["Path"];
            _Reason = Core.Host.Database.TableHelper.ToInt(data["Reason"]);
            _Root = Core.Host.Database.TableHelper.ToInt(data["Root"]);
            _Item = data["Item"];
            _Database = data["Database"];
            _Format = Core.Host.Database.TableHelper.ToInt(data["Format"]);
            _Query = data["Query"];
        }
    }

    /// <summary>
    /// Exposes the stored row through the properties of several cleaner interfaces at once, so the
    /// same instance can serve file, registry and database consumers.
    /// </summary>
    public class ScanPrivacyItem2 : ScanResultPrivacyItem2, ICleanerFileItem, ICleanerRegistryItem, ICleanerDatabaseItem, ICleanerItem
    {
    public ScanPrivacyItem2(DatabaseBackendExecuteResultItem data) : base(data) { }

    public long AccessedTime
    {
        get { return _AccessedTime; }
    }

    public CleanerItemContent Content
    {
        // The enum cast does not check the integer, so a code with no matching CleanerItemContent
        // member is returned as that raw value; the same holds for Reason, Root and Format.
        get { return (CleanerItemContent)_Content; }
    }

    public long CreatedTime
    {
        get { return _CreatedTime; }
    }

    public string Filename
    {
        get { return _FileName; }
    }

    public int Flags
    {
        get { return _Flags; }
    }

    public long ModifiedTime
    {
        get { return _ModifiedTime; }
    }

    public long Size
    {
        get { return _Size; }
    }

    public int Attributes
    {
        get { return _Attributes; }
    }

    public string RuleCategory
    {
        get { return _RuleCategory; }
    }

    public string RuleSubcategory
    {
        get { return _RuleSubCategory; }
    }

    public string Key
    {
        get { return _Key; }
    }

    public string Path
    {
        get { return _Path; }
    }

    public CleanerItemReason Reason
    {
        get { return (CleanerItemReason)_Reason; }
    }

    public CleanerItemRoot Root
    {
        get { return (CleanerItemRoot)_Root; }
    }

    public string Value
    {
        get { return _Value; }
    }

    public string item
    {
        get { return _Item; }
    }

    public string Database
    {
        get { return _Database; }
    }

    public CleanerItemFormat Format
    {
        get { return (CleanerItemFormat)_Format; }
    }

    public string Query
    {
        get { return _Query; }
    }
    }
}
