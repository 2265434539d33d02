// The host-side service contracts that the host services implement and Module registers, declared nowhere:
// each is its service's I*ServiceBase contract as the host serves it.

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Each host interface inherits its Base contract unchanged. A host and its client proxy
    /// therefore have the same members but remain distinct types that can be registered separately.
    /// </summary>
    public interface IAarrrEventServiceHost : IAarrrEventServiceBase { }

    public interface IBatteryServiceHost : IBatteryServiceBase { }

    public interface IBootProtectServiceHost : IBootProtectServiceBase { }

    public interface IBootScanServiceHost : IBootScanServiceBase { }

    public interface IBootWatchServiceHost : IBootWatchServiceBase { }

    public interface ICleanerItemsServiceHost : ICleanerItemsServiceBase { }

    public interface ICpuUsageServiceHost : ICpuUsageServiceBase { }

    /// <summary>
    /// This is the only host interface here that also inherits an Events contract. The
    /// cleaner-items, file-shredder, partition-shredder, repair and scanner hosts do not, although
    /// their client interfaces do, so their events cannot be reached through these host types.
    /// </summary>
    public interface IDefragmenterServiceHost : IDefragmenterServiceBase, IDefragmenterServiceEvents { } // the boot optimizer (095 HostBootApplyService) follows OnProgress

    public interface IDesktopCleanerServiceHost : IDesktopCleanerServiceBase { }

    public interface IDiskExplorerServiceHost : IDiskExplorerServiceBase { }

    public interface IDiskOptimizerServiceHost : IDiskOptimizerServiceBase { }

    public interface IDriverListServiceHost : IDriverListServiceBase { }

    public interface IDuplicateFileFinderServiceHost : IDuplicateFileFinderServiceBase { }

    public interface IEmptyFileFinderServiceHost : IEmptyFileFinderServiceBase { }

    public interface IErrorReportServiceHost : IErrorReportServiceBase { }

    public interface IExclusionListServiceHost : IExclusionListServiceBase { }

    public interface IFileSearchServiceHost : IFileSearchServiceBase { }

    public interface IFileShredderServiceHost : IFileShredderServiceBase { }

    public interface ILargeFileFinderServiceHost : ILargeFileFinderServiceBase { }

    public interface ILargeFolderFinderServiceHost : ILargeFolderFinderServiceBase { }

    public interface IManualProductUpdateServiceHost : IManualProductUpdateServiceBase { }

    /// <summary>
    /// These are the same closed generic IMasterService types as the master client interfaces and
    /// add nothing to them. The host and client types differ only by name.
    /// </summary>
    public interface IMasterCleanerServiceHost : IMasterService<MasterServiceStartCleanArgs, MasterCleanerStatistics> { }

    public interface IMasterScannerServiceHost : IMasterService<MasterServiceStartScanArgs, MasterScannerStatistics> { }

    public interface INetworkTrafficServiceHost : INetworkTrafficServiceBase { }

    public interface IPartitionShredderServiceHost : IPartitionShredderServiceBase { }

    public interface IPrivacyBrowserInfoServiceHost : IPrivacyBrowserInfoServiceBase { }

    public interface IRealTimeOptimizerServiceHost : IRealTimeOptimizerServiceBase { }

    public interface IRepairServiceHost : IRepairServiceBase { }

    public interface IScannerServiceHost : IScannerServiceBase { }

    public interface ISmartStatusServiceHost : ISmartStatusServiceBase { }

    public interface IStatisticsServiceHost : IStatisticsServiceBase { }

    /// <summary>
    /// Like the other host interfaces, this contract is empty, so any host-specific behaviour must
    /// come from its Base contract.
    /// </summary>
    public interface ISystemRestoreServiceHost : ISystemRestoreServiceBase { }

    public interface IUninstallerServiceHost : IUninstallerServiceBase { }

    public interface IUtilsServiceHost : IUtilsServiceBase { }
}
