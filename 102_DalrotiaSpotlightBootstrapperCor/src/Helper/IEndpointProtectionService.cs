/*
 * Queries the endpoint protection service: whether it exists, whether it is running, its status,
 * and its install path, which is a Maybe and may be empty.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    using Functional;

    public interface IEndpointProtectionService
    {
        bool Exists { get; }

        bool IsRunning();

        ServiceStatus GetStatus();

        Maybe<string> GetInstallPath();
    }
}
