/*
 * Lists physical and logical drives, and returns the SMART status for the given arguments.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
	public interface ISmartStatusServiceBase
	{
		SmartStatusGetPhysicalDrivesResponse GetPhysicalDrives();

		SmartStatusGetLogicalDrivesResponse GetLogicalDrives();

		SmartStatusGetStatusResponse GetStatus(SmartStatusGetStatusArgs args);
	}
}
