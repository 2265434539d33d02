/*
 * Reads the WSC app name from the SDK config file as a Maybe, which can be empty.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Verifiers
{
    using Dalrotia.Functional;

    public interface IEndpointProtectionSdkConfigFile
    {
        Maybe<string> GetWscAppName();
    }
}
