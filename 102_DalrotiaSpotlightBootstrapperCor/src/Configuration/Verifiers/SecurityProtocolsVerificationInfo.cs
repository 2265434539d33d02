/*
 * Lists the protocols the security-protocol check requires. The params array lets callers pass
 * them inline, and passing none gives an empty array that the check accepts.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper.SecurityProtocols;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Verifiers
{
  internal class SecurityProtocolsVerificationInfo : IVerificationInfo
  {
    public SecurityProtocolsVerificationInfo(params SecurityProtocol[] requiredSecurityProtocols) => this.RequiredSecurityProtocols = requiredSecurityProtocols;

    public SecurityProtocol[] RequiredSecurityProtocols { get; }
  }
}
