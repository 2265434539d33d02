/*
 * Defines the string keys for statistics values, one public static field per statistic, each
 * holding its own field name as text. The fields are static but neither const nor readonly, so any
 * code can reassign one and change the key that every later reader uses.
 */
namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    /// <summary>
    /// Only key names live here; the type and meaning of each value are set by the code that reads
    /// and writes it.
    /// </summary>
    public static class StatisticsServiceKey
    {
        /// <summary>
        /// Timestamps of the most recent scan and repair.
        /// </summary>
        public static string LastScanTimestamp = "LastScanTimestamp";
        public static string LastRepairTimestamp = "LastRepairTimestamp";

        /// <summary>
        /// Whether the most recent scan or repair was canceled.
        /// </summary>
        public static string LastScanCanceled = "LastScanCanceled";
        public static string LastRepairCanceled = "LastRepairCanceled";
        
        /// <summary>
        /// Counts and sizes found by the most recent scan.
        /// </summary>
        public static string LastScanFoundItems = "LastScanFoundItems";
        public static string LastScanFoundSize = "LastScanFoundSize";
        
        public static string LastRepairRepairedItems = "LastRepairRepairedItems";
        public static string LastRepairRepairedSize = "LastRepairRepairedSize";

        /// <summary>
        /// Running totals kept across scans and repairs, as opposed to the Last-prefixed keys that
        /// hold one run's results.
        /// </summary>
        public static string TotalRepairRepairedSize = "TotalRepairRepairedSize";
        public static string TotalRepairIssuesSolved = "TotalRepairIssuesSolved";
        public static string TotalDefragIssuesSolved = "TotalDefragIssuesSolved";
        /// <summary>
        /// LastScanFoundCheckedItems and LastScanFoundCheckedSize differ from
        /// LastScanFoundItemsChecked and LastScanFoundSizeChecked further down only in word order;
        /// the strings differ, so they are separate keys.
        /// </summary>
        public static string LastScanFoundCheckedItems = "LastScanFoundCheckedItems";
        public static string LastScanFoundCheckedSize = "LastScanFoundCheckedSize";

        public static string LastScanProduct = "LastScanProduct";
        
        public static string SecondsSinceLastScan = "SecondsSinceLastScan";

        public static string InitialScanTimestamp = "InitialScanTimestamp";

        /// <summary>
        /// Five keys with the OnWatch prefix, covering the source, item count, size and timestamp
        /// of a maintenance run and a notification timestamp.
        /// </summary>
        public static string OnWatchMaintenanceSource = "OnWatchMaintenanceSource";
        public static string OnWatchMaintenanceItems = "OnWatchMaintenanceItems";
        public static string OnWatchMaintenanceSize = "OnWatchMaintenanceSize";
        public static string OnWatchMaintenanceTimestamp = "OnWatchMaintenanceTimestamp";
        public static string OnWatchNotificationTimestamp = "OnWatchNotificationTimestamp";

        public static string LastSafeBootItems = "LastSafeBootItems";

        // used by the host code, not declared in the first commit
        public static string ExpertModeFlag = "ExpertModeFlag";
        /// <summary>
        /// Each value again matches its field name exactly, so a key can be looked up either
        /// through the field or by its literal text.
        /// </summary>
        public static string InitialScore = "InitialScore";
        public static string LastScanFoundItemsChecked = "LastScanFoundItemsChecked";
        /// <summary>
        /// Default, Safe and Checked variants of the item and size keys form separate keys, e.g.
        /// LastScanFoundItemsDefaultChecked is distinct from both LastScanFoundItemsDefault and
        /// LastScanFoundItemsChecked.
        /// </summary>
        public static string LastScanFoundItemsDefault = "LastScanFoundItemsDefault";
        public static string LastScanFoundItemsDefaultChecked = "LastScanFoundItemsDefaultChecked";
        public static string LastScanFoundItemsSafe = "LastScanFoundItemsSafe";
        public static string LastScanFoundItemsSafeChecked = "LastScanFoundItemsSafeChecked";
        public static string LastScanFoundSizeChecked = "LastScanFoundSizeChecked";
        public static string LastScanFoundSizeDefault = "LastScanFoundSizeDefault";
        public static string LastScanFoundSizeDefaultChecked = "LastScanFoundSizeDefaultChecked";
        public static string LastScanFoundSizeSafe = "LastScanFoundSizeSafe";
        public static string LastScanFoundSizeSafeChecked = "LastScanFoundSizeSafeChecked";
        public static string LastScanMode = "LastScanMode";
        public static string LastScanTotalItems = "LastScanTotalItems";
        public static string LastScanTotalSize = "LastScanTotalSize";
        public static string LastScore = "LastScore";
        public static string NextScheduledNormalScan = "NextScheduledNormalScan";
        public static string TotalJunkPrivacyDataRemoved = "TotalJunkPrivacyDataRemoved";
        public static string TotalJunkPrivacyIssuesRemoved = "TotalJunkPrivacyIssuesRemoved";
        public static string TotalRegistryIssuesSolved = "TotalRegistryIssuesSolved";
    }
}
