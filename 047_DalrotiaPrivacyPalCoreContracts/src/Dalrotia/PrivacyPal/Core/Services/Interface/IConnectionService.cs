/*
 * Contract with two calls: create a service from a request, and ping.
 */
namespace Dalrotia.PrivacyPal.Core.Services.Interface
{
    public interface IConnectionService
    {
        ServiceCreateResponse CreateService(ServiceCreateRequest args);

        PingResponse Ping();
    }
}
