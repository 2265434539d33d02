/*
 * Marker with no data that SupportedCountryVerifier recognises by its type.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Verifiers
{
    public class SupportedCountryVerificationInfo : IVerificationInfo
    {
    }
}
