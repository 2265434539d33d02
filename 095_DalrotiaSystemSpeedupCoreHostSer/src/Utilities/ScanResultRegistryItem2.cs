/*
 * Copies one database result row for a registry finding into read-only fields, which
 * ScannerRegistryItem2 exposes through ICleanerRegistryItem.
 */
#region

using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Infrastructure.Database;

#endregion

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
    public class ScanResultRegistryItem2
    {
        protected readonly int _Attributes;
        protected readonly string _Key;
        protected readonly string _Path;
        protected readonly int _Reason;
        protected readonly int _Root;
        protected readonly string _RuleCategory;
        protected readonly string _RuleSubcategory;
        protected readonly string _Value;
        protected readonly string _Item;

        public ScanResultRegistryItem2(DatabaseBackendExecuteResultItem data)
        {
            // Attributes, Reason and Root are converted with ToInt; the text columns are kept
            // exactly as returned.
            _Attributes = data["Attributes"].ToInt();
            _Key = data["Key"];
            _Path = data["Path"];
            // Reason and Root stay raw integers here; the derived class casts them to enums.
            _Reason = data["Reason"].ToInt();
            _Root = data["Root"].ToInt();
            _RuleCategory = data["RuleCategory"];
            _RuleSubcategory = data["RuleSubcategory"];
            _Value = data["Value"];
            _Item = data["Item"];
        }
    }
}
