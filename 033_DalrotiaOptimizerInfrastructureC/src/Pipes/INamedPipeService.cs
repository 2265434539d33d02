using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.Infrastructure.Communication.Pipes
{
    /// <summary>
    /// Defines members to set or access in all implementations
    /// </summary>
    public interface INamedPipeService
    {
        /// <summary>
        /// Name of the pipe used as communication 
        /// </summary>
        string PipeName { get; set; }
    }
   
    /// <summary>
    /// Defines host side members for host service startup in all implementations
    /// </summary>
    public interface IHostPipeService : INamedPipeService
    {
        /// <summary>
        /// Start host to create pipes and listen for requests
        /// </summary>
        void Start();

        /// <summary>
        /// Stop host to close pipes and listening
        /// </summary>
        void Stop();
    }
}
