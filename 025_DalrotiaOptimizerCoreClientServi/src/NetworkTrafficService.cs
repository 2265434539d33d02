/*
 * Forwards network traffic requests to the host behind INetworkTrafficServiceHost and reports the
 * computed result through an event. StartGetNetworkTraffic sends the start request, then a
 * background task waits through WaitForQueryResult, with GetStatusNetworkTraffic as the query, and
 * raises OnTrafficCalculated once.
 */
using System;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Client.Services.Services;
using System.Reflection;

namespace Dalrotia.Optimizer.Core.Client.Services
{
    public class NetworkTrafficService : ClientBaseService, INetworkTrafficServiceClient
    {
        #region Protected methods

        protected override Type HostServiceType
        {
            get
            {
                return typeof(INetworkTrafficServiceHost);
            }
        }

        #endregion

        #region Public methods

        public NetworkTrafficResponse GetStatusNetworkTraffic()
        {
           return SendRequest<NetworkTrafficResponse>(MethodBase.GetCurrentMethod());
        }

        public DefaultResponse StartGetNetworkTraffic()
        {
            var result = SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());

            // The wait task is started whatever the start request returned, even if that request
            // failed.
            TaskFactory.Start(
                    MethodBase.GetCurrentMethod().Name,
                    () =>
                    {
                        var networkTrafficResponse = (NetworkTrafficResponse)WaitForQueryResult(GetStatusNetworkTraffic);
                        // A null or still-WORKING result raises nothing, so subscribers get at
                        // most one call per start.
                        if (networkTrafficResponse != null && ((DefaultResponse)networkTrafficResponse).Response != EResponse.WORKING)
                        {
                            if (OnTrafficCalculated != null)
                            {
                                OnTrafficCalculated(networkTrafficResponse);
                            }
                        }
                    }
                );

            return result;
        }

        #endregion

        #region Events

        public event Action<NetworkTrafficResponse> OnTrafficCalculated;

        #endregion
    }
}
