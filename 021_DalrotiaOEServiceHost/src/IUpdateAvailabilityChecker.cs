/*
 * Contract for a disposable checker that starts recurring update checks or runs one check on
 * demand.
 */
namespace Dalrotia.OE.ServiceHost
{
    using System;

    public interface IUpdateAvailabilityChecker : IDisposable
    {
        void StartRecurrentUpdateCheck();

        bool CheckForUpdate(bool sendEmptyManifestChecksum = false);
    }
}
