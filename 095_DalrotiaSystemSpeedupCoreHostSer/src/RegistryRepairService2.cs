/*
 * Configures the repair side of the "Registry" category on RepairServiceBase2. The Unity-injected
 * "Registry" backend becomes RepairBackend, registry exclusions and the CleanerRegistryItems table
 * are used, and BackupFilename names a .reg file. The hooks wrap each row in a
 * ScannerRegistryItem2, give every item size 0 and accept every row in OnPrepareItem.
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
    public class RegistryRepairService2 : RepairServiceBase2
    {
        [Dependency("Registry")]
        public ICleanerBackend Cleaner { get { return RepairBackend; } set { RepairBackend = value; } }

        public RegistryRepairService2()
        {
            Name = "Registry";
            BackupFilename          = "RegistryCleaner.reg";
            ExclusionType           = ExclusionType.ET_REGISTRY;
            ScanResultsTableName    = "CleanerRegistryItems";
            IssueKey                = ScannerKeys.RegistryCleanerIssueScore;
            SizeKey                 = ScannerKeys.RegistryCleanerSizeScore;
            TimestampKey            = ScannerKeys.RegistryCleanerTimestamp;
        }

        protected override ICleanerItem OnCreateICleanerItem(DatabaseBackendExecuteResultItem item)
        {
            return new ScannerRegistryItem2(item);
        }

        protected override long OnGetItemSize(DatabaseBackendExecuteResultItem item)
        {
            // Registry entries are given no byte size, whatever their row holds.
            return 0L;
        }

        protected override bool OnPrepareItem(DatabaseBackendExecuteResultItem item)
        {
            return true;
        }
    }
}
