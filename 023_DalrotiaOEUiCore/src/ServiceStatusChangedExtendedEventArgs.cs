// The event data of IServicesStatus (the tray's ServicesStatus raises it); first commit lacks it.
using System;
using System.Collections.Generic;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.UiCore
{
    /// <summary>A service's new status with what the status message needs: its id, name and install checks.</summary>
    public class ServiceStatusChangedExtendedEventArgs : EventArgs
    {
        public string ServiceIdentifier { get; set; }

        public string ServiceName { get; set; }

        public List<InstallCheck> InstallChecks { get; set; }

        public ServiceModel.Status ServiceStatus { get; set; }
    }
}
