// The host sides of the service contracts, which the host registers its services under and
// no first-commit file declares (written from the host's services and their callers).
namespace Dalrotia.Optimizer.Core.Services.Interface
{
    /// <summary>
    /// Each Host interface adds no members to its Base contract, so an implementation registered
    /// under the Host name offers exactly the Base's operations.
    /// </summary>
    public interface ISettingsServiceHost : ISettingsServiceBase { }
    public interface IStatisticsServiceHost : IStatisticsServiceBase { }
    public interface IScannerServiceHost : IScannerServiceBase { }
    public interface IRepairServiceHost : IRepairServiceBase { }
    public interface IBootScanServiceHost : IBootScanServiceBase { }
    public interface IBootProtectServiceHost : IBootProtectServiceBase { }
    public interface IBootWatchServiceHost : IBootWatchServiceBase { }
    public interface ISystemRestoreServiceHost : ISystemRestoreServiceBase { }
    public interface ISmartStatusServiceHost : ISmartStatusServiceBase { }
    public interface INetworkTrafficServiceHost : INetworkTrafficServiceBase { }
    public interface IManualProductUpdateServiceHost : IManualProductUpdateServiceBase { }
    public interface IFileShredderServiceHost : IFileShredderServiceBase { }
    public interface IDiskOptimizerServiceHost : IDiskOptimizerServiceBase { }
    public interface IDiskExplorerServiceHost : IDiskExplorerServiceBase { }
    /// <summary>
    /// This is the only one that joins two contracts: the defragmenter host also carries
    /// IDefragmenterServiceEvents alongside its base operations.
    /// </summary>
    public interface IDefragmenterServiceHost : IDefragmenterServiceBase, IDefragmenterServiceEvents { }
    public interface IErrorReportServiceHost : IErrorReportServiceBase { }
    public interface IUtilsServiceHost : IUtilsServiceBase { }
    public interface IExclusionListServiceHost : IExclusionListServiceBase { }
    public interface IDesktopCleanerServiceHost : IDesktopCleanerServiceBase { }
    public interface ICpuUsageServiceHost : ICpuUsageServiceBase { }
    /// <summary>
    /// The master scanner and cleaner share the generic IMasterService and differ only in its type
    /// arguments; here they are the start-scan arguments and the scanner statistics.
    /// </summary>
    public interface IMasterScannerServiceHost : IMasterService<MasterServiceStartScanArgs, MasterScannerStatistics> { }
    /// <summary>
    /// Here the type arguments are the start-clean arguments and the cleaner statistics, which
    /// decide what this host's start call takes and what its statistics return.
    /// </summary>
    public interface IMasterCleanerServiceHost : IMasterService<MasterServiceStartCleanArgs, MasterCleanerStatistics> { }
}
