/*
 * Client-side proxy for process CPU usage, where each public call forwards to the host service
 * through the inherited SendRequest. StartGetProcessList also launches a background task that
 * waits on GetStatusProcessList and reports the finished list only through
 * OnProcessUsageCalculated. Handlers attached after that task raises the event do not receive the
 * list.
 */
using System;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Client.Services.Services;

namespace Dalrotia.Optimizer.Core.Client.Services
{
    public class CpuUsageService : ClientBaseService, ICpuUsageServiceClient, ICpuUsageServiceBase
    {
        #region ICpuUsageService Methods

        public DefaultResponse CloseProcess(CloseProcessArgs args)
        {
            // Passes the current method's reflection handle along with args, so renaming this
            // method changes what SendRequest receives.
            return this.SendRequest<DefaultResponse>(args, System.Reflection.MethodBase.GetCurrentMethod());
        }

        private Action<ProcessListResponse> onProcessUsageCalculated;
        public event Action<ProcessListResponse> OnProcessUsageCalculated
        {
            add { onProcessUsageCalculated += value; }
            remove { onProcessUsageCalculated -= value; }
        }

        public ProcessListResponse GetStatusProcessList()
        {
            return this.SendRequest<ProcessListResponse>(System.Reflection.MethodBase.GetCurrentMethod());
        }

        public DefaultResponse StartGetProcessList()
        {
            var response = this.SendRequest<DefaultResponse>(System.Reflection.MethodBase.GetCurrentMethod());

            // The host call returns at once, so the caller gets only the initial acknowledgement.
            // The task named after this method waits for the finished list.
            Core.Common.Library.TaskFactory.Start(
            System.Reflection.MethodBase.GetCurrentMethod().Name,
            new Action(onWaitForProcessListFinished));

            return response;
        }

        #endregion ICpuUsageService Methods


        #region Workflow

        protected override Type HostServiceType
        {
            get { return typeof(ICpuUsageServiceHost); }
        }
        #endregion Workflow

        private void onWaitForProcessListFinished()
        {
            ProcessListResponse response = (ProcessListResponse)WaitForQueryResult(GetStatusProcessList);

            // Only an Error response suppresses the event. Any other result, null included, is
            // handed to subscribers as is.
            if (response != null && response.Response == EResponse.Error)
            {
                return;
            }

            if (onProcessUsageCalculated != null)
            {
                onProcessUsageCalculated(response);
            }
        }
    }
}
