/*
 * Starts shredding with the given arguments, cancels it, or returns a ShredderResponse status.
 */
using Dalrotia.Optimizer.Common.Library;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
	public interface IFileShredderServiceBase
	{
		DefaultResponse Shred(FileShredderArgs args);

		DefaultResponse Cancel();

		ShredderResponse GetStatus();
	}
}
