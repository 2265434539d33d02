/*
 * Builds the fixed list of security apps to detect, each found by matching the InstallLocation
 * value of uninstall entries under HKEY_LOCAL_MACHINE against a pattern.
 */
using System.Collections.Generic;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Microsoft.Win32;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Verifiers
{
  public class IncompatibleSecurityAppListProvider
  {
    /// <summary>
    /// Builds a new list on every call, so a caller that changes it does not affect other callers.
    /// </summary>
    public static List<IncompatibleSecurityAppVerificationInfo.SecurityAppDetectionInfo> GetSecurityAppList() => new List<IncompatibleSecurityAppVerificationInfo.SecurityAppDetectionInfo>()
    {
      new IncompatibleSecurityAppVerificationInfo.SecurityAppDetectionInfo()
      {
        // Each \\\\ in the C# string is a regex escape for one backslash, so the path must end in
        // \BullGuard Ltd\BullGuard with no trailing backslash. The second entry requires a
        // trailing backslash.
        SecurityAppName = "BullGuard",
        DetectionInfo = (DetectionInfo) new UninstallKeyDetectionInfo(RegistryHive.LocalMachine, "InstallLocation", new System.Text.RegularExpressions.Regex(".*\\\\BullGuard Ltd\\\\BullGuard$"))
      },
      (IncompatibleSecurityAppVerificationInfo.SecurityAppDetectionInfo) new IncompatibleSecurityAppVerificationInfo.EndpointProtectionDetectionInfo()
      {
        // The negative lookahead skips installs whose parent folder is Dalrotia, so only another
        // vendor's copy counts.
        SecurityAppName = "EndpointProtectionSDK",
        DetectionInfo = (DetectionInfo) new UninstallKeyDetectionInfo(RegistryHive.LocalMachine, "InstallLocation", new System.Text.RegularExpressions.Regex(".*\\\\(?!Dalrotia\\\\)[^\\\\]+\\\\Endpoint Protection SDK\\\\$"))
      }
    };
  }
}
