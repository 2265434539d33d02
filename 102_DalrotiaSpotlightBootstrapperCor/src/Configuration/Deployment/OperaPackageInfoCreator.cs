/*
 * Builds the optional Opera package description for the bootstrapper, but only when every injected
 * installation condition reports it is met; otherwise Create returns null. The description tells
 * the engine four things: how to detect an existing Opera through uninstall keys in the machine
 * and user hives, where to download the installer, which arguments and signer key values to use,
 * and to skip the package when Opera is already detected. After a successful install, the callback
 * records the fact through the shared installation info, which makes
 * OperaWasNeverInstalledByDalrotiaCondition fail on later calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Opera;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using DryIocAttributes;
using Microsoft.Win32;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment
{
    /// <summary>
    /// Registered with DryIoc under IPackageInfoCreator, so the container supplies the constructor
    /// arguments.
    /// </summary>
    [ExportEx(typeof(IPackageInfoCreator))]
    public class OperaPackageInfoCreator : IPackageInfoCreator
    {
        private readonly IOperaInstallationInfo _operaInstallationInfo;
        private readonly ISetupFileNameInfoProvider _setupFileNameInfoProvider;
        /// <summary>
        /// The container supplies every exported condition. With the three shown, the package is
        /// created only when the bundle enables Opera, the marker for an earlier install by this
        /// product is absent, and no Opera Software registry key exists. An empty sequence makes
        /// All return true, so the package would then always be created.
        /// </summary>
        private readonly IEnumerable<IOperaInstallationCondition> _conditions;

        public OperaPackageInfoCreator(
            IOperaInstallationInfo operaInstallationInfo,
            ISetupFileNameInfoProvider setupFileNameInfoProvider,
            IEnumerable<IOperaInstallationCondition> conditions)
        {
            _operaInstallationInfo = operaInstallationInfo;
            _setupFileNameInfoProvider = setupFileNameInfoProvider;
            _conditions = conditions;
        }

        public PackageInfo Create(BackendEnvironment environment, RunMode runMode)
        {
            // All stops at the first condition that returns false, so conditions after it are not
            // queried.
            bool allConditionsMet = _conditions.All(c => c.IsMet());

            if (!allConditionsMet)
            {
                return null;
            }

            // Detection looks for uninstall key names matching the first pattern whose DisplayName
            // matches the second. For example, key "Opera 100.0.4815.21" with DisplayName "Opera
            // Stable 100.0.4815.21" satisfies both. The hex strings are handed unchanged to
            // SignatureCheckInfo.ForThirdParty. Optional is set to true.
            var operaPackageInfo = new ApplicationPackageInfo
            {
                PackageId = "opera",
                DetectionInfo =
                    new UninstallKeyDetectionInfo(
                        new List<RegistryHive> { RegistryHive.LocalMachine, RegistryHive.CurrentUser },
                        new Regex("^Opera \\d+.\\d+.\\d+.\\d+$"),
                        new UninstallKeyDetectionInfo.RegistryValueCondition
                        (
                            "DisplayName",
                            new Regex("^Opera (Stable|beta|developer) \\d+.\\d+.\\d+.\\d+$")
                        )),
                WhenInstalled = DeployAction.Skip,
                DownloadInfo = new DownloadInfo(
                    new Uri("https://dl.opera.com/download/get/?partner=dalrotia_2&nothanks=1&opsys=Windows"),
                    55965640,
                    null),
                InstallInfo = new InstallInfo
                {
                    Arguments = GenerateInstallArguments(),
                    AverageDuration = TimeSpan.FromSeconds(30),
                    SignatureCheckInfo = SignatureCheckInfo.ForThirdParty(new[]
                    {
                        "3082010A0282010100BA19CCDB5B0E5777888D4FE135A416404C5B1B934CDF776CF6C299D2FF2BFBEE8E01FE3E8578C214E1C0FEB7C49671EAB24E9AB9721F82B89F0489BC507E8B8A5AA33C9BB89DCA6E66D8B429E9A81A64F244D7BBB06504B1BB51F70F21A7DA208F3AF9FDC1E80C100B391B9086EE0EB19E37A2611AB36F7F0A127B67CA5D61ACC2D9F0DFE763AD3D3D771426D4C980129350C387494D57A4294EA73B2494843B9EA3637E1314CC909C842F0C2C5B5193B4A81873A0043E282756ED7CB9C369953CB74F7D8AD19755F6025F0EDE1952CACD157E9DBFA384CFFF11C03E01DA921211B357DA1969B3B326041850DB30C4111C0531598D26363B05870AB77E4B49D90203010001",
                        "3082010A0282010100A99B93B73630CA63FCAEEC8A2EB8A4357CB78045F56B47F92E94EED690345A6072D2426550AE43009C80B26C0F925AC0AE9DEF7AE8AE7A84013B920A2527E5558F2A2959CA5051919B37314056E9FC03C02C354B9E929C8D37110636156A498A6151BB816FA03D29059A980DAE8CF1451218DFD21E38ACC9BDD8D60BA041C6924F56BCCFF0861F9A9641D318C5A81925A87DE9A2C60A5CEE33FD7E8CDC46A0BD9C64DDCED8F656C6C6DC507251799DCC9F636F6FE2C92D5A7E220970290B48C3864C9388CA21E06B109C9FF5ACCA3F66D31D6F50CA8C769E4E2CF8F43E764410ED10198B549AE6667AE2CBEE08E1766E29D91D085009EC4A2E8FA10281BBDBA30203010001",
                        "3082010A0282010100957A752D6E16BDBB38555BACB3FBD613956ED12818BA4412613BF565069D994BCF577E0959C1033659050B3EA512639C77875B6EC5F4857C265BE2E0FF9BC7FE3D737111FE0704565A422F217D45F27B797C0D38FA4446A592C1125110B372953953BDD6BAE6496CEF186F4AE23E51CDC422F9CA80D0DCCBDDDFB2EA265C1B0D05872B141DF47047421B69A88A4AA9D0168E925C532CDE97FCF2FCE815F3BBCC6C76019D08361143F5E4A439C32EE3CCD179D98EBCFE520DC31B9B071B2C9D2B8470BD6D1BD56C36E33DC6335AD131F154EB2E2AC77FD2AB29CCFCCB3B4E03AEC78BC70C6BC35E463C66706755FF2BA92BC23438B2163EC96392318E430609490203010001"
                    }),
                    InstallerType = InstallerType.Default
                },
                PostInstallAction = installationResult =>
                {
                    // Only a Success outcome records the install; any other outcome leaves the
                    // registry flag as it was.
                    if (installationResult.Outcome == OperationOutcome.Success)
                    {
                        // Setting this to true writes "1" to the common registry and also sets the
                        // WasInstalledByDalrotia marker, which is never cleared.
                        _operaInstallationInfo.HasOperaBeenInstalled = true;
                    }
                },
                Optional = true
            };

            return operaPackageInfo;
        }

        /// <summary>
        /// Runs once per package build while the initializer is evaluated. It dereferences
        /// SetupFileNameInfo.DownloadSource.Experiment directly, so each link in that chain must be
        /// present.
        /// </summary>
        private string GenerateInstallArguments()
        {
            ExperimentInfo experimentInfo = _setupFileNameInfoProvider.SetupFileNameInfo.DownloadSource.Experiment;
            string campaign = string.IsNullOrEmpty(experimentInfo.Id) || string.IsNullOrEmpty(experimentInfo.Group)
                ? string.Empty
                : $",utm.campaign:{experimentInfo.Id}-{experimentInfo.Group}";

            // Only the campaign part varies. With experiment Id "exp7" and Group "B", the quoted
            // --otd value becomes "utm.medium:apb,utm.source:dalrotia,utm.campaign:exp7-B". When
            // either value is empty, the campaign part is left out entirely.
            return $"--silent --allusers=0 --disable-update --otd=\"utm.medium:apb,utm.source:dalrotia{campaign}\" --setdefaultbrowser=0 --launchbrowser=0";
        }
    }
}
