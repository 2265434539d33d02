/*
 * Event args for a successful deploy request, carrying the success payload and the bundle id
 * passed to the constructor; both have public setters, so handlers can change them.
 */
using System;

namespace Dalrotia.OE.WinCore.Interface.Utility
{
    public class DeployRequestSuccessEventArgs : EventArgs
    {
        public DeployRequestSuccessEventArgs(ServiceDeployRequestSuccessPayload serviceDeployRequestSuccessPayload, string bundleId)
        {
            ServiceDeployRequestSuccessPayload = serviceDeployRequestSuccessPayload;
            BundleId = bundleId;
        }

        public ServiceDeployRequestSuccessPayload ServiceDeployRequestSuccessPayload { get; set; }
        public string BundleId { get; set; }
    }
}
