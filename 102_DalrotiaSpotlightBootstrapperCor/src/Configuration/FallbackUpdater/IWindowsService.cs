/*
 * Describes one Windows service by name, description and executable path. It can stop the service
 * within a timeout, install it, or delete it, and the bool methods report success.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.FallbackUpdater
{
    using System;

    internal interface IWindowsService
    {
        string Name { get; }

        string Description { get; }

        string ExecutablePath { get; }


        bool EnsureStopped(TimeSpan timeout);

        bool Install();

        void Delete();
    }
}
