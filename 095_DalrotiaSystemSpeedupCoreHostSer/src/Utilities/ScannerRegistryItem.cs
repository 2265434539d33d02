/*
 * Wraps a registry scan result so it can also be handled as a cleaner item. Each property except
 * Content reads or writes a matching Prop field inherited from ScanResultRegistryItem, so values
 * set through either view stay in step on the same object. Enum-typed properties are kept as ints
 * in the base class and cast on each access.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
    public class ScannerRegistryItem : ScanResultRegistryItem, ICleanerRegistryItem, ICleanerItem
    {
        /// <summary>
        /// Each constructor passes its input straight to the base class and sets no extra state
        /// here.
        /// </summary>
        public ScannerRegistryItem(DatabaseBackendExecuteResultItem data) : base(data)
        {
        }

        public ScannerRegistryItem(string keyName, string propValueName) : base(keyName, propValueName)
        {
        }

        public ScannerRegistryItem(string valuePath) : base(valuePath)
        {
        }

        public CleanerItemContent Content
        {
            // Always reports Registry, whatever was assigned before.
            get { return CleanerItemContent.Registry; }
            // The setter discards its value, so assigning another content kind has no effect.
            set { }
        }

        public int Attributes
        {
            get { return PropAttributes; }
            set { PropAttributes = value; }
        }

        public string Key
        {
            get { return PropKey; }
            set { PropKey = value; }
        }

        public string Path
        {
            get { return PropPath; }
            set { PropPath = value; }
        }

        public CleanerItemReason Reason
        {
            // The stored int is cast with no range check, so an int with no matching
            // CleanerItemReason member comes back as an unnamed enum value.
            get { return (CleanerItemReason)PropReason; }
            set { PropReason = (int)value; }
        }

        public CleanerItemRoot Root
        {
            get { return (CleanerItemRoot)PropRoot; }
            // Root is stored as an int in PropRoot in the same way as Reason.
            set { PropRoot = (int)value; }
        }

        public string RuleCategory
        {
            get { return PropRuleCategory; }
            set { PropRuleCategory = value; }
        }

        public string RuleSubcategory
        {
            get { return PropRuleSubcategory; }
            set { PropRuleSubcategory = value; }
        }

        public string Value
        {
            get { return PropValue; }
            set { PropValue = value; }
        }

        // cleaner part

        public string item
        {
            // The cleaner-side properties also store straight into base fields, so changes are
            // visible to code holding the object as a ScanResultRegistryItem.
            get { return PropItem; }
            set { PropItem = value; }
        }

        public int Checked
        {
            get { return PropChecked; }
            set { PropChecked = value; }
        }

        public string Warning
        {
            get { return PropWarning; }
            set { PropWarning = value; }
        }

        public string Tags
        {
            get { return PropTags; }
            set { PropTags = value; }
        }

        public string Caption
        {
            get { return PropCaption; }
            set { PropCaption = value; }
        }
    }
}
