// The client end of the SystemSpeedup pipes (declared nowhere in the first commit), on 103's
// MessageCoordinator: the host greets with "0#<DefaultResponse with token>", then each request goes out as
// "<id>#<message>\r\n" carrying that token and the calling method's name, and its answer comes back under the same id.
using System.Reflection;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes
{
    public abstract class ClientPipeService : ServiceCommunicationBase
    {
        private const int Timeout = 15000;
        private readonly MessageCoordinator _coordinator = new MessageCoordinator();

        public string PipeName { get; set; }

        public string AccessToken { get; set; }

        /// <summary>Sets PipeName (and AccessToken) of the host service this client talks to.</summary>
        protected abstract void GetNewConnectionPipeName();

        protected bool IsConnected() => _coordinator.IsConnected();

        protected DefaultResponse Connect()
        {
            lock (_coordinator)
            {
                GetNewConnectionPipeName();
                if (string.IsNullOrEmpty(PipeName))
                    return new DefaultResponse { Response = EResponse.ConnectionError };
                var response = _coordinator.Connect(PipeName, Timeout).CreateResponse<DefaultResponse>();
                if (response.Response == EResponse.Success) AccessToken = response.Token;
                else _coordinator.Disconnect();
                return response;
            }
        }

        public void Disconnect()
        {
            lock (_coordinator) _coordinator.Disconnect();
        }

        /// <summary>Connects first when needed; empty when the host does not answer.</summary>
        protected string SendRequest(Message args, MethodBase method)
        {
            if (!IsConnected() && Connect().Response != EResponse.Success)
                return string.Empty;
            args.Method = method.Name;
            args.Token = AccessToken;
            return _coordinator.Send(args.CreateXml(), Timeout);
        }
    }
}

namespace Dalrotia.SystemSpeedup.Infrastructure.Common
{
    /// <summary>Gives the thread pool enough threads at once for the proxies' pollers.</summary>
    public static class ThreadPoolAdjuster
    {
        public static void UpdateThreadPoolSize()
        {
            System.Threading.ThreadPool.GetMinThreads(out var worker, out var io);
            System.Threading.ThreadPool.SetMinThreads(System.Math.Max(worker, System.Environment.ProcessorCount * 4), io);
        }
    }
}
