/*
 * Carries the list of security apps the verifier should look for; each entry holds a name used for
 * logging and reporting and the detection rule handed to the package detector factory.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using System.Collections.Generic;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Verifiers
{
    public class AnotherSecurityAppVerificationInfo : IVerificationInfo
    {
        public AnotherSecurityAppVerificationInfo(List<SecurityAppDetectionInfo> securityAppDetectionInfos)
        {
            SecurityAppDetectionInfos = securityAppDetectionInfos;
        }

        public List<SecurityAppDetectionInfo> SecurityAppDetectionInfos { get; }

        public class SecurityAppDetectionInfo
        {
            public DetectionInfo DetectionInfo { get; set; }
            public string SecurityAppName { get; set; }
        }
    }
}
