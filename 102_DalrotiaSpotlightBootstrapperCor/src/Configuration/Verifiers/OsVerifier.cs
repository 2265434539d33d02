/*
 * Compares the running OS version with the minimum from an OsVerificationInfo. An empty or
 * unparseable minimum counts as a configuration error and yields OtherError. Otherwise only a
 * minimum strictly above the OS version fails, with UnsupportedOs.
 */
using System;
using System.Collections.Generic;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Verification;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Verifiers
{
  [ExportEx(typeof (IVerifier))]
  public class OsVerifier : IVerifier
  {
    private readonly IVersionHelper _versionHelper;
    private readonly ILogger _logger;

    public OsVerifier(IVersionHelper versionHelper, ILogger<OsVerifier> logger)
    {
      this._versionHelper = versionHelper;
      this._logger = (ILogger) logger;
    }

    public bool Supports(IVerificationInfo value) => value is OsVerificationInfo;

    public VerificationResult Verify(IVerificationInfo value, IEnumerable<PackageInfo> packageInfos)
    {
      OsVerificationInfo verificationInfo = (OsVerificationInfo) value;
      if (string.IsNullOrEmpty(verificationInfo.MinOsVersion))
      {
        this._logger.Error("Incorrect verification info provided. Provided argument has an empty MinOsVersion.");
        return VerificationResult.OtherError;
      }
      Version requiredVersion;
      if (!this._versionHelper.TryParse(verificationInfo.MinOsVersion, out requiredVersion))
      {
        this._logger.Error("Incorrect verification info provided. Failed to parse MinOsVersion.");
        return VerificationResult.OtherError;
      }
      Version osVersion = this._versionHelper.GetOsVersion();
      // System.Version compares component by component, and an equal version passes. For example,
      // minimum 10.0 against OS 6.3 fails, while minimum 6.1 against 6.1.7601 passes because an
      // unset build counts as lower.
      if (requiredVersion > osVersion)
      {
        this._logger.Error(string.Format("OS verification failed: current OS version is {0}, which is lower than {1} required", (object) osVersion, (object) requiredVersion));
        return VerificationResult.UnsupportedOs;
      }
      return VerificationResult.Verified;
    }
  }
}
