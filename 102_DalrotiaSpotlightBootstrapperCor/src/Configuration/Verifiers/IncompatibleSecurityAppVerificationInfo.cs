/*
 * Carries the list of security apps to detect for the incompatible-app check; each entry pairs a
 * display name with its detection rules.
 */
using System.Collections.Generic;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Verifiers
{
  public class IncompatibleSecurityAppVerificationInfo : IVerificationInfo
  {
    public IncompatibleSecurityAppVerificationInfo(
      List<IncompatibleSecurityAppVerificationInfo.SecurityAppDetectionInfo> securityAppDetectionInfos)
    {
      this.SecurityAppDetectionInfos = securityAppDetectionInfos;
    }

    public List<IncompatibleSecurityAppVerificationInfo.SecurityAppDetectionInfo> SecurityAppDetectionInfos { get; }

    public class SecurityAppDetectionInfo
    {
      public DetectionInfo DetectionInfo { get; set; }

      public string SecurityAppName { get; set; }
    }

    /// <summary>
    /// Adds no members; the verifier tests for this type so it can take the reported name from the
    /// endpoint protection config file instead of SecurityAppName.
    /// </summary>
    public class EndpointProtectionDetectionInfo : IncompatibleSecurityAppVerificationInfo.SecurityAppDetectionInfo
    {
    }
  }
}
