/*
 * Event data holding the result of a license update, the service it concerns and an error code.
 */
using System;

namespace Dalrotia.OE.ServiceHost
{
    public class LicenseUpdateEventArgs : EventArgs
    {
        public LicenseUpdateEventArgs(LicenseUpdateResult licenseUpdateResult, string serviceIdentifier, int errorCode = 0)
        {
            LicenseUpdateResult = licenseUpdateResult;
            ServiceIdentifier = serviceIdentifier;
            // The error code is 0 when the caller leaves it out.
            ErrorCode = errorCode;
        }

        public LicenseUpdateResult LicenseUpdateResult { get; set; }
        public string ServiceIdentifier { get; set; }
        public int ErrorCode { get; set; }
    }
}
