// Added: the client-side contracts (the UI's view of a service, implemented by the 127 proxies), declared nowhere in the first commit.
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface ISettingsServiceClient : ISettingsServiceBase
    {
    }

    public interface ILicenseServiceClient : ILicenseServiceBase
    {
    }
}
