/*
 * Exposes the name of the first security app the verifier detected.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Verifiers
{
    public interface IAnotherSecurityAppsVerifier
    {
        string FirstDetectedSecurityAppName { get; }
    }
}
