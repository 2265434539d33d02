using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Core.Host.PrivacyProfile;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.Core.Host.Services
{
    /// <summary>
    /// Base class for services.
    /// </summary>
    public class HostBaseService
    {
        /// <summary>
        /// Gets or sets service provided to communicate with client UI.
        /// </summary>
        [Dependency]
        public IHostCommunicationService HostCommunicationService { get; set; }
    }
}
