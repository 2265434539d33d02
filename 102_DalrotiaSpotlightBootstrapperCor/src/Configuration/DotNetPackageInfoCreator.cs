/*
 * Describes the .NET Framework package. Unlike the creators that build a URI through
 * BasePackageInfoCreator, it takes its whole DownloadInfo from an injected
 * IDotNetDownloadInfoProvider, so the environment passed to Create has no effect here. Detection
 * is configured with version 4.6.2. The installer runs with fixed quiet arguments, and a
 * third-party signature check is configured for it.
 */
using System;
using System.Collections.Generic;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration
{
    /// <summary>
    /// Exported to the DryIoc container under IPackageInfoCreator, alongside the other creators in
    /// this document.
    /// </summary>
    [ExportEx(typeof(IPackageInfoCreator))]
    public class DotNetPackageInfoCreator : IPackageInfoCreator
    {
        /// <summary>
        /// Supplies the download location and its details; this creator passes on whatever it
        /// returns unchanged.
        /// </summary>
        private readonly IDotNetDownloadInfoProvider _dotNetDownloadInfoProvider;

        public DotNetPackageInfoCreator(IDotNetDownloadInfoProvider dotNetDownloadInfoProvider)
        {
            _dotNetDownloadInfoProvider = dotNetDownloadInfoProvider;
        }

        public int Order
        {
            // Lowest value among the creators in this document, which use 1, 2, 4, 6, 8 and 10.
            get { return 1; }
        }

        /// <summary>
        /// Builds a new ApplicationPackageInfo on each call, and asks the provider for download
        /// info each time rather than once in the constructor.
        /// </summary>
        public PackageInfo Create(BackendEnvironment environment)
        {
            // Exit code 0 counts as success. Codes 1641 and 3010 also count as success and carry
            // the extra true flag, while 1602, 1603 and 5100 count as failure. The average install
            // time of seven minutes is the longest of the packages in this document. The signature
            // check gets four fixed strings. The antivirus, connect and VPN packages here set no
            // SignatureCheckInfo, and the browser package sets two strings.
            return new ApplicationPackageInfo
            {
                PackageId = "dotnet",
                DetectionInfo = new DotNetDetectionInfo(new Version(4, 6, 2)),
                WhenInstalled = DeployAction.Skip,
                DownloadInfo = _dotNetDownloadInfoProvider.GetDownloadInfo(),
                InstallInfo = new InstallInfo
                              {
                                  Arguments = "/q /norestart",
                                  AverageInstallTime = TimeSpan.FromMinutes(7),
                                  ExitCodes = new Dictionary<int, ExitCodeDescription>
                                              {
                                                  {0, new ExitCodeDescription(InstallationOutcome.Success)},
                                                  {1602, new ExitCodeDescription(InstallationOutcome.Failed)},
                                                  {1603, new ExitCodeDescription(InstallationOutcome.Failed)},
                                                  {1641, new ExitCodeDescription(InstallationOutcome.Success, true)},
                                                  {3010, new ExitCodeDescription(InstallationOutcome.Success, true)},
                                                  {5100, new ExitCodeDescription(InstallationOutcome.Failed)},
                                              },
                                  SignatureCheckInfo = SignatureCheckInfo.ForThirdParty(new[] {
                                                                                "3082010A0282010100BAC70F0DB81FE9E871CFC189352F0F53BD928215F0FC1054160ED106DA3D214D59E2C3CB0A6D94B0FEFB85530FC2D560102EE88DCE3AA62502E940982F7BEA94A80EFC98E76FAC0FEE7B474ED3936000E350C7204D5E08130B356E881C1111DCF09344F57EE2A1FF0EF8F0609E9C1E225FF8A5D516952908F2EDF0040EDEE842D9588C8B3CE58B6A943ED588633F31CFA86A38664759E43CC6B9EE5AA5CC8950233472354C0CDBB3A3973E290BFB38B524FD9C08FF89F9C8081A03410B69E2BBFB7599164670AB25749BB3CBDF1356056651EB31EFF2E0AB186B3C6A9696BA297B97A1555D6AC4DDF4300DF2E26316C1436A859F0D4569CE1180C05BA4F292E70203010001",
                                                                                "3082010A0282010100955AC68669471D341EF155C36675F662541858146727F0A32AC60348BCE656347F496102EE847866279456212CB5A1ECB7CD3BB1A8B6E41C07666DE53C345328E3D3EFEF5320212F481BF12DAB0387EEEA5A9FE948ABA34E730E5F3BA3ACFB5D91D10DBC3331A7FB7CBB17698A0E7A2956ED2C12E7F2E39DE0C73D7A33C6C0C38F905EEBFBF9F47D5B3449D82A54EB6C1029888540C7DEC3A561E5FB8FA1796837793AF90973EF381C4F86119B1CF1EE3315A4FFEEBCAEAC65C0714375A007F5A4C971E0C5A635F480332EAD9088F897D98AF2891E44B1806ADF904FED4D790E566DA52B36C086139240C1C613C9203260A3066EE46CA11DDAABB2DDCE8E44910203010001",
                                                                                "3082010A028201010092FC6F36BBE103B928D646D1A261BAA546FB63163E2EF947D2C7ECEDC799B1265175BDDACC0F061411A46C199EC05F4D5489E44D50D88DCDA161A577139A1CA7ED0D74F7A75679E828F753D2B17A63E0F59497B7ECD947F86C3DF32588B3BC0AC504A78E7C8548761C6146AA19C47A628BC1C235AAFB586FC5630B934930811B7BDF7F7C4FB4476D5F781CAFB6F7961352EFB9D14D39E573DE484E3C14AA970D39CC8B51E15CD13BF08E67EA3060A94D5A9D43BDDB23BAC00FD74B109D9C4DF051A284AAE49CA73DD6A3EF0A1848A8FAB14EA5980E4BBFF014F300C8B048D65BFE38D789112D05BA43024F22009625AD7D356E8468AB20183828FE1CA210B1A50203010001",
                                                                                "3082010A0282010100932EDAD8E63E98D91B0F645F4DA8584D143BF77A84FC3C11313AEF89C24A2D41A5485DDD129EEFAB662834D57D2A557B4C4D8AF2C0F1B2D352158BB6B308B88B500BDD7FFB6A09A0DC6704C4F1DFBC75182040BE782C9956DDEEF52EDD3E42F95A1F30AE01148AB082B551A0E26D65FEF7180A8D306D4D3AA7C5F3362DEE5F2CA09200B11C4CE2CBF7FF24257FD78FC0DD976ECEB217B6C71C44A724CA7E81E6E631B916D95D3ED168EEBECD48D0862CAEDC0E21C1C08AC3EE1B935913F6C63B8072188853FBABBF303EA077BD5288BF7AD8E8B093ADA11B8CD47EA6105010BEE1C81C64FA872EFBC4476616C0847B36AF5FBA85446C020F2DE0B00E1BA23E250203010001" }),
                                  InstallerType = default(InstallerType)
                              }
            };
        }
    }
}
