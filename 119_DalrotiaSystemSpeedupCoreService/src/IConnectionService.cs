namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    using Infrastructure.Communication.Interface;

    /// <summary>
    /// Entry point a client uses before any other service exists: it creates services and checks
    /// they respond.
    /// </summary>
    public interface IConnectionService
    {
        //  Used to create a service.
        ServiceCreateResponse CreateService(ServiceCreateRequest args);

        // Used to check whether a service is up and running.
        PingResponse Ping();
    }
}
