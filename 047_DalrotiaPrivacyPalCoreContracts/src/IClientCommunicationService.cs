/*
 * Client link: connect by host pipe name, disconnect, check state and send requests.
 */
using System;
using System.Reflection;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public interface IClientCommunicationService
    {
        DefaultResponse Connect(string hostServicePipeName);

        DefaultResponse Disconnect();

        bool IsConnected();

        /// <summary>
        /// The new() constraint lets implementations create the T reply.
        /// </summary>
        T SendRequest<T>(Type type, MethodBase method, DefaultArgs arguments)
                where T : DefaultResponse, new();
    }
}
