/*
 * Binds the shared scanner client behaviour to the host scanner registered under the name
 * "Privacy".
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;

#pragma warning disable 1591

namespace Dalrotia.SystemSpeedup.Core.Client.Services
{
    public class PrivacyScannerService : ScannerServiceBase
    {
        protected override string HostServiceRegistrationName { get { return ("Privacy"); } }

        public PrivacyScannerService() { }
    }
}
