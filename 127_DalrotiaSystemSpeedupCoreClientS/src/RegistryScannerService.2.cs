namespace Dalrotia.SystemSpeedup.Core.Client.Services
{
    using Dalrotia.SystemSpeedup.Infrastructure.Exception;
    using Dalrotia.SystemSpeedup.Core.Common.Library.Structure;

    /// <summary>
    /// The Registry Scanner service.
    /// </summary>
    internal class RegistryScannerService : ScannerServiceBase
    {
        /// <summary>
        /// Gets the name of service registration name.
        /// </summary>
        public override string ServiceRegistrationName
        {
            // The returned name is the key under which this scanner is registered through the
            // shared base class, so it must stay fixed and distinct from other scanners' names
            // such as "Privacy".
            get { return "Registry"; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistryScannerService"/> class.
        /// </summary>
        public RegistryScannerService()
            : base()
        {
        }
    }
}
