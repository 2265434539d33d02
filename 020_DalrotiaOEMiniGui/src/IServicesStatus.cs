/*
 * Reports a protection status of NotSet, NotProtected or Protected, and raises an event when that
 * status changes.
 */
using System;

namespace Dalrotia.OE.MiniGui
{
    public interface IServicesStatus
    {
        event EventHandler ProtectionStatusChanged;
        ProtectionStatus ProtectionStatus { get; }
    }
    
    public enum ProtectionStatus
    {
        NotSet,
        NotProtected,
        Protected
    }
}
