// The client-side contracts (the UI's view of a host service, implemented by the 025 proxies),
// declared nowhere in the first commit; each is the shared Base contract plus the events the proxies raise.
namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface IScannerServiceClient : IScannerServiceBase, IScannerServiceEvents
    {
        DefaultResponse ScanCanBeStarted(ScannerStartScanArgs args);
    }

    public interface IRepairServiceClient : IRepairServiceBase, IRepairServiceEvents { }

    public interface ISettingsServiceClient : ISettingsServiceBase
    {
        event SettingsValueChangedEventHandler ValueChanged;
    }

    public interface ICleanerItemsServiceClient : ICleanerItemsServiceBase, ICleanerItemsServiceEvents { }

    public interface IDefragmenterServiceClient : IDefragmenterServiceBase, IDefragmenterServiceEvents { }

    public interface IFileShredderServiceClient : IFileShredderServiceBase, IFileShredderServiceEvents { }

    public interface IPowerModeServiceClient : IPowerModeServiceBase, IPowerModeServiceEvents { }

    public interface IBootRestoreServiceClient : IBootRestoreServiceBase { }

    public interface IBootStoreServiceClient : IBootStoreServiceBase { }

    public interface IBootTimeServiceClient : IBootTimeServiceBase { }

    public interface IDesktopCleanerServiceClient : IDesktopCleanerServiceBase { }

    public interface IDiskExplorerServiceClient : IDiskExplorerServiceBase { }

    public interface IErrorReportServiceClient : IErrorReportServiceBase { }

    public interface ILicenseServiceClient : ILicenseServiceBase { }

    public interface IManualProductUpdateServiceClient : IManualProductUpdateServiceBase { }

    public interface IMixpanelServiceClient : IMixpanelServiceBase { }

    public interface ISmartStatusServiceClient : ISmartStatusServiceBase { }

    public interface IStatisticsServiceClient : IStatisticsServiceBase { }

    public interface IMasterScannerServiceClient : IMasterService<MasterServiceStartScanArgs, MasterScannerStatistics> { }

    public interface IMasterCleanerServiceClient : IMasterService<MasterServiceStartCleanArgs, MasterCleanerStatistics> { }
}

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    /// <summary>A paged result source for one category (the cleaner items proxies).</summary>
    public interface ICategoryResultsProvider<T> : IItemsProvider<T> { }

    /// <summary>The host side of the cleaner items proxies (only 025 names it, as the type it asks the host for).</summary>
    public interface ICleanerItemsServiceHost : ICleanerItemsServiceBase { }
}
