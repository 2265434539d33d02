/*
 * Turns one scan-result row into an in-memory item for the cleaner. ScanResultPrivacyItem reads
 * each column by name into protected fields. Numeric text is converted with TableHelper, and the
 * three date columns become Unix timestamps through TimestampHelper. The SafeRule column becomes
 * the tag "safe" or an empty string. ScanPrivacyItem adds no state of its own. It exposes those
 * fields through the file, registry, database and general cleaner item interfaces, so one object
 * serves all four. Its setters write straight to the fields, except Content, whose setter discards
 * the value.
 */
using System;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Common.Library;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
    /// <summary>
    /// The fields are protected so that ScanPrivacyItem can expose them. This class has no public
    /// members apart from its constructor.
    /// </summary>
    public class ScanResultPrivacyItem
    {
        protected int PropContent = 0;
        protected int PropAttributes = 0;
        protected string PropRuleCategory;
        protected string PropRuleSubCategory;
        protected int PropFlags = 0;
        protected string PropValue = string.Empty;
        protected long PropAccessedTime = 0;
        protected long PropCreatedTime = 0;
        protected string PropFileName;
        protected long PropModifiedTime = 0;
        protected long PropSize = 0;
        protected string PropKey = string.Empty;
        protected string PropPath = string.Empty;
        protected int PropReason = 0;
        protected int PropRoot = 0;
        protected string PropItem;
        protected string PropDatabase;
        protected int PropFormat = 0;
        protected string PropQuery;
        /// <summary>
        /// The default of 1 applies only before construction. The constructor always overwrites it
        /// from the row's Checked column.
        /// </summary>
        protected int PropChecked = 1;
        protected string PropWarning;
        protected string PropTags;
        protected string PropCaption;

        /// <summary>
        /// Every column named here is read from the row, including Caption and SafeRule, whether or
        /// not the item is a file, registry or database entry.
        /// </summary>
        public ScanResultPrivacyItem(DatabaseBackendExecuteResultItem data)
        {
            this.PropContent = TableHelper.ToInt(data["Content"]);
            this.PropAttributes = TableHelper.ToInt(data["Attributes"]);
            this.PropRuleCategory = data["RuleCategory"]; ;
            this.PropRuleSubCategory = data["RuleSubcategory"]; ;
            this.PropFlags = TableHelper.ToInt(data["Flags"]);
            this.PropValue = data["Value"];
            // The row holds dates that TableHelper parses. The item holds them as Unix timestamps,
            // which the time properties return.
            this.PropAccessedTime = TimestampHelper.DateTimeToUnixTimestamp(TableHelper.ToDateTime(data["AccessedTime"]));
            this.PropCreatedTime = TimestampHelper.DateTimeToUnixTimestamp(TableHelper.ToDateTime(data["CreatedTime"]));
            this.PropFileName = data["FileName"]; ;
            this.PropModifiedTime = TimestampHelper.DateTimeToUnixTimestamp(TableHelper.ToDateTime(data["ModifiedTime"]));
            this.PropSize = TableHelper.ToLong(data["FileSize"]);
            this.PropKey = data["Key"];
            this.PropPath = data["Path"];
            this.PropReason = TableHelper.ToInt(data["Reason"]);
            this.PropRoot = TableHelper.ToInt(data["Root"]);
            this.PropItem = data["Item"];
            this.PropDatabase = data["Database"];
            this.PropFormat = TableHelper.ToInt(data["Format"]);
            this.PropQuery = data["Query"];
            this.PropChecked = TableHelper.ToInt(data["Checked"]);
            this.PropWarning = data["Warning"];
            // SafeRule is reduced to one tag. A true value gives "safe", and anything else gives
            // an empty string.
            this.PropTags = TableHelper.ToBool(data["SafeRule"])
                ? "safe"
                : string.Empty;
            this.PropCaption = data["Caption"];
        }
    }

    /// <summary>
    /// One object implements every item interface. Members that do not apply to a given row simply
    /// return whatever that row's column held.
    /// </summary>
    public class ScanPrivacyItem : ScanResultPrivacyItem, ICleanerFileItem, ICleanerRegistryItem, ICleanerDatabaseItem, ICleanerItem
    {
        public ScanPrivacyItem(DatabaseBackendExecuteResultItem data) : base(data)
        {
        }

        /// <summary>
        /// The value is only ever taken from the Content column. Assigning it has no effect, so the
        /// getter always returns what the constructor read.
        /// </summary>
        public CleanerItemContent Content
        {
            get
            {
                return (CleanerItemContent)PropContent;
            }
            set
            {
                // - ignore
            }
        }
        public long AccessedTime
        {
            get
            {
                return PropAccessedTime;
            }
            set
            {
                PropAccessedTime = value;
            }
        }
        public int Attributes
        {
            get
            {
                return PropAttributes;
            }
            set
            {
                PropAttributes = value;
            }
        }
        public long CreatedTime
        {
            get
            {
                return PropCreatedTime;
            }
            set
            {
                PropCreatedTime = value;
            }
        }
        public string Filename
        {
            get
            {
                return PropFileName;
            }
            set
            {
                PropFileName = value;
            }
        }
        public int Flags
        {
            get
            {
                return PropFlags;
            }
            set
            {
                PropFlags = value;
            }
        }
        public long ModifiedTime
        {
            get
            {
                return PropModifiedTime;
            }
            set
            {
                PropModifiedTime = value;
            }
        }
        public long Size
        {
            get
            {
                return PropSize;
            }
            set
            {
                PropSize = value;
            }
        }

        public string RuleCategory
        {
            get
            {
                return PropRuleCategory;
            }
            set
            {
                PropRuleCategory = value;
            }
        }
        public string RuleSubcategory
        {
            get
            {
                return PropRuleSubCategory;
            }
            set
            {
                PropRuleSubCategory = value;
            }
        }
        public string Key
        {
            get
            {
                return PropKey;
            }
            set
            {
                PropKey = value;
            }
        }
        public string Path
        {
            get
            {
                return PropPath;
            }
            set
            {
                PropPath = value;
            }
        }
        /// <summary>
        /// The stored int is cast to the enum without any range check. A number with no named
        /// member comes back as an unnamed enum value.
        /// </summary>
        public CleanerItemReason Reason
        {
            get
            {
                return (CleanerItemReason)PropReason;
            }
            set
            {
                PropReason = (int)value;
            }
        }
        /// <summary>
        /// Like Reason, this is a plain cast with no check that the stored number names a member.
        /// </summary>
        public CleanerItemRoot Root
        {
            get
            {
                return (CleanerItemRoot)PropRoot;
            }
            set
            {
                PropRoot = (int)value;
            }
        }
        public string Value
        {
            get
            {
                return PropValue;
            }
            set
            {
                PropValue = value;
            }
        }

        /// <summary>
        /// Reads and writes the Item column's value.
        /// </summary>
        public string item
        {
            get
            {
                return PropItem;
            }
            set
            {
                PropItem = value;
            }
        }
        public string Database
        {
            get
            {
                return PropDatabase;
            }
            set
            {
                PropDatabase = value;
            }
        }
        /// <summary>
        /// The cast between uint and int wraps and does not throw, so large values round-trip.
        /// Example: 4294967295 is stored as -1 and read back as 4294967295.
        /// </summary>
        public uint Format
        {
            get
            {
                return (uint)PropFormat;
            }
            set
            {
                PropFormat = (int)value;
            }
        }
        public string Query
        {
            get
            {
                return PropQuery;
            }
            set
            {
                PropQuery = value;
            }
        }
        /// <summary>
        /// Holds the numeric value of the row's Checked column.
        /// </summary>
        public int Checked
        {
            get
            {
                return PropChecked;
            }
            set
            {
                PropChecked = value;
            }
        }
        public string Warning
        {
            get
            {
                return PropWarning;
            }
            set
            {
                PropWarning = value;
            }
        }
        /// <summary>
        /// After construction this is "safe" or empty. The setter accepts any string.
        /// </summary>
        public string Tags
        {
            get
            {
                return PropTags;
            }
            set
            {
                PropTags = value;
            }
        }

        public string Caption
        {
            get
            {
                return PropCaption;
            }
            set
            {
                PropCaption = value;
            }
        }
    }
}
