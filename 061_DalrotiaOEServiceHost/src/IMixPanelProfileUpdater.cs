/*
 * Disposable contract exposing StartRecurrentUpdate to begin recurring profile updates.
 */
using System;

namespace Dalrotia.OE.ServiceHost
{
    public interface IMixPanelProfileUpdater : IDisposable
    {
        void StartRecurrentUpdate();
    }
}
