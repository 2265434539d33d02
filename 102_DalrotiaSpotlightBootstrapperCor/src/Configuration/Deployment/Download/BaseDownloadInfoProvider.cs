/*
 * Shared base for download providers whose installer has a variant for systems without SHA-2.
 * Subclasses build their own addresses and append NoSha2Suffix, which asks the injected provider
 * again on every access and is empty when SHA-2 is available.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Download
{
    public abstract class BaseDownloadInfoProvider : IDownloadInfoProvider
    {
        private readonly ISha2AvailabilityProvider _sha2AvailabilityProvider;

        public abstract DownloadInfo GetDownloadInfo(BackendEnvironment environment);

        protected BaseDownloadInfoProvider(ISha2AvailabilityProvider sha2AvailabilityProvider)
        {
            _sha2AvailabilityProvider = sha2AvailabilityProvider;            
        }

        protected bool IsSha2Available => _sha2AvailabilityProvider.IsAvailable();

        protected string NoSha2Suffix => IsSha2Available ? string.Empty : "_no_sha2_support";
    }
}
