/*
 * Client for the real-time optimizer host, where most methods send one request and return the
 * host's reply. On Success, QueryRunningProcessList and ToggleRealTimeOptimizerOnOff each start a
 * background task that waits through WaitForQueryResult on a getter, then raises a finished event.
 * Each has its own task field, so a process-list query and a toggle can run side by side. A second
 * call of the same kind while its task runs sends the request but starts no new task.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Client.Services.Services
{
    class RealTimeOptimizerService : ClientBaseService, IRealTimeOptimizerServiceClient
    {
        /// <summary>
        /// Non-null while the process-list task runs, and the task clears it when it ends.
        /// </summary>
        private Task _runningProcessListPollTask;
        /// <summary>
        /// Toggle's own guard, kept apart from the process-list field so the two operations do not
        /// block each other.
        /// </summary>
        private Task _toggleOnOffPollTask;

        public event RunningProcessListEventHandler OnRunningProcessListFinished;
        public event ToggleOnOffEventHandler OnToggleOnOffFinished;

        protected override Type HostServiceType => typeof(IRealTimeOptimizerServiceHost);

        public RealTimeOptimizerProcessListResponse GetProcessList(RealTimeOptimizerGetProcessListArgs args)
        {
            return SendRequest<RealTimeOptimizerProcessListResponse>(args, MethodBase.GetCurrentMethod());
        }

        public RealTimeOptimizerProcessListResponse GetRunningProcessList()
        {
            return SendRequest<RealTimeOptimizerProcessListResponse>(MethodBase.GetCurrentMethod());
        }

        public DefaultResponse QueryRunningProcessList()
        {
            var response = SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());
            if (response.Response == EResponse.Success && _runningProcessListPollTask == null)
            {
                _runningProcessListPollTask = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
                {
                    // Passes GetRunningProcessList as a delegate, and the result is cast back to
                    // the process-list reply type.
                    var result = (RealTimeOptimizerProcessListResponse)WaitForQueryResult(GetRunningProcessList);
                    // Copies only List into the new event argument, so other fields of the polled
                    // result are not carried over.
                    OnRunningProcessListFinished?.Invoke(new RealTimeOptimizerProcessListResponse
                    {
                        List = result.List
                    });
                    _runningProcessListPollTask = null;
                });
            }
            return response;
        }

        public DefaultResponse ToggleRealTimeOptimizerOnOff(RealTimeOptimizerOnOffArgs args)
        {
            var response = SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
            if (response.Response == EResponse.Success && _toggleOnOffPollTask == null)
            {
                _toggleOnOffPollTask = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
                {
                    WaitForQueryResult(GetRealTimeOptimizerStatus);
                    // Reports Success once the wait returns, without passing on the value from
                    // GetRealTimeOptimizerStatus.
                    OnToggleOnOffFinished?.Invoke(new DefaultResponse { Response = EResponse.Success });
                    _toggleOnOffPollTask = null;
                });
            }
            return response;
        }

        public DefaultResponse GetRealTimeOptimizerStatus()
        {
            return SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());
        }

        public RealTimeOptimizerLiveDataResponse GetRealTimeOptimizerLiveData()
        {
            return SendRequest<RealTimeOptimizerLiveDataResponse>(MethodBase.GetCurrentMethod());
        }

        public DefaultResponse AddProcessesToSpecialList(RealTimeOptimizerSettingsAddProcessesToListArgs args)
        {
            return SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
        }

        public DefaultResponse RemoveProcessesFromSpecialList(RealTimeOptimizerSettingsRemoveProcessesFromListArgs args)
        {
            return SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
        }

        public DefaultResponse AddProcessesToSpecialListWithIcons(RealTimeOptimizerSettingsAddProcessesToListWithIconsArgs args)
        {
            return SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
        }
    }
}
