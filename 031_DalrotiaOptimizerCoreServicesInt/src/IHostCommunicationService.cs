/*
 * Host end of communication: Start takes arguments, and Stop returns a bool.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
	public interface IHostCommunicationService
	{
		DefaultResponse Start(CommunicationStartArgs args);
        bool Stop();
	}
}
