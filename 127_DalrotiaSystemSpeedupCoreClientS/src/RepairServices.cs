/*
 * Client-side proxies forward repair and score requests through ClientPipeServiceBase. Each method
 * passes its own MethodBase, alone or with its args, to SendRequest and reads the reply with
 * CreateResponse. RepairServiceBase adds a start flow for when the start request succeeds. It
 * hands TaskFactory a task that raises OnStarted, waits on GetStatus through WaitForQueryResult
 * while forwarding progress, then reports the final progress and OnFinished. The Junk, Registry
 * and Privacy subclasses share all of this and differ only in ServiceRegistrationName, while
 * ScoresService sends one request per method.
 */
using System;
using System.Reflection;
using Dalrotia.SystemSpeedup.Core.Client.Services.Services;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;
using Dalrotia.SystemSpeedup.Infrastructure.Exception;

// ReSharper disable CheckNamespace
namespace Dalrotia.SystemSpeedup.Core.Client.Services
// ReSharper restore CheckNamespace
{
    internal abstract class RepairServiceBase : ClientPipeServiceBase, IRepairService
    {
        protected const int ProgressUpdateInterval = 100;

        public override Type ServiceRegistrationType
        {
            get { return typeof(IRepairServiceCommunication); }
        }

        #region IRepairService Members
        public DefaultResponse StartRepair(RepairStartItemsArgs args)
        {
            // GetCurrentMethod here evaluates to StartRepair, and so does the task name below,
            // since that call is an argument evaluated before the lambda is built.
            var resp = SendRequest(args, MethodBase.GetCurrentMethod()).CreateResponse<DefaultResponse>();
            // Only a success response starts the monitoring task; any other response is returned
            // unchanged with no event raised.
            if (resp.Response == EResponse.success)
            {
                TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () => {
                    
                    if (OnStarted != null)
                        OnStarted();

                    RepairCommandStatusResponse stat = null;
                    // Each status given to the callback is cast to RepairCommandStatusResponse and
                    // forwarded as Count and Size, with stat keeping only the latest one. The
                    // value WaitForQueryResult returns is cast the same way and used as the final
                    // status.
                    var task = (RepairCommandStatusResponse)WaitForQueryResult(GetStatus, status => {
                        stat = (RepairCommandStatusResponse)status;
                        if (OnProgress != null)
                            OnProgress(new ScannerProgressEventArgs { Count = stat.Count, Size = stat.Size });
                    });

                    // Progress is raised once more from the final status, so subscribers see the
                    // last Count and Size even if the callback never ran.
                    if (OnProgress != null)
                        OnProgress(new ScannerProgressEventArgs { Count = task.Count, Size = task.Size });

                    if (OnFinished != null)
                        OnFinished(new ScannerFinishedEventArgs());
                }, null);
            }
            // The caller gets the start response whether or not the monitoring task was started.
            return resp;
        }

        public DefaultResponse CancelRepair()
        {
            return SendRequest(MethodBase.GetCurrentMethod()).CreateResponse<DefaultResponse>();
        }
        public RepairCommandStatusResponse GetStatus()
        {
            return SendRequest(MethodBase.GetCurrentMethod()).CreateResponse<RepairCommandStatusResponse>();
        }
        #endregion

        #region IRepairServiceEvents Members
        public event ScannerProgressEventHandler OnProgress;
        public event ScannerFinishedEventHandler OnFinished;
        public event ScannerStartedEventHandler OnStarted;
        #endregion
    }

    internal class JunkRepairService : RepairServiceBase
    {
        public override string ServiceRegistrationName { get { return "Junk"; } }
    }

    internal class RegistryRepairService : RepairServiceBase
    {
        public override string ServiceRegistrationName { get { return "Registry"; } }
    }

    internal class PrivacyRepairService : RepairServiceBase
    {
        public override string ServiceRegistrationName { get { return "Privacy"; } }
    }

    /// <summary>
    /// Each method sends a request named after itself with no arguments and reads the reply as
    /// ScoresCommandResponse.
    /// </summary>
    internal class ScoresService : ClientPipeServiceBase, IScoresService
    {
        public override Type ServiceRegistrationType { get { return typeof(IScoresService); } }
        public ScoresCommandResponse GetDiskScore()
        {
            return SendRequest(MethodBase.GetCurrentMethod()).CreateResponse<ScoresCommandResponse>();
        }
        
        public ScoresCommandResponse GetPerformanceScore()
        {
            return SendRequest(MethodBase.GetCurrentMethod()).CreateResponse<ScoresCommandResponse>();
        }

        public ScoresCommandResponse GetPrivacyScore()
        {
            return SendRequest(MethodBase.GetCurrentMethod()).CreateResponse<ScoresCommandResponse>();
        }
        public ScoresCommandResponse ResetSecondsSinceLastScan()
        {
            return SendRequest(MethodBase.GetCurrentMethod()).CreateResponse<ScoresCommandResponse>();
        }
    }
}
