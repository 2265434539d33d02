using Dalrotia.SystemSpeedup.Core.Client.Services.Services;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Client.Services
{
    /// <summary>
    /// Interface for the client services module
    /// </summary>
    public interface IClientServicesModule
    {
        /// <summary>
        /// Shuts down the client services module
        /// </summary>
        void ShutDown();
    }

}
