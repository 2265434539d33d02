/*
 * Internal pairing of a verification result with a RegionInfo.
 */
using System.Globalization;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration
{
    internal interface ICountryInfo
    {
        Dalrotia.Spotlight.Bootstrapper.Engine.Verification.VerificationResult VerificationResult { get; }
        RegionInfo Region { get; }
    }
}
