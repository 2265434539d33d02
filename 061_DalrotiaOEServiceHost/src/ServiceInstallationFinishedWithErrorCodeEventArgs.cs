/*
 * Carries the single exit code reported when a monitored installation finishes; it is set once, at
 * construction.
 */
using System;

namespace Dalrotia.OE.ServiceHost
{
    public class ServiceInstallationFinishedWithErrorCodeEventArgs : EventArgs
    {
        public int ExitErrorCode { get; private set; }

        public ServiceInstallationFinishedWithErrorCodeEventArgs(int exitErrorCode)
        {
            ExitErrorCode = exitErrorCode;
        }
    }
}
