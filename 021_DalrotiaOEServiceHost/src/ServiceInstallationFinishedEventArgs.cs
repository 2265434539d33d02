/*
 * Carries which service model an installation was for and whether it succeeded; both values are
 * set once in the constructor and cannot be changed from outside.
 */
using System;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public class ServiceInstallationFinishedEventArgs : EventArgs
    {
        public ServiceInstallationFinishedEventArgs(ServiceModel serviceModel, bool installationSucceeded)
        {
            ServiceModel = serviceModel;
            InstallationSucceeded = installationSucceeded;
        }

        public ServiceModel ServiceModel { get; private set; }

        public bool InstallationSucceeded { get; private set; }
    }
}
