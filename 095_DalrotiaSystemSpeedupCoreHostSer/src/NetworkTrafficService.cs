using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;
using System.Reflection;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    /// <summary>
    /// Collects network traffic on a background task and returns the most recent snapshot on
    /// request.
    /// </summary>
    public class NetworkTrafficService : HostBaseService, INetworkTrafficServiceHost
    {
        private IUnityContainer _container;
        private INetworkTrafficBackend networkBackend;

        [Dependency]
        public IUnityContainer Container
        {
            get { return _container; }
            // The backend is resolved eagerly when the container is injected. If it is not
            // registered, the field stays null and a later start would fail inside the task.
            set
            {
                _container = value;
                if (_container.IsRegistered<INetworkTrafficBackend>())
                {
                    networkBackend = _container.Resolve<INetworkTrafficBackend>();
                }
            }
        }

        /// <summary>
        /// Return the status of the network traffic
        /// </summary>
        public NetworkTrafficResponse GetStatusNetworkTraffic()
        {
            // While a collection is running this returns InProgress, the answer the client's poll
            // waits on, without any data. Before the first run completes, Traffic is null.
            if (isBusy)
                return new NetworkTrafficResponse() { Response = EResponse.InProgress };
            return new NetworkTrafficResponse() { Response = EResponse.SUCCESS, Traffic = networkTraffic };
        }

        private NetworkTraffic networkTraffic;
        private bool isBusy;

        /// <summary>
        /// Start getting the network traffic
        /// </summary>
        public DefaultResponse StartGetNetworkTraffic()
        {
            if (isBusy)
                return new DefaultResponse() { Response = EResponse.TASK_STILL_RUNNING };

            // This is set before the task starts so that a second call made right away is refused.
            isBusy = true;
            TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
            {
                // isBusy is reset even if the collection throws, so a later start is accepted.
                try
                {
                    networkTraffic = networkBackend.GetNetworkTraffic();
                }
                finally
                {
                    isBusy = false;
                }
            });
            return new DefaultResponse() { Response = EResponse.PROCESSED };
        }
    }
}
