/*
 * Enqueues license update tasks; completion is reported through the LicenseUpdateFinished event.
 */
using System;

namespace Dalrotia.OE.ServiceHost
{
    public interface ILicenseUpdateQueue
    {
        event EventHandler<LicenseUpdateFinishedEventArgs> LicenseUpdateFinished;

        void EnqueueLicenseUpdate(LicenseUpdateTask licenseUpdateTask);
    }
}
