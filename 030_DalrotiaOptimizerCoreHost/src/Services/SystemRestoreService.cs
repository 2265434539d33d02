using System.Security.AccessControl;

#if ! SERVICE
#endif
using System.Reflection;
using System.Threading.Tasks;

using Microsoft.Practices.Unity;

using Dalrotia.Optimizer.Core.Common.Library;
using TaskFactory = Dalrotia.Optimizer.Core.Common.Library.TaskFactory;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Common.Tools;


namespace Dalrotia.Optimizer.Core.Host.Services
{
    /// <summary>
    /// Performs system restore
    /// </summary>
    public class SystemRestoreService : HostBaseService, ISystemRestoreServiceHost
    {
        private ISystemRestoreBackend _backend;

        /// <summary>
        /// Gets or sets container
        /// </summary>
        [Dependency]
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// Processing task
        /// </summary>
        private Task _processingThread;
        private SystemRestoreCreateStatus _processingStatus;

        /// <summary>
        /// Processing result
        /// </summary>
        private int _processingResult = -1;

        /// <summary>
        /// Cneck if other query is still running
        /// </summary>
        /// <returns>true, running, false !running</returns>
        private bool ProcessingIsBusy()
        {
            Log.Spam(LogModule.CleanerCenter, "ProcessingIsBusy");
            if (_processingThread != null)
            {
                if (!_processingThread.Wait(1))
                    return true;

                _processingThread = null;
            }

            return false;
        }

        private ISystemRestoreBackend GetBackend()
        {
            if (_backend == null && Container.IsRegistered<ISystemRestoreBackend>())
            {
                _backend = Container.Resolve<ISystemRestoreBackend>();
            }

            return _backend;
        }

        /// <summary>
        /// Starts creation of restore point
        /// </summary>
        public SystemRestoreResponse StartCreate(SystemRestoreStartCreateArgs args)
        {
            if (!ProcessingIsBusy() && _processingStatus == SystemRestoreCreateStatus.Idle)
            {
                _processingStatus = SystemRestoreCreateStatus.StartingCreate;
                _processingResult = -1;

                _processingThread = TaskFactory.Start(MethodBase.GetCurrentMethod().Name,

                    (() =>
                    {
                        try
                        {
                        Log.Spam(LogModule.CleanerCenter, "StartCreate: Create begin");

                        var name = GlobalFunctions.DecodeEncodedNonAsciiCharacters(args.Name);

                        _processingResult = GetBackend().StartCreate(name);

                        Log.Spam(LogModule.CleanerCenter, "StartCreate: Create end");

                        }
                        finally
                        {
                        _processingStatus = SystemRestoreCreateStatus.Idle;
                        }
                    }),

                    null
                );

                return new SystemRestoreResponse()
                {
                    Result = SystemRestoreResult.Complete,
                    ErrorCode = 1
                };
            }

            return new SystemRestoreResponse()
            {
                Result = SystemRestoreResult.InProgress,
                ErrorCode = 0
            };
        }

        /// <summary>
        /// Finishes creation of restore point
        /// </summary>
        public SystemRestoreResponse FinishCreate()
        {
            if (!ProcessingIsBusy() && _processingStatus == SystemRestoreCreateStatus.Idle)
            {
                _processingStatus = SystemRestoreCreateStatus.FinishingCreate;
                _processingResult = -1;

                _processingThread = TaskFactory.Start(MethodBase.GetCurrentMethod().Name,

                    (() =>
                    {
                        try
                        {
                        Log.Spam(LogModule.CleanerCenter, "FinishCreate: Finish begin");

                        _processingResult = GetBackend().FinishCreate();

                        Log.Spam(LogModule.CleanerCenter, "FinishCreate: Finish end");
                        }
                        finally
                        {
                        _processingStatus = SystemRestoreCreateStatus.Idle;
                        }
                    }),

                    null
                );

                return new SystemRestoreResponse()
                {
                    Result = SystemRestoreResult.Complete,
                    ErrorCode = 1
                };
            }

            return new SystemRestoreResponse()
            {
                Result = SystemRestoreResult.InProgress,
                ErrorCode = 0
            };
        }

        private bool _restorePointsListReady { get; set; }

        /// <summary>
        /// Called by framework on initialize
        /// </summary>
        public void OnInitialize()
        {
            _restorePointsListReady = false;
            Log.Info(LogModule.CleanerCenter, "OnInitialize query restore points");
        }

        /// <summary>
        /// Called by the framework on Deinit event
        /// </summary>
        public void OnDeinitialize()
        {
            _restorePointsListReady = true;

            Log.Info(LogModule.CleanerCenter, "OnDeinitialize query restore points");
        }

        /// <summary>
        /// Gets create restore point status
        /// </summary>
        /// <returns>create status response with erro code and result</returns>
        public SystemRestoreCreateStatusResponse GetCreateStatus()
        {
            Log.Spam(LogModule.CleanerCenter, "GetCreateStatus: " + _processingStatus + ", " + _processingResult);

            return new SystemRestoreCreateStatusResponse()
            {
                Status = _processingStatus,
                ErrorCode = _processingResult
            };
        }
    }
}
