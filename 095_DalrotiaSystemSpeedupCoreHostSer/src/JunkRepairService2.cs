namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    using Dalrotia.SystemSpeedup.Core.Services.Interface;
    using Dalrotia.SystemSpeedup.Infrastructure.Database;
    using Dalrotia.SystemSpeedup.Core.Host.Database;
    using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
    using SpeedupInterface;

    /// <summary>
    /// Repair service for junk items.
    /// </summary>
    public class JunkRepairService2 : RepairServiceBase2
    {
        /// <summary>
        /// Gets or Sets the cleaner.
        /// </summary>
        [Microsoft.Practices.Unity.Dependency("Junk")]
        public ICleanerBackend Cleaner
        {
            get { return this.RepairBackend; }
            set { this.RepairBackend = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JunkRepairService2"/> class.
        /// </summary>
        public JunkRepairService2()
        {
            // Name is the Cleaner value matched against CleanerUnchecked rows. Changing it stops
            // existing unchecked entries from applying to this service.
            this.Name = "Junk";
            this.ExclusionType = ExclusionType.Junk;
            // This table is both read for selected items and purged of them after a repair.
            this.ScanResultsTableName = "CleanerJunkItems";
            this.IssueKey = ScannerKeys.JunkCleanerIssueScore;
            this.SizeKey = ScannerKeys.JunkCleanerSizeScore;
            this.TimestampKey = ScannerKeys.JunkCleanerTimestamp;
        }

        /// <summary>
        /// Creates an object of type <see cref="ScannerFileItem2"/>.
        /// </summary>
        /// <param name="item">item to create.</param>
        /// <returns>result.</returns> 
        protected override ICleanerItem OnCreateICleanerItem(DatabaseBackendExecuteResultItem item)
        {
            return new ScannerFileItem2(item);
        }

        /// <summary>
        /// gets the item size.
        /// </summary>
        /// <param name="item">gets the item size.</param>
        /// <returns>item size.</returns>
        protected override long OnGetItemSize(DatabaseBackendExecuteResultItem item)
        {
            // The size is read from the FileSize column, the same column that RepairCategories
            // sums for the checked size.
            return TableHelper.ToLong(item[JunkCleanerItemsTableColumn.FileSize.ToString()]);
        }

        /// <summary>
        /// Prepares the item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>item.</returns>
        protected override bool OnPrepareItem(DatabaseBackendExecuteResultItem item)
        {
            // An item is sent to the main repair list only when bit 16 of its stored attributes is
            // clear. Items with that bit set are still repaired afterwards, in the second group.
            return (TableHelper.ToInt(item[JunkCleanerItemsTableColumn.FileAttributes.ToString()]) & 16) == 0;
        }
    }
}
