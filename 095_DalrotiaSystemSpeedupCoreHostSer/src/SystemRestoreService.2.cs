/*
 * Runs restore-point work for the host through a backend resolved lazily from the Unity container.
 * Creating and finishing a restore point each start one background task, and callers then poll
 * GetCreateStatus for the outcome. _processingStatus, _processingResult and _processingThread are
 * shared between callers and that task. A new operation starts only when the previous task has
 * completed and the status is Ready, and the task itself sets Ready again. The restore-point list
 * is filled by the query callbacks and copied out by GetSystemRestorePoints, while removal runs on
 * the caller's thread.
 */
using System;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;
using System.Collections.Generic;
using Log = Dalrotia.Optimizer.Common.Tools.Log;
namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    using System.Reflection;

    using Dalrotia.SystemSpeedup.Core.Common.Library;

    using SpeedupInterface;

    public partial class SystemRestoreService : HostBaseService, ISystemRestoreQueryCallback
    {
        /// <summary>
        /// Must be assigned before any call that reaches GetBackend, which uses it without a null
        /// check.
        /// </summary>
        public IUnityContainer Container { get; set; }

        public SystemRestoreService()
        {
            // -1 means no backend result yet; each start resets it to -1, so GetCreateStatus
            // reports -1 while a task runs.
            _processingResult = -1;
        }

        private bool ProcessingIsBusy()
        {
            Log.Spam(LogModule.COMPONENT_HOST_SERVICE, "ProcessingIsBusy");

            if (_processingThread != null)
            {
                // Blocks for at most 1 ms; false means the task is still running, so the caller is
                // refused.
                if (!_processingThread.Wait(1))
                {
                    return true;
                }
                // Drops the finished task so later calls skip the wait entirely.
                _processingThread = null;
            }
            return false;
        }

        private ISystemRestoreBackend GetBackend()
        {
            if (_backend == null)
            {
                // If nothing is registered, _backend stays null, null is returned and the next
                // call tries to resolve again.
                if (Container.IsRegistered<ISystemRestoreBackend>())
                {
                    _backend = Container.Resolve<ISystemRestoreBackend>();
                }
            }

            return _backend;
        }

        public SystemRestoreResponse StartCreate(SystemRestoreStartCreateArgs args)
        {
            // Both checks are needed: the previous task must have completed and no operation may
            // be marked in progress.
            if (!ProcessingIsBusy() && _processingStatus == SystemRestoreCreateStatus.Ready)
            {
                // Set before the task starts, so a poll right after this call already sees
                // Processing.
                _processingStatus = SystemRestoreCreateStatus.Processing;
                _processingResult = -1;
                // GetCurrentMethod is evaluated here, outside the lambda, so the task is named
                // after StartCreate.
                _processingThread = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
                    {
                        Log.Spam(LogModule.COMPONENT_HOST_SERVICE, "StartCreate: Create begin");
                        String name = GlobalFunctions.DecodeEncodedNonAsciiCharacters(args.Name);
                        _processingResult = GetBackend().StartCreate(name);
                        Log.Spam(LogModule.COMPONENT_HOST_SERVICE, "StartCreate: Create end");
                        // Written after the result, so the status only returns to Ready once
                        // _processingResult holds the backend's code.
                        _processingStatus = SystemRestoreCreateStatus.Ready;
                    });
                // This response only says the task was started; the backend's own result is read
                // later through GetCreateStatus.
                return new SystemRestoreResponse() {Result = SystemRestoreResult.Success, ErrorCode = (int) SystemRestoreErrorCode.ExecutionInProgress};
            }

            // Only one restore point operation at the same time is possible
            return new SystemRestoreResponse()
            {
                Result = SystemRestoreResult.Fail,
                ErrorCode = (int)SystemRestoreErrorCode.Success
            };
        }

        public SystemRestoreResponse FinishCreate()
        {
            if (!ProcessingIsBusy() && _processingStatus == SystemRestoreCreateStatus.Ready)
            {
                // Finishing marks the finish step, so pollers can tell it apart from a running
                // create.
                _processingStatus = SystemRestoreCreateStatus.Finishing;
                _processingResult = -1;
                _processingThread = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
                    {
                        Log.Spam(LogModule.COMPONENT_HOST_SERVICE, "FinishCreate: Finish begin");
                        _processingResult = GetBackend().FinishCreate();
                        Log.Spam(LogModule.COMPONENT_HOST_SERVICE, "FinishCreate: Finish end");
                        _processingStatus = SystemRestoreCreateStatus.Ready;
                    });
                return new SystemRestoreResponse() { Result = SystemRestoreResult.Success, ErrorCode = (int)SystemRestoreErrorCode.ExecutionInProgress };
            }

            // Only one restore point operation at the same time is possible
            return new SystemRestoreResponse()
            {
                Result = SystemRestoreResult.Fail,
                ErrorCode = (int)SystemRestoreErrorCode.Success
            };
        }

        public SystemRestorePointsResponse GetSystemRestorePoints()
        {
            var response = new SystemRestorePointsResponse
                {
                    Response = EResponse.Success,
                    Ready = _restorePointsListReady,
                    RestorePointsList = new List<SystemRestorePoint>()
                };

            foreach (var restorePoint in _restorePointsList)
            {
                // Fields are copied one by one; CreationTime arrives as a Unix timestamp and is
                // converted to a DateTime in UTC.
                response.RestorePointsList.Add(new SystemRestorePoint
                    {
                        Title = restorePoint.Title,
                        EventType = restorePoint.EventType,
                        Sequence = restorePoint.Sequence,
                        PointType = restorePoint.Type,
                        CreationTime = TimestampHelper.UnixTimestampToDateTime(restorePoint.CreationTime).ToUniversalTime()
                    });
            }

            return response;
        }

        public SystemRestoreResponse RemoveRestorePoint(RestorePointArgs args)
        {
            // Runs synchronously on the caller's thread and does not consult ProcessingIsBusy.
            int result = GetBackend().Remove(args.Sequence);
            // Result is Success only when the backend code equals SystemRestoreErrorCode.Success;
            // the raw code is returned in both cases.
            return new SystemRestoreResponse()
                {
                    Result = (result == (int) SystemRestoreErrorCode.Success) ? SystemRestoreResult.Success : SystemRestoreResult.Fail,
                    ErrorCode = result
                };
        }

        public void OnInitialize()
        {
            // Replacing the list empties it, so this must run before the OnNewItem calls of a
            // query or their points are lost.
            _restorePointsListReady = false;
            _restorePointsList = new List<IRestorePoint>();
            Log.Info(LogModule.COMPONENT_HOST_SERVICE, "OnInitialize query restore points");
        }

        public void OnNewItem(RestorePoint item)
        {
            Log.Info(LogModule.COMPONENT_HOST_SERVICE,"OnNewItem "+item.Title);
            // Points are appended in callback order with no duplicate check.
            _restorePointsList.Add(item);
        }

        public SystemRestoreCreateStatusResponse GetCreateStatus()
        {
            // Reads the shared fields without waiting on the task, so it can be polled at any
            // time.
            Log.Spam(LogModule.COMPONENT_HOST_SERVICE, "GetCreateStatus: " + _processingStatus + ", " + _processingResult);
            return new SystemRestoreCreateStatusResponse()
                {
                    Status = _processingStatus,
                    ErrorCode = _processingResult
                };
        }
    }
}
