// The client and host sides of the services that the first commit declares only as I*ServiceBase
// (the other sides are missing). Each adds what its one implementation offers beyond the base.
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public interface IUtilsServiceClient : IUtilsServiceBase { }
    public interface IUtilsServiceHost : IUtilsServiceBase { }
    public interface IStatisticsServiceClient : IStatisticsServiceBase { }
    public interface ILicenseServiceClient : ILicenseServiceBase
    {
        DefaultResponse UpdateAmeStatus();
    }
    public interface IFileShredderServiceClient : IFileShredderServiceBase, IFileShredderServiceEvents { }
    public interface IFileShredderServiceHost : IFileShredderServiceBase { }
    public interface IErrorReportServiceClient : IErrorReportServiceBase { }
    public interface IErrorReportServiceHost : IErrorReportServiceBase { }
    public interface IDigitalTracesAppsInfoServiceClient : IDigitalTracesAppsInfoServiceBase { }
    public interface IDigitalTracesAppsInfoServiceHost : IDigitalTracesAppsInfoServiceBase { }
    public interface ICleanerItemsServiceHost : ICleanerItemsServiceBase { }
    public interface IMasterScannerServiceHost : IMasterScannerServiceBase { }
    public interface IMasterCleanerServiceHost : IMasterCleanerServiceBase { }
    public interface IPrivacyProfileServiceHost : IPrivacyProfileServiceBase { }
    public interface IEncryptionToolServiceHost : IEncryptionToolServiceBase { }
    public interface IDefragmenterServiceHost : IDefragmenterServiceBase { }
}
