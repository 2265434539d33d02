namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Reads the current battery information.
    /// </summary>
    public interface IBatteryServiceBase
    {
        BatteryGetBatteryInfo GetBatteryInfo();
    }
}
