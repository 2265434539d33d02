/*
 * Lists boot time history property names: ID is 0, Date 1, BootTime 2.
 */
namespace Dalrotia.SystemSpeedup.Core.Host.Domain.Business
{
	public enum BootTimeHistoryProps
	{
		ID,
		Date,
		BootTime,
	}
}
