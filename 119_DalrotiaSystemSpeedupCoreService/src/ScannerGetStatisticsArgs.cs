/*
 * Arguments carrying two RepairItemsToRepair filters, TotalFilter and CheckedFilter, which are set
 * independently.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
   [System.Serializable]
   public class ScannerGetStatisticsArgs : DefaultArgs
   {
      public RepairItemsToRepair TotalFilter { get; set; }
      public RepairItemsToRepair CheckedFilter { get; set; }
   }
}
