/*
 * Event data describing the outcome of a license update: result, service identifier, the
 * originating task, and an error code.
 */
using System;

namespace Dalrotia.OE.ServiceHost
{
    public class LicenseUpdateFinishedEventArgs : EventArgs
    {
        public LicenseUpdateFinishedEventArgs(LicenseUpdateResult licenseUpdateResult, string serviceIdentifier, LicenseUpdateTask licenseUpdateTask, int errorCode = 0)
        {
            LicenseUpdateResult = licenseUpdateResult;
            ServiceIdentifier = serviceIdentifier;
            LicenseUpdateTask = licenseUpdateTask;
            // ErrorCode defaults to 0 when omitted; only LicenseUpdateTask is fixed after
            // construction.
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Success or Failure
        /// </summary>
        public LicenseUpdateResult LicenseUpdateResult { get; set; }

        public string ServiceIdentifier { get; set; }

        public LicenseUpdateTask LicenseUpdateTask { get; private set; }

        public int ErrorCode { get; set; }
    }
}
