/*
 * Client end of the host link. It connects by pipe name, disconnects, checks the link, and sends
 * typed requests whose T must be a DefaultResponse with a parameterless constructor.
 */
using System.Reflection;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
	public interface IClientCommunicationService
	{
	    DefaultResponse Connect(string hostServicePipeName);

        DefaultResponse Disconnect();

        bool IsConnected();

        T SendRequest<T>(System.Type type, string registrationName, MethodBase method, DefaultArgs arguments) where T : DefaultResponse, new();
	}
}
