/*
 * Configures the repair side of the "Privacy" category on top of RepairServiceBase2. The
 * Unity-injected "Privacy" backend becomes RepairBackend, and the service names the
 * CleanerPrivacyItems table and its score keys. It also supplies the per-row hooks that build a
 * ScanPrivacyItem2, read the SIZE column and decide whether a row is prepared.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Unity;
using SpeedupInterface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class PrivacyRepairService2 : RepairServiceBase2
    {
        [Dependency("Privacy")]
        public ICleanerBackend Cleaner { get { return RepairBackend; } set { RepairBackend = value; } }

        public PrivacyRepairService2()
        {
            Name                    = "Privacy";
            ExclusionType           = ExclusionType.ET_FILE;
            ScanResultsTableName    = "CleanerPrivacyItems";
            IssueKey                = ScannerKeys.PrivacyCleanerIssueScore;
            SizeKey                 = ScannerKeys.PrivacyCleanerSizeScore;
            TimestampKey            = ScannerKeys.PrivacyCleanerTimestamp;
        }

        protected override ICleanerItem OnCreateICleanerItem(DatabaseBackendExecuteResultItem item)
        {
            return new ScanPrivacyItem2(item);
        }

        protected override long OnGetItemSize(DatabaseBackendExecuteResultItem item)
        {
            return TableHelper.ToLong(item[PrivacyCleanerItemsTableColumn.SIZE.ToString()]);
        }

        /// <summary>
        /// Returns true when the CONTENT column is nonzero, or otherwise when the attribute bit
        /// with value 16 is clear; for example CONTENT 0 with attributes 16 gives false, while
        /// CONTENT 0 with attributes 32 gives true.
        /// </summary>
        protected override bool OnPrepareItem(DatabaseBackendExecuteResultItem item)
        {
            return( TableHelper.ToInt(item[PrivacyCleanerItemsTableColumn.CONTENT.ToString()]) != 0
                || (TableHelper.ToInt(item[PrivacyCleanerItemsTableColumn.FILE_ATTRIBUTES.ToString()]) & 16) == 0
                );
        }
    }
}
