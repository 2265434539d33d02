/*
 * Holds the minimum OS version as unparsed text; OsVerifier parses it when the check runs.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Verifiers
{
  public class OsVerificationInfo : IVerificationInfo
  {
    public OsVerificationInfo(string minOsVersion) => this.MinOsVersion = minOsVersion;

    public string MinOsVersion { get; }
  }
}
