/*
 * Describes an optional browser package that is offered only while a registry-backed flag enables
 * it; when the flag is off, Create returns null instead of a package. When the flag is on, the
 * package is looked for in both the machine and the user uninstall keys, downloaded from a fixed
 * partner URI and installed silently. After a successful install, PostInstallAction records that
 * fact through the same helper, so the enable flag and the installed flag both live in
 * IOperaInstallationFlagHelper.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Dalrotia.Spotlight.Bootstrapper.Core.Translation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using DryIocAttributes;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration
{
    /// <summary>
    /// Not derived from BasePackageInfoCreator, so neither culture nor environment reaches the
    /// download URI or the arguments.
    /// </summary>
    [ExportEx(typeof(IPackageInfoCreator))]
    public class OperaPackageInfoCreator : IPackageInfoCreator
    {
        private readonly IOperaInstallationFlagHelper _operaInstallationFlagHelper;

        public OperaPackageInfoCreator(IOperaInstallationFlagHelper operaInstallationFlagHelper)
        {
            _operaInstallationFlagHelper = operaInstallationFlagHelper;
        }

        public int Order
        {
            // Highest value among the creators in this document.
            get { return 10; }
        }

        public PackageInfo Create(BackendEnvironment environment)
        {
            // The flag is read once per Create call, so changing it afterwards only affects later
            // calls. Detection accepts any DisplayName that starts with the prefix, because the
            // pattern is anchored only at the start, and checks both LocalMachine and CurrentUser.
            // Only exit code 0 is listed, as success. The signature check gets two fixed strings.
            return _operaInstallationFlagHelper.IsOperaInstallationEnabled ? new ApplicationPackageInfo
                   {
                       PackageId = "opera",
                       DetectionInfo = new UninstallKeyDetectionInfo(new List<RegistryHive> { RegistryHive.LocalMachine, RegistryHive.CurrentUser }, "DisplayName", new Regex("^Opera")),
                       WhenInstalled = DeployAction.Skip,
                       DownloadInfo = new DownloadInfo(new Uri("https://dl.opera.com/download/get/?partner=dalrotia_2&nothanks=1&opsys=Windows"), 55965640),
                       InstallInfo = new InstallInfo
                                     {
                                         Arguments = "--silent --allusers=0 --disable-update --otd=\"utm.medium:apb,utm.source:dalrotia\" --setdefaultbrowser=0 --launchbrowser=0",
                                         AverageInstallTime = TimeSpan.FromSeconds(30),
                                         ExitCodes = new Dictionary<int, ExitCodeDescription>
                                                     {
                                                         {0, new ExitCodeDescription(InstallationOutcome.Success)},
                                                     },
                                         SignatureCheckInfo = SignatureCheckInfo.ForThirdParty(new[] { "3082010A0282010100BA19CCDB5B0E5777888D4FE135A416404C5B1B934CDF776CF6C299D2FF2BFBEE8E01FE3E8578C214E1C0FEB7C49671EAB24E9AB9721F82B89F0489BC507E8B8A5AA33C9BB89DCA6E66D8B429E9A81A64F244D7BBB06504B1BB51F70F21A7DA208F3AF9FDC1E80C100B391B9086EE0EB19E37A2611AB36F7F0A127B67CA5D61ACC2D9F0DFE763AD3D3D771426D4C980129350C387494D57A4294EA73B2494843B9EA3637E1314CC909C842F0C2C5B5193B4A81873A0043E282756ED7CB9C369953CB74F7D8AD19755F6025F0EDE1952CACD157E9DBFA384CFFF11C03E01DA921211B357DA1969B3B326041850DB30C4111C0531598D26363B05870AB77E4B49D90203010001", "3082010A0282010100A99B93B73630CA63FCAEEC8A2EB8A4357CB78045F56B47F92E94EED690345A6072D2426550AE43009C80B26C0F925AC0AE9DEF7AE8AE7A84013B920A2527E5558F2A2959CA5051919B37314056E9FC03C02C354B9E929C8D37110636156A498A6151BB816FA03D29059A980DAE8CF1451218DFD21E38ACC9BDD8D60BA041C6924F56BCCFF0861F9A9641D318C5A81925A87DE9A2C60A5CEE33FD7E8CDC46A0BD9C64DDCED8F656C6C6DC507251799DCC9F636F6FE2C92D5A7E220970290B48C3864C9388CA21E06B109C9FF5ACCA3F66D31D6F50CA8C769E4E2CF8F43E764410ED10198B549AE6667AE2CBEE08E1766E29D91D085009EC4A2E8FA10281BBDBA30203010001" }),
                                         InstallerType = default(InstallerType)
                                     },
                       PostInstallAction = installationResult =>
                                           {
                                               // Any outcome other than Success leaves the
                                               // installed flag as it was; this action never clears
                                               // it.
                                               if (installationResult.Outcome == InstallationOutcome.Success)
                                               {
                                                   _operaInstallationFlagHelper.HasOperaBeenInstalled = true;
                                               }
                                           }
                   } : null;
        }
    }
}
