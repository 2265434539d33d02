/*
 * Contract for a disposable object that starts a recurring update check.
 */
using System;

namespace Dalrotia.OE.ServiceHost
{
    public interface IMixPanelComputerProfileUpdater : IDisposable
    {
        void StartRecurrentUpdateCheck();
    }
}
