/*
 * Checks that every protocol listed in a SecurityProtocolsVerificationInfo is among those the
 * protocol manager returns after trying to enable TLS 1.2 or higher.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper.SecurityProtocols;
using Dalrotia.Spotlight.Bootstrapper.Engine.Verification;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Verifiers
{
  [ExportEx(typeof (IVerifier))]
  internal class InstalledSecurityProtocolsVerifier : IVerifier
  {
    private readonly ISecurityProtocolManager _securityProtocolManager;
    private readonly ILogger _logger = LoggerFactory.GetLogger<InstalledSecurityProtocolsVerifier>();

    public InstalledSecurityProtocolsVerifier(ISecurityProtocolManager securityProtocolManager) => this._securityProtocolManager = securityProtocolManager;

    public bool Supports(IVerificationInfo value) => value is SecurityProtocolsVerificationInfo;

    // Missing from the first commit: the check this verifier is registered for (the required protocols are available).
    public VerificationResult Verify(IVerificationInfo value, System.Collections.Generic.IEnumerable<PackageInfo> packageInfos)
    {
      // The returned sequence is treated as the set of protocols now available; it is copied to a
      // list once, when the Contains delegate is built.
      var available = this._securityProtocolManager.TryEnforceTls12OrHigherSupport();
      // An empty required list passes. Any missing protocol gives
      // SecurityProtocolTlS12NotInstalled, whichever protocol it is.
      if (System.Linq.Enumerable.All(((SecurityProtocolsVerificationInfo) value).RequiredSecurityProtocols, System.Linq.Enumerable.ToList(available).Contains))
        return VerificationResult.Success;
      this._logger.Warn("A required security protocol is not available");
      return VerificationResult.SecurityProtocolTlS12NotInstalled;
    }
  }
}
