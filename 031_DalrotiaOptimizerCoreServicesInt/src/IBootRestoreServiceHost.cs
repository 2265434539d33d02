/*
 * Host side of boot restore, which adds new snapshots, item adding and snapshot details.
 * GetSnapShotDetails takes the same argument type as Restore.
 */
using Dalrotia.Optimizer.Common.Library;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
	public interface IBootRestoreServiceHost : IBootRestoreServiceBase
	{
		DefaultResponse AddItem(BootRestoreAddArgs args);

		BootRestoreNewSnapshotResponse NewSnapshot(BootRestoreNewSnapshotArgs args);

		BootRestoreGetSnapshotDetailsResponse GetSnapShotDetails(BootRestoreSnapshotArgs args);
	}
}
