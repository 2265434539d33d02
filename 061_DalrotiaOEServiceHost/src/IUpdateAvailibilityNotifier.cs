/*
 * Raises UpdateAvailable with a Uri as its event data.
 */
using System;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public interface IUpdateAvailibilityNotifier
    {
        event EventHandler<EventArgs<Uri>> UpdateAvailable;
    }
}
