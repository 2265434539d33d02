/*
 * Raises UpdateAvailable carrying the URI of an available update.
 */
using Dalrotia.OE.WinCore.Interface;
using System;

namespace Dalrotia.OE.ServiceHost
{
    public interface IUpdateAvailibilityNotifier
    {
        event EventHandler<EventArgs<Uri>> UpdateAvailable;
    }
}
