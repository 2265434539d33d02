/*
 * Checks that the system disk has at least the configured free space, but only in normal run mode;
 * any other run mode passes at once. A lone protectionsdk package replaces the configured minimum
 * with 1.8 GB. A non-positive minimum yields OtherError, and a disk size that can't be read
 * passes. Too little space yields NotEnoughFreeSpace.
 */
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Verification;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Verifiers
{
  [ExportEx(typeof (IVerifier))]
  public class FreeSpaceVerifier : IVerifier
  {
    private readonly IDiskUsageInfoProvider _diskUsageInfoProvider;
    private readonly IRunModeProvider _runModeProvider;
    private readonly ILogger _logger;

    public FreeSpaceVerifier(
      IDiskUsageInfoProvider diskUsageInfoProvider,
      IRunModeProvider runModeProvider,
      ILogger<FreeSpaceVerifier> logger)
    {
      this._diskUsageInfoProvider = diskUsageInfoProvider;
      this._logger = (ILogger) logger;
      this._runModeProvider = runModeProvider;
    }

    public bool Supports(IVerificationInfo value) => value is FreeSpaceVerificationInfo;

    public VerificationResult Verify(IVerificationInfo value, IEnumerable<PackageInfo> packageInfos)
    {
      if (this._runModeProvider.RunMode != RunMode.Normal)
        return VerificationResult.Verified;
      FreeSpaceVerificationInfo spaceVerificationInfo = (FreeSpaceVerificationInfo) value;
      // Reuses the sequence when it is already an array, so it is enumerated at most once here.
      PackageInfo[] packageInfoArray = packageInfos as PackageInfo[] ?? packageInfos.ToArray<PackageInfo>();
      // Applies only when exactly one package is passed and its id equals "protectionsdk" exactly;
      // 1.8 GB is 1,932,735,283.2 bytes. This runs before the zero check, so it also replaces a
      // bad configured value.
      if (packageInfoArray.Length == 1 && packageInfoArray.First<PackageInfo>().PackageId == "protectionsdk")
        spaceVerificationInfo = new FreeSpaceVerificationInfo(1.8);
      if (spaceVerificationInfo.MinFreeSpaceInBytes <= 0.0)
      {
        this._logger.Error("Incorrect verification info provided. MinFreeSpaceInBytes must be greater than zero.");
        return VerificationResult.OtherError;
      }
      long freeSpaceInBytes;
      // When free space can't be read the check passes rather than blocking the install.
      if (!this._diskUsageInfoProvider.TryGetSystemDiskFreeSpace(out freeSpaceInBytes))
        return VerificationResult.Verified;
      if ((double) freeSpaceInBytes < spaceVerificationInfo.MinFreeSpaceInBytes)
      {
        this._logger.Error(string.Format("Free space verification failed: current free space is {0} bytes, ", (object) freeSpaceInBytes) + string.Format("which is lower than {0} bytes required", (object) spaceVerificationInfo.MinFreeSpaceInBytes));
        return VerificationResult.NotEnoughFreeSpace;
      }
      return VerificationResult.Verified;
    }
  }
}
