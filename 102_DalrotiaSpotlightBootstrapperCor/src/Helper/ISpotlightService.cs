namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    using System;
    using System.ServiceProcess;

    /// <summary>
    /// Checks and controls the Spotlight Windows service, and each Try method returns a bool,
    /// passing version and status back through out parameters.
    /// </summary>
    public interface ISpotlightService
    {
        bool Exists { get; }

        bool TryGetVersion(out Version version);

        bool TryGetStatus(out ServiceControllerStatus status);

        bool TryStart();

        bool TryStop();
    }
}
