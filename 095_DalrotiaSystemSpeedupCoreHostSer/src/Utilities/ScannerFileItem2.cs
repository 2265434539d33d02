/*
 * Wraps a file result row as an ICleanerFileItem, so stored findings can go wherever that
 * interface is expected, such as the size sum in UpdateScoreCountersForDetectedItem.
 */
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using SpeedupInterface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
    public class ScannerFileItem2 : ScanResultFileItem2, ICleanerFileItem
    {
        public ScannerFileItem2(DatabaseBackendExecuteResultItem data) : base(data) {}

        public long AccessedTime
        {
            get { return _AccessedTime; }
        }

        public int Attributes
        {
            get { return _Attributes; }
        }

        public CleanerItemContent Content
        {
            // Fixed to ctFile, since every instance is built from a file result row.
            get { return CleanerItemContent.ctFile; }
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

        public string RuleCategory
        {
            get { return _RuleCategory; }
        }

        public string RuleSubcategory
        {
            get { return _RuleSubCategory; }
        }

        public long Size
        {
            // The FileSize column value; UpdateScoreCountersForDetectedItem adds this to the size
            // score.
            get { return _Size; }
        }
    }
}
