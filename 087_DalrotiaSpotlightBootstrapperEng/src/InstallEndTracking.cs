/*
 * Combinable bit flags about install end tracking; None sets no bit.
 */
using System;

namespace Dalrotia.Spotlight.Bootstrapper.Engine
{
    [Flags]
    public enum InstallEndTracking
    {
        None = 0,
        
        Allowed = 1 << 0,
        HadRestartOnFailure = 1 << 1,
    }
}
