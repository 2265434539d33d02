/*
 * Exposes the name of the first incompatible security app that was detected.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Verifiers
{
    public interface IIncompatibleSecurityAppVerifier
    {
        string FirstDetectedSecurityAppName { get; }
    }
}
