/*
 * Carries battery state to the caller: BatteryGetBatteryInfo wraps one BatteryInfo, so it starts
 * with Response Ok and BatteryInfos null until a sender fills it. The capacities are unsigned,
 * while ChargePercentage is a signed int.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class BatteryInfo
    {
        public bool HasBattery { get; set; }
        public bool IsCharging { get; set; }
        public TimeSpan RemainingTime { get; set; }
        public SmartStatus Health { get; set; }
        public UInt32 DesignCapacity { get; set; }
        public UInt32 CurrentCapacity { get; set; }
        public UInt32 CapacityPercentage { get; set; }
        public Int32 ChargePercentage { get; set; }
    }

    [Serializable]
    public class BatteryGetBatteryInfo : DefaultResponse
    {
        public BatteryInfo BatteryInfos {get;set;}
    }
}
