/*
 * Tries to read the Spotlight version and passes it back through an out parameter.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    using System;

    public interface ISpotlightVersion
    {
        bool TryGetVersion(out Version version);
    }
}
