// The interface ServiceLocator implements (first commit lacks it).
namespace Dalrotia.Messaging
{
    /// <summary>Gives the pipe URL of a named local service; an empty string when the name is unknown.</summary>
    public interface IServiceLocator
    {
        string GetServiceUrl(string serviceName);
    }
}
