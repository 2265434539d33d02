namespace Dalrotia.SystemSpeedup.Core.Client.Services
{
    using Dalrotia.SystemSpeedup.Infrastructure.Exception;
    using Dalrotia.SystemSpeedup.Core.Common.Library.Structure;

    /// <summary>
    /// The Privacy Scanner service.
    /// </summary>
    internal class PrivacyScannerService : ScannerServiceBase
    {
        /// <summary>
        /// Gets the name of service registration name.
        /// </summary>
        public override string ServiceRegistrationName
        {
            // This fixed name identifies the privacy scanner when it is registered through the
            // base class, so changing it or reusing "Registry" would break registration lookups.
            get { return "Privacy"; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PrivacyScannerService"/> class.
        /// </summary>
        public PrivacyScannerService()
            : base()
        {
        }

    }
}
