/*
 * Fetches network traffic from the resolved backend on a background task and lets callers poll for
 * the result. StartGetNetworkTraffic sets the isBusy flag and starts ScanForNetworkTraffic, which
 * stores the backend's answer in networkTraffic and then clears the flag. GetStatusNetworkTraffic
 * reports Ongoing while the flag is set and otherwise returns the stored traffic.
 */
using System.Reflection;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;
using Dalrotia.SystemSpeedup.Core.Common.Library;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public partial class NetworkTrafficService : HostBaseService
    {

        /// <summary>
        /// See base documentation
        /// </summary>
        public IUnityContainer Container
        {
            get { return _container; }
            set
            {
                _container = value;
                // The backend is taken only when it is registered; otherwise networkBackend keeps
                // its earlier value, and a scan started without a backend fails inside the task.
                if (_container.IsRegistered<INetworkTrafficBackend>())
                {
                    this.networkBackend = this._container.Resolve<INetworkTrafficBackend>();
                }
            }
        }

        /// <summary>
        /// Gets the "network traffic" command status.
        /// </summary>
        /// <returns>Returns with the command execution status.</returns>
        public NetworkTrafficResponse GetStatusNetworkTraffic()
        {
            if (isBusy)
            {
              return new NetworkTrafficResponse
                       {
                         Response = EResponse.StatusOngoing
                       };
            }

            // After a failed scan this is still the traffic from the last successful one, because
            // the field is assigned only when the backend call returns.
            return new NetworkTrafficResponse
                     {
                       Response = EResponse.StatusFinished,
                       Traffic = networkTraffic
                     };
        }

        /// <summary>
        /// Starts the "historical network traffic" command.
        /// </summary>
        /// <returns>Returns with the command execution status.</returns>
        public DefaultResponse StartGetNetworkTraffic()
        {
            if (isBusy)
            {
                return new DefaultResponse
                        {
                            Response = EResponse.StatusBusy
                        };               
            }

            // Set before the task starts, so a second call arriving in the meantime gets
            // StatusBusy.
            isBusy = true;

            TaskFactory.Start(MethodBase.GetCurrentMethod().Name, ScanForNetworkTraffic);

             return new DefaultResponse
                       {
                         Response = EResponse.StatusAccepted
                       };
        }

        /// <summary>
        /// Scans for network traffic.
        /// </summary>
        private void ScanForNetworkTraffic()
        {
            try
            {
                this.networkTraffic = this.networkBackend.GetNetworkTraffic();
            }
            finally
            {
                // Kept in finally so that a throwing backend still frees the service for the next
                // start.
                this.isBusy = false;
            }
        }
    }
}
