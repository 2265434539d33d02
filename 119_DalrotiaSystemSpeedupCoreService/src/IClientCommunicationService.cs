/*
 * Client link to a host service pipe: connect by pipe name, disconnect, check the link, and send
 * requests whose typed reply T must derive from DefaultResponse.
 */
using System;
using System.Reflection;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IClientCommunicationService
    {
        DefaultResponse Connect(string hostServicePipeName);

        DefaultResponse Disconnect();

        bool IsConnected();

        T SendRequest<T>(Type type, string registrationName, MethodBase method, DefaultArgs arguments)
            where T : DefaultResponse, new();
    }
}
