/*
 * Client proxy for the host's network traffic service. StartGetNetworkTraffic sends the start
 * request and returns its reply, while a background task waits on GetStatusNetworkTraffic through
 * WaitForQueryResult and raises OnTrafficCalculated with the result.
 */
using System;
using System.Reflection;
using Dalrotia.SystemSpeedup.Core.Client.Services.Services;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Client.Services
{
    public class NetworkTrafficService : ClientBaseService, INetworkTrafficServiceClient
    {
        #region [Base class overrides]

        protected override Type HostServiceType { get { return typeof(INetworkTrafficServiceHost); } }

        #endregion

        #region Events

        public event Action<NetworkTrafficResponse> OnTrafficCalculated;

        #endregion

        #region INetworkTrafficServiceClient Members

        public NetworkTrafficResponse GetStatusNetworkTraffic()
        {
            return SendRequest<NetworkTrafficResponse>(MethodBase.GetCurrentMethod());
        }

        public DefaultResponse StartGetNetworkTraffic()
        {
            var resp = SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());

            // The background task is started whatever the start reply said.
            TaskFactory.Start(MethodBase.GetCurrentMethod().Name, delegate ()
            {
                NetworkTrafficResponse result = (NetworkTrafficResponse)WaitForQueryResult(GetStatusNetworkTraffic);

                // Handlers get the result when it is null or no longer InProgress; an InProgress
                // result raises nothing.
                if (null == result || result.Response != EResponse.InProgress)
                {
                    OnTrafficCalculated?.Invoke(result);
                }

            });
            return resp;
        }

        #endregion
    }
}
