/*
 * Client proxy for the task scheduler. Every operation except Disconnect is one pipe request
 * carrying this method's MethodBase and, where present, the caller's args. The reply is converted
 * to the declared response type. Disconnect only closes the local connection.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;
using System.Reflection;
using System;

namespace Dalrotia.SystemSpeedup.Core.Client.Services.Services
{
    class SchedulerService : ClientPipeServiceBase, ISchedulerService
    {
        public override System.Type ServiceRegistrationType
        {
            get
            {
                return typeof(ISchedulerService);
            }
        }

        /// <summary>
        /// The registration name goes into the service-create request that the base class builds
        /// when it obtains a pipe.
        /// </summary>
        public SchedulerService(string serviceRegistrationName) : base(serviceRegistrationName)
        {
        }

        /// <summary>
        /// Closes the base connection without sending a request and returns a fresh
        /// DefaultResponse.
        /// </summary>
        public DefaultResponse Disconnect()
        {
            base.Disconnect();
            return new DefaultResponse();
        }

        public DefaultResponse Enable()
        {
            // GetCurrentMethod has to stay inside each of these methods; moved into a shared
            // helper, it would report the helper rather than the calling operation.
            return SendRequest(MethodBase.GetCurrentMethod()).CreateResponse<DefaultResponse>();
        }

        public BoolResponse IsEnabled()
        {
            return SendRequest(MethodBase.GetCurrentMethod()).CreateResponse<BoolResponse>();
        }

        public DefaultResponse AddTask(ScheduledTaskArgs args)
        {
            // The first run time is converted to universal time and written back into args before
            // sending, so args itself carries the converted value afterwards.
            args.FirstRunDateTime = args.FirstRunDateTime.ToUniversalTime();
            return SendRequest(args, MethodBase.GetCurrentMethod()).CreateResponse<DefaultResponse>();
        }

        public DefaultResponse StopTask(ScheduledTaskNameArgs args)
        {
            return SendRequest(args, MethodBase.GetCurrentMethod()).CreateResponse<DefaultResponse>();
        }

        public DefaultResponse RemoveTask(ScheduledTaskRemoveArgs args)
        {
            return SendRequest(args, MethodBase.GetCurrentMethod()).CreateResponse<DefaultResponse>();
        }

        public BoolResponse IsAnyTaskRunning()
        {
            return SendRequest(MethodBase.GetCurrentMethod()).CreateResponse<BoolResponse>();
        }

        public DefaultResponse StopAllTasks()
        {
            return SendRequest(MethodBase.GetCurrentMethod()).CreateResponse<DefaultResponse>();
        }

        public DefaultResponse RemoveAllTasks()
        {
            return SendRequest(MethodBase.GetCurrentMethod()).CreateResponse<DefaultResponse>();
        }

        public DefaultResponse Refresh()
        {
            return SendRequest(MethodBase.GetCurrentMethod()).CreateResponse<DefaultResponse>();
        }

        public DefaultResponse Disable()
        {
            return SendRequest(MethodBase.GetCurrentMethod()).CreateResponse<DefaultResponse>();
        }
    }
}
