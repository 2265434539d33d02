/*
 * Declares an event that carries extended details of a service status change.
 */
using Dalrotia.OE.WinCore.Interface;
using System;

namespace Dalrotia.OE.UiCore
{
    public interface IServicesStatus
    {
        event EventHandler<ServiceStatusChangedExtendedEventArgs> ServiceStatusChangedExtended;
    }
}
