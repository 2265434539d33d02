/*
 * Copies one database result row for a file finding into read-only fields, which the derived
 * ScannerFileItem2 exposes.
 */
#region

using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Infrastructure.Database;

#endregion

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
    public class ScanResultFileItem2
    {
        protected readonly long _AccessedTime;
        protected readonly int _Attributes;
        protected readonly long _CreatedTime;
        protected readonly string _FileName;
        protected readonly int _Flags;
        protected readonly long _ModifiedTime;
        protected readonly string _RuleCategory;
        protected readonly string _RuleSubCategory;
        protected readonly long _Size;

        public ScanResultFileItem2(DatabaseBackendExecuteResultItem data)
        {
            // The three time columns are stored as Unix timestamps via TimestampHelper rather than
            // as DateTime values.
            _AccessedTime = TimestampHelper.DateTimeToUnixTimestamp(data["AccessedTime"].ToDateTime());
            _Attributes = data["Attributes"].ToInt();
            _CreatedTime = TimestampHelper.DateTimeToUnixTimestamp(data["CreatedTime"].ToDateTime());
            _FileName = data["FileName"];
            _Flags = data["Flags"].ToInt();
            _ModifiedTime = TimestampHelper.DateTimeToUnixTimestamp(data["ModifiedTime"].ToDateTime());
            _RuleCategory = data["RuleCategory"];
            _RuleSubCategory = data["RuleSubcategory"];
            // Column names differ from field names here: _Size is read from FileSize and
            // _RuleSubCategory from RuleSubcategory.
            _Size = data["FileSize"].ToLong();
        }
    }
}
