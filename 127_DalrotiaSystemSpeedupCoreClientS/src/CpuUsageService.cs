/*
 * Client proxy for the host's CPU usage service: HostServiceType points the base class at
 * ICpuUsageServiceHost, and each method forwards its call through SendRequest with its own
 * MethodBase. StartGetProcessList sends the start request, returns that reply, and meanwhile a
 * background task waits on GetStatusProcessList through WaitForQueryResult and raises
 * OnProcessUsageCalculated with the result.
 */
using Dalrotia.SystemSpeedup.Core.Client.Services.Services;
using System;
using System.Reflection;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Client.Services
{
    public class CpuUsageService : ClientBaseService, ICpuUsageServiceClient
    {
        #region [Base class overrides]

        protected override Type HostServiceType { get { return typeof(ICpuUsageServiceHost); } }

        #endregion

        #region Events

        public event Action<ProcessListResponse> OnProcessUsageCalculated;

        #endregion

        #region ICpuUsageServiceClient Members

        public DefaultResponse CloseProcess(CloseProcessArgs args)
        {
            return SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
        }

        public ProcessListResponse GetStatusProcessList()
        {
            return SendRequest<ProcessListResponse>(MethodBase.GetCurrentMethod());
        }

        public DefaultResponse StartGetProcessList()
        {
            var response = SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());

            // The background task is started whatever the start request returned; the caller gets
            // that reply at once.
            Common.Library.TaskFactory.Start(MethodBase.GetCurrentMethod().Name, delegate ()
            {
                ProcessListResponse result = (ProcessListResponse) WaitForQueryResult(GetStatusProcessList);

                // A null result is passed to handlers as well, so they must check for it; an
                // InProgress result raises nothing.
                if (null == result || result.Response != EResponse.InProgress)
                {
                    OnProcessUsageCalculated?.Invoke(result);
                }

            });
            return response;
        }

        #endregion
    }
}
