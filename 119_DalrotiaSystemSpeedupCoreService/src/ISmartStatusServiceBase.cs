/*
 * SMART status contract: list physical and logical drives, and read a status for given arguments.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface ISmartStatusServiceBase
    {
        SmartStatusGetPhysicalDrivesResponse GetPhysicalDrives();

        SmartStatusGetLogicalDrivesResponse GetLogicalDrives();

        SmartStatusGetStatusResponse GetStatus(SmartStatusGetStatusArgs args);
    }
}
