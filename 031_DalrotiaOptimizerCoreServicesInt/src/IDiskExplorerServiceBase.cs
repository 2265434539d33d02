/*
 * Folder info is read directly, while folder size is requested and then read through GetStatus.
 * All three methods take the same argument type.
 */
using Dalrotia.Optimizer.Core.Infrastructure.InterProcessCommunication;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
	public interface IDiskExplorerServiceBase
	{
		DiskExplorerFolderInfoResponse GetFolderInfo(DiskExplorerFolderInfoArgs args);

		DefaultResponse RequestFolderSize(DiskExplorerFolderInfoArgs args);

		DiskExplorerFolderSizeResponse GetStatus(DiskExplorerFolderInfoArgs args);
	}
}
