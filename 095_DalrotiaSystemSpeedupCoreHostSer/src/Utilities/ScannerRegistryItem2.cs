/*
 * Wraps a registry result row as an ICleanerRegistryItem, with Content fixed to ctRegistry.
 */
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using SpeedupInterface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
    public class ScannerRegistryItem2 : ScanResultRegistryItem2, ICleanerRegistryItem
    {
        public ScannerRegistryItem2(DatabaseBackendExecuteResultItem data)
            : base(data) {}

        public int Attributes
        {
            get { return _Attributes; }
        }

        public CleanerItemContent Content
        {
            get { return CleanerItemContent.ctRegistry; }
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
            // A plain cast with no range check: an integer with no matching CleanerItemReason
            // member still yields a value, just not a named one.
            get { return (CleanerItemReason) _Reason; }
        }

        public CleanerItemRoot Root
        {
            // Same unchecked cast, here to CleanerItemRoot.
            get { return (CleanerItemRoot) _Root; }
        }

        public string RuleCategory
        {
            get { return _RuleCategory; }
        }

        public string RuleSubcategory
        {
            get { return _RuleSubcategory; }
        }

        public string Value
        {
            get { return _Value; }
        }

        public string item
        {
            // Returns the Item column as stored, with no conversion.
            get { return _Item; }
        }
    }
}
