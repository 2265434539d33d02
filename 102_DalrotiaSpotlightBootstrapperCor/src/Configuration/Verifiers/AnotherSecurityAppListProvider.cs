/*
 * Supplies the fixed list of security apps to detect, each pairing a display name with a
 * registry-based detection rule.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Verifiers
{
    public class AnotherSecurityAppListProvider
    {
        public static List<AnotherSecurityAppVerificationInfo.SecurityAppDetectionInfo> GetSecurityAppList() =>
            new List<AnotherSecurityAppVerificationInfo.SecurityAppDetectionInfo>()
            {
                new AnotherSecurityAppVerificationInfo.SecurityAppDetectionInfo()
                {
                    SecurityAppName = "BullGuard",
                    DetectionInfo = new UninstallKeyDetectionInfo(RegistryHive.LocalMachine, "InstallLocation", new Regex(@".*\\BullGuard Ltd\\BullGuard$"))
                }
            };
    }
}
