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
        RepairUnsafe,
        // flags the scanner statistics filters (140) combine
        None = 0x100,
        NormalFixOnly = 0x200,
        FixOnlyWithAlert = 0x400,
        // the cleaner items' (140) names
        Selected = CheckedOnly,
        Safe = CheckedSafeOnly
    }
}
