namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    using Infrastructure.Communication.Interface;

    // This interface encapsulates all the functionality exported from the pipe for file shredder.
    // The underlying implementation is contained within the host. 
    // This interface shall not be visible for the UI.
    public interface IFileShredderServiceCommunication : IFileShredderServiceBase
    {
        //   Queries status for all the items from service.
        ShredderResponse GetStatus();
    }
}
