/*
 * Binds the shared scanner client behaviour to the host scanner registered as "Junk".
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;

#pragma warning disable 1591

namespace Dalrotia.SystemSpeedup.Core.Client.Services
{
    public class JunkScannerService : ScannerServiceBase
    {
        protected override string HostServiceRegistrationName { get { return ("Junk"); } }

        public JunkScannerService() { }
    }
}
