/*
 * Looks for installed security apps that conflict with the protection SDK. It runs only when the
 * packages include protectionsdk and the detection list is non-empty; otherwise it passes. Entries
 * are checked in list order with a detector the factory builds from each DetectionInfo. The first
 * installed one ends the check with IncompatibleSecurityAppFound, and its name is kept in
 * FirstDetectedSecurityAppName for callers to read afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Detection;
using Dalrotia.Spotlight.Bootstrapper.Engine.Verification;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Verifiers
{
  [ExportEx(typeof (IVerifier))]
  [ExportEx(typeof (IIncompatibleSecurityAppVerifier))]
  public class IncompatibleSecurityAppVerifier : IVerifier, IIncompatibleSecurityAppVerifier
  {
    /// <summary>
    /// Starts empty and is written only when an app is found; a later call that finds nothing keeps
    /// the earlier name.
    /// </summary>
    public string FirstDetectedSecurityAppName { get; private set; } = string.Empty;

    private readonly string _protectionSdkPackageId = "protectionsdk";
    private readonly IPackageDetectorFactory _packageDetectorFactory;
    private readonly IEndpointProtectionSdkConfigFile _endpointProtectionSdkConfigFile;
    private readonly ILogger _logger;

    public IncompatibleSecurityAppVerifier(IPackageDetectorFactory packageDetectorFactory, IEndpointProtectionSdkConfigFile endpointProtectionSdkConfigFile, ILogger<IncompatibleSecurityAppVerifier> logger)
    {
      this._packageDetectorFactory = packageDetectorFactory;
      this._endpointProtectionSdkConfigFile = endpointProtectionSdkConfigFile;
      this._logger = (ILogger) logger;
    }

    public bool Supports(IVerificationInfo value) => value is IncompatibleSecurityAppVerificationInfo;

    public VerificationResult Verify(
      IVerificationInfo value,
      IEnumerable<PackageInfo> packageInfos)
    {
      IncompatibleSecurityAppVerificationInfo verificationInfo = (IncompatibleSecurityAppVerificationInfo) value;
      // The package id test uses ordinal, case-sensitive equality.
      if (!verificationInfo.SecurityAppDetectionInfos.Any<IncompatibleSecurityAppVerificationInfo.SecurityAppDetectionInfo>() || !packageInfos.Any<PackageInfo>((Func<PackageInfo, bool>) (packageInfo => packageInfo.PackageId == this._protectionSdkPackageId)))
      {
        this._logger.Info("Detecting incompatible installed security application not required.");
        return VerificationResult.Verified;
      }
      foreach (IncompatibleSecurityAppVerificationInfo.SecurityAppDetectionInfo appDetectionInfo in verificationInfo.SecurityAppDetectionInfos)
      {
        if (this._packageDetectorFactory.Create(appDetectionInfo.DetectionInfo).Detect().IsInstalled)
        {
          // For the endpoint protection entry the name comes from the config file's WscAppName, or
          // "Antivirus" when that can't be read; Match is called only for these assignments and
          // its result is discarded.
          if (appDetectionInfo is IncompatibleSecurityAppVerificationInfo.EndpointProtectionDetectionInfo)
            this._endpointProtectionSdkConfigFile.GetWscAppName().Match<string>((Func<string, string>) (wscAppName => this.FirstDetectedSecurityAppName = wscAppName), (Func<string>) (() => this.FirstDetectedSecurityAppName = "Antivirus"));
          else
            this.FirstDetectedSecurityAppName = appDetectionInfo.SecurityAppName;
          this._logger.Info("Found incompatible security app: " + this.FirstDetectedSecurityAppName);
          return VerificationResult.IncompatibleSecurityAppFound;
        }
      }
      return VerificationResult.Verified;
    }
  }
}
