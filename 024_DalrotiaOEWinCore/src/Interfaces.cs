// Interfaces and small data types of this assembly that its classes implement or use
// (first commit lacks them); members are those of the implementing classes and their callers.
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.ServiceModel.Channels;
using System.Threading;
using Dalrotia.OE.WinCore.Interface;
using ServiceStack.Text;

namespace Dalrotia.OE.WinCore
{
    public interface IAdminProcessAuthorizationService : IProcessAuthorizationService
    {
    }

    public interface IAuthenticodeProcessAuthorizationService : IProcessAuthorizationService
    {
    }

    public interface IAuthenticodeAdminProcessAuthorizationService : IAdminProcessAuthorizationService
    {
    }

    public interface IWcfAuthTokenMessageHeaderSerializer
    {
        void WriteTokenIntoMessageHeaders(WcfAuthToken token, MessageHeaders messageHeaders);

        WcfAuthToken GetTokenFromMessageHeaders(MessageHeaders messageHeaders);
    }

    /// <summary>Identifies the calling process to a WCF service: its id and a handle of it.</summary>
    public class WcfAuthToken
    {
        public int ProcessId { get; private set; }

        public IntPtr HandlePtr { get; private set; }

        /// <summary>Set by the service once it has checked the token (null on the service's side).</summary>
        public EventWaitHandle WaitHandle { get; private set; }

        public static WcfAuthToken CreateNewToken()
        {
            var waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
            var token = GetToken(Process.GetCurrentProcess().Id, waitHandle.SafeWaitHandle.DangerousGetHandle());
            token.WaitHandle = waitHandle;
            return token;
        }

        public static WcfAuthToken GetToken(int processId, IntPtr handlePtr)
        {
            return new WcfAuthToken { ProcessId = processId, HandlePtr = handlePtr };
        }
    }

    public interface INamedPipeListenerFactory
    {
        INamedPipeListener CreateListener(bool closeNamedpipe);
    }

    /// <summary>One server end of a pipe waiting for a client.</summary>
    public interface INamedPipeListener
    {
        event EventHandler PipeConnected;

        event EventHandler ThreadFinished;

        bool IsAvailable { get; }

        void Start();

        void Close();
    }

    public interface IManifestSignatureValidator
    {
        bool IsSignatureValid(JsonObject jsonManifestData);
    }

    public interface IAcpCommunicatorAdapter
    {
    }

    // PrerequisiteData is in 121 (src/ServiceHostMembers.cs, same namespace): ServiceModel holds a list of them.
}

namespace Dalrotia.OE.WinCore.Utility
{
    public interface IProcessController
    {
        Process Start(string fileName, string arguments);
    }
}

namespace Dalrotia.OE.WinCore
{
    using System.Collections.Generic;

    /// <summary>Messages several classes send.</summary>
    public static class CommonMessages
    {
        public const string ServiceDeployRequest = "SVC.DEPLOY_REQUEST";

        public static Message<ServiceDeployRequestPayload> GetServiceDeployRequestMessage(string serviceIdentifier, string deploySource, IDictionary<string, string> customProperties)
        {
            return Interface.Message.CreateRequest(ServiceDeployRequest, new ServiceDeployRequestPayload
            {
                BundleId = serviceIdentifier,
                DownloadSource = OeSharedSettings.DownloadSource,
                DeploySource = deploySource,
                DeviceId = DeviceInformation.Instance.DeviceId,
                PartnerId = OeProductInfo.Instance.PartnerId,
                CustomProperties = customProperties
            });
        }
    }
}
