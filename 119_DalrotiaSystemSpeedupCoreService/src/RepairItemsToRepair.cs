using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public enum RepairItemsToRepair
    {
        /// <summary>
        /// Values start at 1, so a default zero matches no member.
        /// </summary>
        CheckedSafeOnly = 1,

        CheckedOnly,

        All,

        AllSafe,

        DefaultCheckedOnly,

        AllDefault,
        // used by the host services (095), declared nowhere
        Auto,
        ExpertMode,
        Manual,
        Recommended,
        Repair,
        RepairDefault,
        RepairDefaultUnsafe,
        RepairItemsToRepair_Quarantine,
        RepairItemsToRepair_Repair,
        RepairSafe,
        RepairUnsafe
    }
}
