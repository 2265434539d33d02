/*
 * Names the keys under which statistics values are stored; each field's value is the same text as
 * its own name. The fields are public static and not readonly, so any code can reassign one at
 * runtime, and every later reader sees the new string. CleanerScores uses SecondsSinceLastScan as
 * the Key column value in the CleanerStatistics table.
 */
namespace Dalrotia.Optimizer.Core.Host.Services
{
    public static class StatisticsServiceKey
    {
        /// <summary>
        /// Changing any of these strings changes which stored row it refers to, so values saved
        /// under the old text would no longer be found.
        /// </summary>
        public static string LastScanTimestamp = "LastScanTimestamp";
        public static string LastRepairTimestamp = "LastRepairTimestamp";
        public static string LastScanCanceled = "LastScanCanceled";
        public static string LastRepairCanceled = "LastRepairCanceled";
        public static string LastScanFoundItems = "LastScanFoundItems";
        public static string LastScanFoundSize = "LastScanFoundSize";
        public static string LastRepairRepairedItems = "LastRepairRepairedItems";
        public static string LastRepairRepairedSize = "LastRepairRepairedSize";
        public static string TotalRepairRepairedSize = "TotalRepairRepairedSize";
        public static string TotalRepairIssuesSolved = "TotalRepairIssuesSolved";
        public static string TotalDefragIssuesSolved = "TotalDefragIssuesSolved";
        public static string LastScanFoundCheckedItems = "LastScanFoundCheckedItems";
        public static string LastScanFoundCheckedSize = "LastScanFoundCheckedSize";
        public static string LastScanProduct = "LastScanProduct";

        /// <summary>
        /// CleanerScores reads and writes this key as a whole number of seconds: it adds positive
        /// amounts to the stored value and resets it to zero.
        /// </summary>
        public static string SecondsSinceLastScan = "SecondsSinceLastScan";
        public static string InitialScanTimestamp = "InitialScanTimestamp";

        public static string OnWatchMaintenanceSource = "OnWatchMaintenanceSource";
        public static string OnWatchMaintenanceItems = "OnWatchMaintenanceItems";
        public static string OnWatchMaintenanceSize = "OnWatchMaintenanceSize";
        public static string OnWatchMaintenanceTimestamp = "OnWatchMaintenanceTimestamp";
        public static string OnWatchNotificationTimestamp = "OnWatchNotificationTimestamp";

        public static string LastSafeBootItems = "LastSafeBootItems";
    }
}
