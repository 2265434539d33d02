// The client proxies Module registers and no first-commit file declares (written after the
// other proxies of this part and their SystemSpeedup twins in 127): each forwards its calls to the host
// service of the same contract over ClientCommunicationService.
using System;
using System.Reflection;
using System.Threading;
using Dalrotia.Optimizer.Core.Client.Services.Services;
using Dalrotia.Optimizer.Core.Services.Interface;
using TaskFactory = Dalrotia.Optimizer.Core.Common.Library.TaskFactory;

namespace Dalrotia.Optimizer.Core.Client.Services.Services
{
    public class RegistryRepairService : RepairServiceBase
    {
        /// <summary>
        /// The registration name is the enum member's name as text, so this proxy reaches the host
        /// service registered as "Registry"; the privacy and defrag proxies below differ only in
        /// the member they name, and RepairServiceBase supplies the calls themselves.
        /// </summary>
        protected override string HostServiceRegistrationName => CleanerName.Registry.ToString();
    }

    public class PrivacyRepairService : RepairServiceBase
    {
        protected override string HostServiceRegistrationName => CleanerName.Privacy.ToString();
    }

    public class DefragRepairService : RepairServiceBase
    {
        protected override string HostServiceRegistrationName => CleanerName.Defrag.ToString();
    }

    /// <summary>
    /// Unlike the repair proxies, which fix their registration name, this proxy takes it from its
    /// constructor, while HostServiceType names the contract the host serves; every method hands
    /// SendRequest its own MethodBase so the forwarded call carries the identity of the method,
    /// plus the argument object when there is one.
    /// </summary>
    public class ErrorReportService : ClientBaseService, IErrorReportServiceClient
    {
        public ErrorReportService(string hostServiceRegistrationName) : base(hostServiceRegistrationName) { }

        protected override Type HostServiceType => typeof(IErrorReportServiceHost);

        public DefaultResponse CreateReport(ErrorReportCreateArgs args) => SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());

        /// <summary>
        /// Calls without arguments use the SendRequest overload that sends only the method
        /// identity.
        /// </summary>
        public DefaultResponse SendReports() => SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());
    }

    public class LicenseService : ClientBaseService, ILicenseServiceClient
    {
        public LicenseService(string hostServiceRegistrationName) : base(hostServiceRegistrationName) { }

        protected override Type HostServiceType => typeof(ILicenseServiceHost);

        /// <summary>
        /// LicenseValidated is raised only from ActivateLicense on this client, synchronously on
        /// the thread that called it, before ActivateLicense returns.
        /// </summary>
        public event LicenseValidatedEventHandler LicenseValidated;

        public LicenseResponse GetLicense() => SendRequest<LicenseResponse>(MethodBase.GetCurrentMethod());

        public LicenseFeatureResponse GetFeature(LicenseFeatureArgs args) => SendRequest<LicenseFeatureResponse>(args, MethodBase.GetCurrentMethod());

        public DefaultResponse OpenConnect(ConnectSectionArgs args) => SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());

        /// <summary>The host checks the licence; listeners hear of it once the host has answered.</summary>
        public DefaultResponse ActivateLicense(LicenseActivateArgs args)
        {
            var response = SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
            // Only EResponse.Success raises the event; for example a Failed or Busy answer is
            // returned to the caller with listeners left silent, and the response object is
            // returned unchanged in both cases.
            if (response.Response == EResponse.Success) LicenseValidated?.Invoke(this);
            return response;
        }
    }

    public class UtilsService : ClientBaseService, IUtilsServiceClient
    {
        public UtilsService(string hostServiceRegistrationName) : base(hostServiceRegistrationName) { }

        protected override Type HostServiceType => typeof(IUtilsServiceHost);

        public DefaultResponse CloseWindows() => SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());
        public UtilsVersionResponse GetOptimizerHostVersion() => SendRequest<UtilsVersionResponse>(MethodBase.GetCurrentMethod());
        public UtilsGetDrivesResponse GetLocalDrives() => SendRequest<UtilsGetDrivesResponse>(MethodBase.GetCurrentMethod());
        public UtilsGetSystemDriveTypeResponse GetSystemDriveType() => SendRequest<UtilsGetSystemDriveTypeResponse>(MethodBase.GetCurrentMethod());
        public DefaultResponse RestartWindows() => SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());
        public UtilsResultBoolResponse GetProcessRunning(UtilsGetProcessRunningArgs args) => SendRequest<UtilsResultBoolResponse>(args, MethodBase.GetCurrentMethod());
        /// <summary>
        /// CloseProcess takes the same argument type as GetProcessRunning, so a caller names the
        /// process the same way to test for it and to close it.
        /// </summary>
        public DefaultResponse CloseProcess(UtilsGetProcessRunningArgs args) => SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
        public UtilsGetFileIconResponse GetFileIcon(UtilsGetFileIconArgs args) => SendRequest<UtilsGetFileIconResponse>(args, MethodBase.GetCurrentMethod());
        public UtilsResultBoolResponse IsConnectInstalled() => SendRequest<UtilsResultBoolResponse>(MethodBase.GetCurrentMethod());

        /// <summary>Client side only: starts the tool beside this assembly elevated, from the user's session.</summary>
        public DefaultResponse ExecuteAsAdmin(UtilsExecutionArgs args)
        {
            // Nothing is forwarded to the host here; Success means only that the launcher returned
            // a process object, and the call neither waits for the tool to exit nor reads its exit
            // code.
            var process = Dalrotia.Optimizer.Core.Common.Library.ProcessLauncher.StartAsFromAssemblyLocation(args.Executable, args.Parameters);
            return new DefaultResponse { Response = process != null ? EResponse.Success : EResponse.Failed };
        }
    }

    public class StatisticsService : ClientBaseService, IStatisticsServiceClient
    {
        public StatisticsService(string hostServiceRegistrationName) : base(hostServiceRegistrationName) { }

        protected override Type HostServiceType => typeof(IStatisticsServiceHost);

        public StatisticsGetCleanerResponse GetCleaner(StatisticsGetCleanerArgs args) => SendRequest<StatisticsGetCleanerResponse>(args, MethodBase.GetCurrentMethod());
        public StatisticsGetTotalResponse GetTotal() => SendRequest<StatisticsGetTotalResponse>(MethodBase.GetCurrentMethod());
        public StatisticsGetBenefitsResponse GetBenefits(StatisticsGetBenefitsArgs args) => SendRequest<StatisticsGetBenefitsResponse>(args, MethodBase.GetCurrentMethod());
    }

    public class SystemRestoreService : ClientBaseService, ISystemRestoreServiceClient
    {
        /// <summary>
        /// No constructor is declared, so the implicit one calls ClientBaseService's parameterless
        /// constructor instead of passing a registration name; SmartStatusService,
        /// DefragmenterService and ExclusionListService are built the same way.
        /// </summary>
        protected override Type HostServiceType => typeof(ISystemRestoreServiceHost);

        public event OnGetRestorePointsListFinished OnFinished;

        public SystemRestoreResponse StartCreate(SystemRestoreStartCreateArgs args) => SendRequest<SystemRestoreResponse>(args, MethodBase.GetCurrentMethod());
        public SystemRestoreResponse FinishCreate() => SendRequest<SystemRestoreResponse>(MethodBase.GetCurrentMethod());
        public SystemRestoreCreateStatusResponse GetCreateStatus() => SendRequest<SystemRestoreCreateStatusResponse>(MethodBase.GetCurrentMethod());
    }

    public class SmartStatusService : ClientBaseService, ISmartStatusServiceClient
    {
        protected override Type HostServiceType => typeof(ISmartStatusServiceHost);

        public SmartStatusGetPhysicalDrivesResponse GetPhysicalDrives() => SendRequest<SmartStatusGetPhysicalDrivesResponse>(MethodBase.GetCurrentMethod());
        public SmartStatusGetLogicalDrivesResponse GetLogicalDrives() => SendRequest<SmartStatusGetLogicalDrivesResponse>(MethodBase.GetCurrentMethod());
        public SmartStatusGetStatusResponse GetStatus(SmartStatusGetStatusArgs args) => SendRequest<SmartStatusGetStatusResponse>(args, MethodBase.GetCurrentMethod());
    }

    public class DefragmenterService : ClientBaseService, IDefragmenterServiceClient
    {
        protected override Type HostServiceType => typeof(IDefragmenterServiceHost);

        // The host raises its own progress event; the UI reads progress through GetStatus.
        public event EventHandler<DefragmenterProgressEventArgs> OnProgress { add { } remove { } }

        /// <summary>
        /// Defragmenter progress reaches the client only by calling GetStatus and GetStatistics
        /// repeatedly; Start, Cancel and RunWinDefragTrim each send their own argument object.
        /// </summary>
        public DefragmenterGetStatusResponse GetStatus() => SendRequest<DefragmenterGetStatusResponse>(MethodBase.GetCurrentMethod());
        public DefaultResponse Start(StartDefragmenterArgs args) => SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
        public DefaultResponse Cancel(CancelDefragmenterArgs args) => SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
        public DefragmenterGetStatisticsResponse GetStatistics() => SendRequest<DefragmenterGetStatisticsResponse>(MethodBase.GetCurrentMethod());
        public DefaultResponse RunWinDefragTrim(TrimDefragmenterArgs args) => SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
    }
}

namespace Dalrotia.Optimizer.Core.Client.Services
{
    /// <summary>Polls the host until the exclusion list is loaded, then raises OnFinished.</summary>
    public class ExclusionListService : ClientBaseService, IExclusionListServiceClient
    {
        protected override Type HostServiceType => typeof(IExclusionListServiceHost);

        public event OnGetListFinished OnFinished;

        public ExclusionListResponse GetList(GetExclusionListRequest request)
        {
            // The host's first answer is returned at once; when it is complete (Processing false)
            // no task starts and OnFinished is never raised, so callers must read the return value
            // as well as listen for the event.
            var response = SendRequest<ExclusionListResponse>(request, MethodBase.GetCurrentMethod());
            if (response.Processing)
            {
                TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
                {
                    // The poller shares the local response with the method, asks GetLoadedList
                    // once a second, and stops when an answer is null or no longer Processing;
                    // OnFinished then receives that last answer, which can be null.
                    while (response != null && response.Processing)
                    {
                        // Sleeping before each poll keeps the first GetLoadedList a full second
                        // after the initial request, so the host is asked at most once per second.
                        Thread.Sleep(1000);
                        response = GetLoadedList(request);
                    }
                    OnFinished?.Invoke(response);
                });
            }
            return response;
        }

        public ExclusionListResponse GetLoadedList(GetExclusionListRequest request) => SendRequest<ExclusionListResponse>(request, MethodBase.GetCurrentMethod());
        public ExclusionListResponse SetList(SetExclusionListRequest request) => SendRequest<ExclusionListResponse>(request, MethodBase.GetCurrentMethod());
        public ExclusionListResponse DeleteRange(SetExclusionListRequest request) => SendRequest<ExclusionListResponse>(request, MethodBase.GetCurrentMethod());
    }

    /// <summary>Gives the thread pool enough threads at once for the proxies' pollers.</summary>
    public static class ThreadPoolAdjuster
    {
        /// <summary>
        /// Raising the pool's minimum lets it start that many worker threads on demand without its
        /// gradual injection delay, which matters when several pollers sleep on pool threads at
        /// once.
        /// </summary>
        public static void UpdateThreadPoolSize()
        {
            ThreadPool.GetMinThreads(out var worker, out var io);
            // Example: on 8 logical processors the worker minimum becomes at least 32; a higher
            // existing minimum is kept, and the I/O minimum is passed back unchanged.
            ThreadPool.SetMinThreads(Math.Max(worker, Environment.ProcessorCount * 4), io);
        }
    }
}
