/*
 * Runs system restore operations on a backend resolved from the Unity container, handing long
 * operations to background tasks that callers poll. Creating a restore point takes two steps,
 * StartCreate then FinishCreate, which share one task slot, a status field and a result code that
 * GetCreateStatus reads. Restoring to a point and listing points each have their own busy flag and
 * result field, read back by GetRestoreStatus and GetSystemRestorePoints. Remove runs
 * synchronously. A successful restore sends a feature-usage event to Mixpanel and then asks the
 * utilities service to restart Windows.
 */
namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    using Microsoft.Practices.Unity;
    using Optimizer.Common.Tools;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Threading.Tasks;
    using Dalrotia.SystemSpeedup.Core.Common.Library;
    using Log = Dalrotia.SystemSpeedup.Core.Common.Library.Log;
    using LogModule = Dalrotia.SystemSpeedup.Core.Common.Library.LogModule;
    using Dalrotia.SystemSpeedup.Core.Services.Interface;
    using TaskFactory = Dalrotia.SystemSpeedup.Core.Common.Library.TaskFactory;

    public class SystemRestoreService : HostBaseService, ISystemRestoreServiceHost
    {
        /// <summary>
        /// Resolved on first use and cached.
        /// </summary>
        private ISystemRestoreBackend _backend;
        private Task _processingThread;
        /// <summary>
        /// -1 means no result yet; it is reset to -1 each time a create step starts.
        /// </summary>
        private int _processingResult = -1;
        private SystemRestoreCreateStatus _processingStatus;
        /// <summary>
        /// Set only after a listing finishes without throwing, and cleared when a new query begins.
        /// </summary>
        private bool _restorePointsListReady;
        private bool _gettingRestorePointsBusy;
        private bool _restoringBusy;
        private DefaultResponse _restoreResult;
        private List<SystemRestorePoint> _restorePoints;

        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public IUtilsServiceHost UtilsService { get; set; }

        [Dependency]
        public IMixpanelServiceHost MixpanelService { get; set; }

        /// <summary>
        /// Waits at most one millisecond for the last create task. A finished task is dropped, so
        /// later checks skip the wait.
        /// </summary>
        private bool ProcessingIsBusy()
        {
            Log.Spam(LogModule.SystemRestore, "ProcessingIsBusy");

            if (_processingThread != null)
            {
                if (_processingThread.Wait(1))
                {
                    _processingThread = null;
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null while no backend is registered, and checks the registration again on each
        /// call until one is resolved.
        /// </summary>
        private ISystemRestoreBackend GetBackend()
        {
            if (_backend == null && Container.IsRegistered<ISystemRestoreBackend>())
            {
                _backend = Container.Resolve<ISystemRestoreBackend>();
            }
            return _backend;
        }

        public SystemRestoreResponse StartCreate(SystemRestoreStartCreateArgs args)
        {
            // Starting work reports Busy with error code 1; Failed with code 0 means nothing was
            // started because work is already running. Callers poll GetCreateStatus for the
            // outcome.
            if (!ProcessingIsBusy() && _processingStatus == SystemRestoreCreateStatus.Ready)
            {
                // The status leaves Ready before the task starts, and both create steps require
                // Ready, so neither step can start while the other runs.
                _processingStatus = SystemRestoreCreateStatus.Loading;
                _processingResult = -1;

                _processingThread = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
                {
                    try
                    {
                        Log.Spam(LogModule.SystemRestore, "StartCreate: Create begin");
                        // The name arrives with non-ASCII characters encoded and is decoded before
                        // the backend sees it.
                        var name = GlobalFunctions.DecodeEncodedNonAsciiCharacters(args.Name);
                        _processingResult = GetBackend().StartCreate(name);
                        Log.Spam(LogModule.SystemRestore, "StartCreate: Create end");
                    }
                    finally
                    {
                        // Ready is set after the result, so a poll that sees Ready also sees the
                        // final error code; it is set when the backend fails, too.
                        _processingStatus = SystemRestoreCreateStatus.Ready;
                    }
                });

                return new SystemRestoreResponse() { Result = SystemRestoreResult.Busy, ErrorCode = 1 };
            }

            return new SystemRestoreResponse() { Result = SystemRestoreResult.Failed, ErrorCode = 0 };
        }

        /// <summary>
        /// Works like StartCreate, but reports Restoring while the backend finishes the point; Busy
        /// with code 1 and Failed with code 0 mean the same as there.
        /// </summary>
        public SystemRestoreResponse FinishCreate()
        {
            if (!ProcessingIsBusy() && _processingStatus == SystemRestoreCreateStatus.Ready)
            {
                _processingStatus = SystemRestoreCreateStatus.Restoring;
                _processingResult = -1;

                _processingThread = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
                {
                    try
                    {
                        Log.Spam(LogModule.SystemRestore, "FinishCreate: Finish begin");
                        _processingResult = GetBackend().FinishCreate();
                        Log.Spam(LogModule.SystemRestore, "FinishCreate: Finish end");
                    }
                    finally
                    {
                        _processingStatus = SystemRestoreCreateStatus.Ready;
                    }
                });

                return new SystemRestoreResponse() { Result = SystemRestoreResult.Busy, ErrorCode = 1 };
            }

            return new SystemRestoreResponse() { Result = SystemRestoreResult.Failed, ErrorCode = 0 };
        }

        /// <summary>
        /// Returns at once without waiting; a non-Ready status with code -1 means a step is still
        /// running.
        /// </summary>
        public SystemRestoreCreateStatusResponse GetCreateStatus()
        {
            Log.Spam(LogModule.SystemRestore, $"GetCreateStatus: {_processingStatus}, {_processingResult}");
            return new SystemRestoreCreateStatusResponse() { Status = _processingStatus, ErrorCode = _processingResult };
        }

        /// <summary>
        /// Only one restore runs at a time, and a call made while one runs returns Unsupported.
        /// Success here means only that the task started; the outcome goes to _restoreResult for
        /// GetRestoreStatus.
        /// </summary>
        public DefaultResponse Restore(RestorePointArgs restorePoint)
        {
            if (_restoringBusy)
            {
                return new DefaultResponse { Response = EResponse.Unsupported };
            }

            _restoringBusy = true;

            TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
            {
                try
                {
                    // A false result stores Unsupported and skips both the usage event and the
                    // restart.
                    if (!(GetBackend().Restore(restorePoint.Sequence)))
                    {
                        _restoreResult = new DefaultResponse
                        {
                            Response = EResponse.Unsupported
                        };

                        Log.Error(LogModule.SystemRestore, "Restoring system failed");
                        return;
                    }

                    Log.Verbose(LogModule.SystemRestore, "Successfully started restore mechanism");
                    NotifyFeatureUsed(FeatureUsedFeature.SysRestore);
                    Log.Verbose(LogModule.SystemRestore, "Restarting to apply restore point...");

                    // The restart call's response becomes the stored result that GetRestoreStatus
                    // later reports.
                    _restoreResult = UtilsService.RestartWindows();
                }
                finally
                {
                    _restoringBusy = false;
                }
            });

            return new DefaultResponse { Response = EResponse.Success };
        }

        /// <summary>
        /// Reports Busy while the task runs and NotStarted until some restore has stored a result;
        /// after that it returns the last stored result.
        /// </summary>
        public DefaultResponse GetRestoreStatus()
        {
            if (_restoringBusy)
            {
                return new DefaultResponse { Response = EResponse.Busy };
            }

            if (_restoreResult == null)
            {
                return new DefaultResponse { Response = EResponse.NotStarted };
            }

            return _restoreResult;
        }

        /// <summary>
        /// Runs on the caller's thread and maps the backend's boolean to Success or Unsupported.
        /// </summary>
        public DefaultResponse Remove(RestorePointArgs restorePoint)
        {
            if (!GetBackend().Remove(restorePoint.Sequence))
            {
                return new DefaultResponse { Response = EResponse.Unsupported };
            }

            return new DefaultResponse { Response = EResponse.Success };
        }

        /// <summary>
        /// Clearing the ready flag before the task starts keeps GetSystemRestorePoints from
        /// returning the previous list during a refresh.
        /// </summary>
        public SystemRestoreResponse QuerySystemRestorePoints()
        {
            if (_gettingRestorePointsBusy)
            {
                return new SystemRestoreResponse() { Response = EResponse.Unsupported }; //SRservice is busy
            }

            _gettingRestorePointsBusy = true;
            _restorePointsListReady = false;

            TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
            {
                try
                {
                    _restorePoints = GetBackend().GetRestorePoints();
                    _restorePointsListReady = true;
                }
                finally
                {
                    _gettingRestorePointsBusy = false;
                }
            });

            return new SystemRestoreResponse() { Response = EResponse.Success }; //Successfully started thread
        }

        /// <summary>
        /// Returns Busy with an empty list while a query runs or before any query has succeeded,
        /// Unsupported with an empty list and Ready true when the backend returned null, and Ok
        /// with the list otherwise.
        /// </summary>
        public SystemRestorePointsResponse GetSystemRestorePoints()
        {
            if (_gettingRestorePointsBusy)
            {
                return new SystemRestorePointsResponse { Response = EResponse.Busy, RestorePointsList = new List<SystemRestorePoint>(), Ready = false };
            }

            if (_restorePointsListReady)
            {
                if (_restorePoints == null)
                {
                    return new SystemRestorePointsResponse { Response = EResponse.Unsupported, RestorePointsList = new List<SystemRestorePoint>(), Ready = true };
                }
                else
                {
                    return new SystemRestorePointsResponse { Response = EResponse.Ok, RestorePointsList = _restorePoints, Ready = true };
                }
            }
            else
            {
                return new SystemRestorePointsResponse { Response = EResponse.Busy, RestorePointsList = new List<SystemRestorePoint>(), Ready = false };
            }
        }

        /// <summary>
        /// Sends nothing when the tracker has no event for the feature or when no Mixpanel service
        /// was injected.
        /// </summary>
        private void NotifyFeatureUsed(FeatureUsedFeature feature)
        {
            var data = FeatureUsedTracker.GetMixpanelData(feature);
            if (data == null || MixpanelService == null)
            {
                return;
            }

            MixpanelService.SendEvent(new MixpanelSendEventArgs(data.EventName, data.EventKey, data.EventValue));
        }
    }
}
