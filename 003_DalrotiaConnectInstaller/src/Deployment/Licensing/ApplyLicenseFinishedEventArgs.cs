/*
 * Carries the outcome of applying a license to event handlers, and stores ErrorInfo as given.
 */
using System;

namespace Dalrotia.Connect.Installer.Deployment.Licensing
{
    public class ApplyLicenseFinishedEventArgs : EventArgs
    {
        public ErrorInfo ErrorInfo { get; }

        public ApplyLicenseFinishedEventArgs(ErrorInfo errorInfo)
        {
            ErrorInfo = errorInfo;
        }
    }
}
