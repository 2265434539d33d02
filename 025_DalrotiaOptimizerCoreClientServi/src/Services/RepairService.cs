/*
 * Drives a repair job on a host service and turns its status into events. StartRepair starts a
 * repair only when GetStatus says none is running. It then attaches a single poll task per
 * instance that checks status every second, raising OnProgress while the host reports WORKING and
 * OnFinished when it stops. JunkRepairService only changes the registration name that the base
 * uses for its host. The _pollTask field is shared between StartRepair and the task itself, which
 * clears the field on exit so that a later start can poll again.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;
using System;
using System.Reflection;
using System.Threading;

namespace Dalrotia.Optimizer.Core.Client.Services.Services
{
    public class JunkRepairService : RepairServiceBase
    {
        protected override string HostServiceRegistrationName
        {
            get
            {
                return CleanerName.Junk.ToString();
            }
        }
    }

    public class RepairServiceBase : ClientBaseService, IRepairServiceClient
    {
        #region Private Methods

        /// <summary>
        /// Non-null while a poll task is attached; this guards against two tasks raising duplicate
        /// events.
        /// </summary>
        private System.Threading.Tasks.Task _pollTask = null;

        private bool IsRepairRunning()
        {
            return GetStatus().Response == EResponse.WORKING;
        }

        #endregion

        #region Protected methods

        protected override Type HostServiceType
        {
            get { return typeof(IRepairServiceHost); }
        }

        #endregion

        #region Public methods

        public RepairStatusResponse GetStatus()
        {
            return SendRequest<RepairStatusResponse>(MethodBase.GetCurrentMethod());
        }

        public DefaultResponse StartRepair(RepairStartRepairArgs args)
        {
            // If a repair is already running, the start request and OnStarted are skipped, but
            // polling is still attached below, so a second caller can pick up its progress.
            if (!IsRepairRunning())
            {
                Log.Verbose(LogModule.EngineService, "StartRepair " + HostServiceRegistrationName + ": Starting new repair");

                DefaultResponse response = SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());

                if (response.Response != EResponse.SUCCESS)
                {
                    Log.Error(LogModule.EngineService, "StartRepair " + HostServiceRegistrationName + ": Error starting new repair");
                    // Returns before any poll task starts, so a failed start raises neither
                    // progress nor finish events.
                    return new DefaultResponse { Response = EResponse.FAIL };
                }

                if (OnStarted != null)
                {
                    OnStarted(this);
                }
            }

            if (_pollTask == null)
            {
                _pollTask = TaskFactory.Start(
                    MethodBase.GetCurrentMethod().Name,
                    () =>
                    {
                        Log.Verbose(LogModule.EngineService, "StartRepair " + HostServiceRegistrationName + ": Starting poll thread");

                        RepairStatusResponse response = GetStatus();
                        while (response.Response == EResponse.WORKING)
                        {
                            if (OnProgress != null)
                            {
                                // Host counters map across: repaired items and size become the
                                // totals, and checked items and size become the selected values.
                                OnProgress(this, new ScannerProgressEventArgs
                                {
                                    TotalCount = response.TotalRepairedItems,
                                    SelectedCount = response.CheckedRepairItems,
                                    TotalSize = response.TotalRepairedSize,
                                    SelectedSize = response.CheckedRepairSize
                                });
                                // Logged only when a progress handler is subscribed.
                                Log.Info(LogModule.ORA, "*** TotalCount " + response.TotalRepairedItems);
                            }
                            Thread.Sleep(1000);
                            response = GetStatus();
                        }

                        if (OnFinished != null)
                        {
                            OnFinished(this, new ScannerProgressEventArgs
                            {
                                TotalCount = response.TotalRepairedItems,
                                SelectedCount = response.CheckedRepairItems,
                                TotalSize = response.TotalRepairedSize,
                                SelectedSize = response.CheckedRepairSize
                            });
                            Log.Info(LogModule.ORA, "*** TotalCount " + response.TotalRepairedItems);

                        }
                        // Cleared on normal exit so the next StartRepair can attach a new poll
                        // task.
                        _pollTask = null;
                    },
                    (exception) =>
                    {
                        Log.Error(LogModule.EngineService, HostServiceRegistrationName + " polling error: " + exception.Message);

                        if (OnFinished != null)
                        {
                            // Listeners still get a finish event after a polling error, with all
                            // counts zero.
                            OnFinished(this, new ScannerProgressEventArgs
                            {
                                TotalCount = 0,
                                SelectedCount = 0,
                                TotalSize = 0,
                                SelectedSize = 0
                            });
                        }

                        _pollTask = null;
                    });
            }

            // Also SUCCESS when a repair was already running and only polling was attached.
            return new DefaultResponse { Response = EResponse.SUCCESS };
        }

        public DefaultResponse CancelRepair()
        {
            Log.Info(LogModule.EngineService, "CancelRepair " + HostServiceRegistrationName);
            // Polling is not stopped here; the poll task ends by itself once the status leaves
            // WORKING, and then it raises OnFinished.
            return SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());
        }

        #endregion

        #region Events

        public event ScannerProgressEventHandler OnProgress;
        public event ScannerFinishedEventHandler OnFinished;
        public event ScannerStartedEventHandler OnStarted;

        #endregion
    }
}
