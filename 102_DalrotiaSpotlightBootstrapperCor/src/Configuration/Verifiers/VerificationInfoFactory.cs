/*
 * Builds the fixed list of verification infos handed to the verifiers, in this order: OS version,
 * security protocols, supported country, free space and incompatible security apps.
 */
using System.Collections.Generic;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Verification;
using DryIocAttributes;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper.SecurityProtocols;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Verifiers
{
    [ExportEx(typeof(IVerificationInfoFactory))]
    public class VerificationInfoFactory : IVerificationInfoFactory
    {
        private readonly IEnvironment _environment;

        public VerificationInfoFactory(IEnvironment environment)
        {
            _environment = environment;
        }

        public List<IVerificationInfo> Create()
        {
            // The minimum OS version string depends on whether the environment reports an Arm64
            // operating system. Every other entry is the same on each call, and each call returns
            // a new list.
            return new List<IVerificationInfo>
            {
                new OsVerificationInfo(_environment.IsArm64OperatingSystem ? "10.0.26100" : "6.1.7601"),
                new SecurityProtocolsVerificationInfo(new SecurityProtocol[1]),
                new SupportedCountryVerificationInfo(),
                new FreeSpaceVerificationInfo(3d),
                new IncompatibleSecurityAppVerificationInfo(IncompatibleSecurityAppListProvider.GetSecurityAppList())
            };
        }
    }
}
