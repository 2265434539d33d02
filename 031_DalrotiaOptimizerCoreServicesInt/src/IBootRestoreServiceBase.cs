/*
 * Restores a boot snapshot selected by its arguments, or lists the available snapshots.
 */
using Dalrotia.Optimizer.Common.Library;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
	public interface IBootRestoreServiceBase
	{
		DefaultResponse Restore(BootRestoreSnapshotArgs args);

		BootRestoreGetSnapshotsResponse GetSnapshots();
	}
}
