/*
 * Declares the contract for a module that can be shut down.
 */
namespace Dalrotia.Optimizer.Core.Client.Services
{
    public interface IClientServicesModule
    {
        void ShutDown();
    }
}
