// The client-side contracts (the UI's view of a service, implemented by the 127 proxies), declared nowhere in the first commit.
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Adds no members to ISettingsServiceBase. It gives the client side a type of its own,
    /// separate from the host-side contracts that derive from the same base.
    /// </summary>
    public interface ISettingsServiceClient : ISettingsServiceBase
    {
    }

    /// <summary>
    /// Like the other client interfaces below, this one adds nothing to its Base contract. It
    /// exists only so the client type can be resolved on its own.
    /// </summary>
    public interface ILicenseServiceClient : ILicenseServiceBase
    {
    }

    // the proxies 127's Module registers (added for 127)
    public interface IAarrrEventServiceClient : IAarrrEventServiceBase { }

    public interface IBatteryServiceClient : IBatteryServiceBase { }

    public interface IBootRestoreServiceClient : IBootRestoreServiceBase { }

    public interface IBootStoreServiceClient : IBootStoreServiceBase { }

    public interface IBootTimeServiceClient : IBootTimeServiceBase { }

    public interface IDesktopCleanerServiceClient : IDesktopCleanerServiceBase { }

    public interface IDiskExplorerServiceClient : IDiskExplorerServiceBase { }

    public interface IErrorReportServiceClient : IErrorReportServiceBase { }

    public interface IManualProductUpdateServiceClient : IManualProductUpdateServiceBase { }

    public interface IMixpanelServiceClient : IMixpanelServiceBase { }

    public interface IRestoreServiceClient : IRestoreServiceBase { }

    public interface ISmartStatusServiceClient : ISmartStatusServiceBase { }

    public interface IStatisticsServiceClient : IStatisticsServiceBase { }

    /// <summary>
    /// A client interface that also inherits an Events contract exposes that service's events to
    /// callers. A client built only on the Base contract has the base members and no events.
    /// </summary>
    public interface ICleanerItemsServiceClient : ICleanerItemsServiceBase, ICleanerItemsServiceEvents { }

    public interface IDefragmenterServiceClient : IDefragmenterServiceBase { }

    public interface IFileShredderServiceClient : IFileShredderServiceBase, IFileShredderServiceEvents { }

    public interface IPartitionShredderServiceClient : IPartitionShredderServiceBase, IPartitionShredderServiceEvents { }

    public interface IPowerModeServiceClient : IPowerModeServiceBase, IPowerModeServiceEvents { }

    public interface IRepairServiceClient : IRepairServiceBase, IRepairServiceEvents { }

    public interface IScannerServiceClient : IScannerServiceBase, IScannerServiceEvents { }

    /// <summary>
    /// The master scanner and cleaner have no Base contract of their own. Their client interface is
    /// IMasterService closed over start-args and statistics types, the same closed types the master
    /// host interfaces use.
    /// </summary>
    public interface IMasterScannerServiceClient : IMasterService<MasterServiceStartScanArgs, MasterScannerStatistics> { }

    public interface IMasterCleanerServiceClient : IMasterService<MasterServiceStartCleanArgs, MasterCleanerStatistics> { }

    /// <summary>The tray's boot optimizer proxy (ModuleTray).</summary>
    public interface IBootOptimizerService : IBootOptimizerServiceBase, IBootOptimizerServiceEvents { }
}
