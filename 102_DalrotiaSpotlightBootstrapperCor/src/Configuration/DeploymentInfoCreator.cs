/*
 * Assembles the bootstrapper's deployment plan: one DeploymentInfo that lists nine packages (seven
 * applications and two browser extensions) and one operating system verifier. Each package comes
 * from its own private factory method, which sets how the package is detected, where it is
 * downloaded from, which switches launch its installer and how its exit codes are read. Installer
 * switches, one download folder and the launcher address are filled in per call from two injected
 * sources. The current culture supplies the language codes, and the setup file name info supplies
 * language, bundle, tracking, token and download source values. The helper properties re-read
 * their provider on every access and cache nothing; the file-name-based ones fall back to an empty
 * string when a value is absent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Core.Translation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using DryIocAttributes;
using Microsoft.Win32;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration
{
    /// <summary>
    /// ExportEx registers this class with DryIoc under IDeploymentInfoCreator, so consumers resolve
    /// it through the interface and the container supplies the three constructor dependencies.
    /// </summary>
    [ExportEx(typeof(IDeploymentInfoCreator))]
    public class DeploymentInfoCreator : IDeploymentInfoCreator
    {
        /// <summary>
        /// Source of the UI culture, read afresh each time TwoLetterLanguage or FourLetterLanguage
        /// is evaluated.
        /// </summary>
        private readonly ICurrentCultureProvider _currentCultureProvider;
        /// <summary>
        /// Holds the values parsed from the setup file name; SetupFileNameInfo may be null, and
        /// every reader in this class absorbs that with null-conditional access and an empty-string
        /// fallback.
        /// </summary>
        private readonly ISetupFileNameInfoProvider _setupFileNameInfoProvider;
        /// <summary>
        /// Supplies the .NET download, the only download in this class that is not built from an
        /// address written here.
        /// </summary>
        private readonly IDotNetDownloadInfoProvider _dotNetDownloadInfoProvider;

        /// <summary>
        /// The arguments are stored without null checks, so a null dependency would surface only
        /// when CreateDeploymentInfo first uses it.
        /// </summary>
        public DeploymentInfoCreator(
            ICurrentCultureProvider currentCultureProvider, ISetupFileNameInfoProvider setupFileNameInfoProvider,
            IDotNetDownloadInfoProvider dotNetDownloadInfoProvider)
        {
            _currentCultureProvider = currentCultureProvider;
            _setupFileNameInfoProvider = setupFileNameInfoProvider;
            _dotNetDownloadInfoProvider = dotNetDownloadInfoProvider;
        }

        /// <summary>
        /// Lowercased two-letter ISO language code of the current culture, for example "de" for
        /// de-DE, used by the Spotlight and Speedup switches. For the invariant culture this yields
        /// "iv", and ToLower applies the current culture's casing rules.
        /// </summary>
        private string TwoLetterLanguage => this._currentCultureProvider.GetCultureInfo().TwoLetterISOLanguageName.ToLower();

        /// <summary>
        /// Lowercased full culture name including region, for example "en-us", used by the VPN
        /// switches and the antivirus address. For the invariant culture Name is empty, which the
        /// VPN arguments test for.
        /// </summary>
        private string FourLetterLanguage => this._currentCultureProvider.GetCultureInfo().Name.ToLower();

        // the name of the language in the installer filename
        private string FilenameLanguage => _setupFileNameInfoProvider.SetupFileNameInfo?.Language?.ToLower() ?? string.Empty;

        /// <summary>
        /// Passed through with its case unchanged, unlike FilenameLanguage; it is empty when there
        /// is no setup file name info or no bundle id.
        /// </summary>
        private string BundleId => _setupFileNameInfoProvider.SetupFileNameInfo?.BundleId ?? string.Empty;

        /// <summary>
        /// Reads DownloadSource.Source, while GenerateConnectDownloadUri reads
        /// RegulatedDownloadSource from the same object.
        /// </summary>
        private string DownloadSource => _setupFileNameInfoProvider.SetupFileNameInfo?.DownloadSource?.Source ?? string.Empty;

        /// <summary>
        /// Builds a new object graph on every call, so a change in culture or file name info
        /// between calls shows up in the next result. The nine factory results go into the list in
        /// the order written, with dotnet first and safeshopping last.
        /// </summary>
        public DeploymentInfo CreateDeploymentInfo()
        {
            return new DeploymentInfo
            {
                PackageInfos = new List<PackageInfo>
                {
                    CreateDotNetPackageInfo(),
                    CreateConnectPackageInfo(),
                    CreateSpeedupPackageInfo(),
                    CreatePhantomVpnPackageInfo(),
                    CreateSoftwareUpdaterPackageInfo(),
                    CreateAntivirusPackageInfo(),
                    CreateSpotlightPackageInfo(),
                    CreatePasswordManagerPackageInfo(),
                    CreateSafeShoppingPackageInfo()
                },
                VerificationInfo = new VerificationInfo
                {
                    Verifiers = new List<VerifierInfo>
                    {
                        new VerifierInfo
                        {
                            // Name and Value are plain strings that are passed on as written and
                            // not parsed here.
                            Name = "OsVerifier",
                            Value = "6.1.7601"
                        }
                    }
                },
            };
        }

        /// <summary>
        /// Describes a browser extension rather than an application: it sets no download or install
        /// info, only the extension id and a Chrome extension detection.
        /// </summary>
        private PackageInfo CreatePasswordManagerPackageInfo()
        {
            // The same id appears as ExtensionId and in the detection info, so both must change
            // together, or detection would look for a different extension than the one deployed.
            return new ExtensionPackageInfo
            {
                PackageId = "passwordmanager",
                ExtensionId = "caljgklbbfbcjjanaijlacgncafpegll",
                DetectionInfo = new ChromeBrowserExtensionDetectionInfo("caljgklbbfbcjjanaijlacgncafpegll"),
                WhenInstalled = DeployAction.Skip
            };
        }

        /// <summary>
        /// Has the same shape as the password manager entry with its own extension id, which is
        /// again repeated identically in both places.
        /// </summary>
        private PackageInfo CreateSafeShoppingPackageInfo()
        {
            return new ExtensionPackageInfo
            {
                PackageId = "safeshopping",
                ExtensionId = "ccbpbkebodcjkknkfkpmfeciinhidaeh",
                DetectionInfo = new ChromeBrowserExtensionDetectionInfo("ccbpbkebodcjkknkfkpmfeciinhidaeh"),
                WhenInstalled = DeployAction.Skip
            };
        }

        /// <summary>
        /// The launcher is the only package set to DeployAction.Update when it is detected; every
        /// other package uses Skip. Detection inspects the InstallLocation value of uninstall
        /// entries under HKLM.
        /// </summary>
        private PackageInfo CreateConnectPackageInfo()
        {
            // The pattern requires the location to end in \Dalrotia\Launcher\ including the
            // trailing backslash, with anything before it, so a location without that final
            // backslash does not match. With FilenameLanguage "fr" the switches end
            // "DEFAULT_UI=spotlight LANGUAGE=fr"; with no language they end in the space after
            // "spotlight". Exit codes 0, 1641 and 3010 count as success, and the last two set
            // restartRequired.
            var connectPackageInfo = new ApplicationPackageInfo
            {
                PackageId = "connect",
                DetectionInfo = new UninstallKeyDetectionInfo(RegistryHive.LocalMachine, "InstallLocation",
                    new Regex(@".*\\Dalrotia\\Launcher\\$")),
                WhenInstalled = DeployAction.Update,
                DownloadInfo = new DownloadInfo(GenerateConnectDownloadUri(), 6168576),
                InstallInfo = new InstallInfo
                {
                    Arguments =
                        "/install /quiet /norestart NOAFTERINSTALLPAGE=1 DEFAULT_UI=spotlight " +
                        (FilenameLanguage == string.Empty ? string.Empty : "LANGUAGE=" + FilenameLanguage),
                    AverageInstallTime = TimeSpan.FromSeconds(60),
                    ExitCodes = new Dictionary<int, ExitCodeDescription>
                    {
                        {0, new ExitCodeDescription(InstallationOutcome.Success)},
                        {
                            1641,
                            new ExitCodeDescription(InstallationOutcome.Success, restartRequired: true)
                        },
                        {3010, new ExitCodeDescription(InstallationOutcome.Success, restartRequired: true)}
                    },
                    InstallerType = InstallerType.Native
                }
            };
            return connectPackageInfo;
        }

        /// <summary>
        /// Detection is built from version 4.6.2, and the package is skipped when detected. Unlike
        /// the other applications, its download info comes from the injected provider, and its
        /// install info carries a signature check.
        /// </summary>
        private PackageInfo CreateDotNetPackageInfo()
        {
            var dotNetPackageInfo = new ApplicationPackageInfo
            {
                PackageId = "dotnet",
                DetectionInfo = new DotNetDetectionInfo(new Version(4, 6, 2)),
                WhenInstalled = DeployAction.Skip
            };

            // This is assigned after the initializer because it calls into the provider; whatever
            // the provider returns is stored unchanged.
            dotNetPackageInfo.DownloadInfo = _dotNetDownloadInfoProvider.GetDownloadInfo();

            // Exit codes 0, 1641 and 3010 are success, the latter two with restartRequired; 1602,
            // 1603 and 5100 are fatal. ForThirdParty receives an array of four hex strings, and
            // each entry is a single string joined from its literal fragments with +.
            dotNetPackageInfo.InstallInfo = new InstallInfo
            {
                Arguments = "/q /norestart",
                AverageInstallTime = TimeSpan.FromMinutes(7),
                ExitCodes = new Dictionary<int, ExitCodeDescription>
                {
                    {0, new ExitCodeDescription(InstallationOutcome.Success)},
                    {1602, new ExitCodeDescription(InstallationOutcome.FatalError)},
                    {1603, new ExitCodeDescription(InstallationOutcome.FatalError)},
                    {
                        // restart required
                        1641, new ExitCodeDescription(InstallationOutcome.Success, restartRequired: true)
                    },
                    {
                        // restart required
                        3010, new ExitCodeDescription(InstallationOutcome.Success, restartRequired: true)
                    },
                    {5100, new ExitCodeDescription(InstallationOutcome.FatalError)}
                },
                SignatureCheckInfo = SignatureCheckInfo.ForThirdParty(new[]
                {
                    #region Microsoft certificates
                    // 1. Microsoft Corporation
                    // https://www.microsoft.com/pkiops/certs/Microsoft%20IT%20SSL%20SHA2.crt
                    
                    "3082010A0282010100BAC70F0DB81FE9E871CFC189352F0F53BD928215F0FC1054160E" +
                    "D106DA3D214D59E2C3CB0A6D94B0FEFB85530FC2D560102EE88DCE3AA62502E940982F" +
                    "7BEA94A80EFC98E76FAC0FEE7B474ED3936000E350C7204D5E08130B356E881C1111DC" +
                    "F09344F57EE2A1FF0EF8F0609E9C1E225FF8A5D516952908F2EDF0040EDEE842D9588C" +
                    "8B3CE58B6A943ED588633F31CFA86A38664759E43CC6B9EE5AA5CC8950233472354C0C" +
                    "DBB3A3973E290BFB38B524FD9C08FF89F9C8081A03410B69E2BBFB7599164670AB2574" +
                    "9BB3CBDF1356056651EB31EFF2E0AB186B3C6A9696BA297B97A1555D6AC4DDF4300DF2" +
                    "E26316C1436A859F0D4569CE1180C05BA4F292E70203010001",
                    
                    "3082010A0282010100955AC68669471D341EF155C36675F662541858146727F0A32AC6" +
                    "0348BCE656347F496102EE847866279456212CB5A1ECB7CD3BB1A8B6E41C07666DE53C" +
                    "345328E3D3EFEF5320212F481BF12DAB0387EEEA5A9FE948ABA34E730E5F3BA3ACFB5D" +
                    "91D10DBC3331A7FB7CBB17698A0E7A2956ED2C12E7F2E39DE0C73D7A33C6C0C38F905E" +
                    "EBFBF9F47D5B3449D82A54EB6C1029888540C7DEC3A561E5FB8FA1796837793AF90973" +
                    "EF381C4F86119B1CF1EE3315A4FFEEBCAEAC65C0714375A007F5A4C971E0C5A635F480" +
                    "332EAD9088F897D98AF2891E44B1806ADF904FED4D790E566DA52B36C086139240C1C6" +
                    "13C9203260A3066EE46CA11DDAABB2DDCE8E44910203010001",
                    
                    "3082010A028201010092FC6F36BBE103B928D646D1A261BAA546FB63163E2EF947D2C7" +
                    "ECEDC799B1265175BDDACC0F061411A46C199EC05F4D5489E44D50D88DCDA161A57713" +
                    "9A1CA7ED0D74F7A75679E828F753D2B17A63E0F59497B7ECD947F86C3DF32588B3BC0A" +
                    "C504A78E7C8548761C6146AA19C47A628BC1C235AAFB586FC5630B934930811B7BDF7F" +
                    "7C4FB4476D5F781CAFB6F7961352EFB9D14D39E573DE484E3C14AA970D39CC8B51E15C" +
                    "D13BF08E67EA3060A94D5A9D43BDDB23BAC00FD74B109D9C4DF051A284AAE49CA73DD6" +
                    "A3EF0A1848A8FAB14EA5980E4BBFF014F300C8B048D65BFE38D789112D05BA43024F22" +
                    "009625AD7D356E8468AB20183828FE1CA210B1A50203010001",
                    
                    #endregion
                    
                    #region Thawte certificate
                    // Thawte https://www.thawte.com/roots/thawte_Primary_Root_CA.crt
                    "3082010A0282010100932EDAD8E63E98D91B0F645F4DA8584D143BF77A84FC3C11313AEF" +
                    "89C24A2D41A5485DDD129EEFAB662834D57D2A557B4C4D8AF2C0F1B2D352158BB6B308B8" +
                    "8B500BDD7FFB6A09A0DC6704C4F1DFBC75182040BE782C9956DDEEF52EDD3E42F95A1F30" +
                    "AE01148AB082B551A0E26D65FEF7180A8D306D4D3AA7C5F3362DEE5F2CA09200B11C4CE2" +
                    "CBF7FF24257FD78FC0DD976ECEB217B6C71C44A724CA7E81E6E631B916D95D3ED168EEBE" +
                    "CD48D0862CAEDC0E21C1C08AC3EE1B935913F6C63B8072188853FBABBF303EA077BD5288" +
                    "BF7AD8E8B093ADA11B8CD47EA6105010BEE1C81C64FA872EFBC4476616C0847B36AF5FBA" +
                    "85446C020F2DE0B00E1BA23E250203010001"
                    #endregion
                }),
                InstallerType = InstallerType.Native
            };
            return dotNetPackageInfo;
        }

        /// <summary>
        /// Detection accepts any DisplayName that starts with "Dalrotia" and ends with "Security",
        /// for example "Dalrotia Spotlight Security".
        /// </summary>
        private PackageInfo CreateSpotlightPackageInfo()
        {
            // With TwoLetterLanguage "de" the switches end "/NORESTART /LANGUAGE=de", and the
            // language switch is always appended, even when the value is the invariant culture's
            // "iv". Exit code 0 is the only success; 1 to 7 are fatal, and 8 is also fatal but
            // sets restartRequired.
            var spotlightPackageInfo = new ApplicationPackageInfo
            {
                PackageId = "spotlight",
                DetectionInfo = new UninstallKeyDetectionInfo(RegistryHive.LocalMachine, "DisplayName",
                    new Regex("^Dalrotia.*Security$")),
                WhenInstalled = DeployAction.Skip,
                DownloadInfo =
                    new DownloadInfo(new Uri("https://download.vendor.example/download/spotlight-windows/dalrotia_spotlight_setup.exe"), 7164744),
                InstallInfo = new InstallInfo
                {
                    Arguments =
                        "/LOG /SP /VERYSILENT /SUPPRESSMSGBOXES /NORESTART " +
                        "/LANGUAGE=" + TwoLetterLanguage,
                    AverageInstallTime = TimeSpan.FromSeconds(10),
                    ExitCodes = new Dictionary<int, ExitCodeDescription>
                    {
                        {0, new ExitCodeDescription(InstallationOutcome.Success)},
                        {1, new ExitCodeDescription(InstallationOutcome.FatalError)},
                        {2, new ExitCodeDescription(InstallationOutcome.FatalError)},
                        {3, new ExitCodeDescription(InstallationOutcome.FatalError)},
                        {4, new ExitCodeDescription(InstallationOutcome.FatalError)},
                        {5, new ExitCodeDescription(InstallationOutcome.FatalError)},
                        {6, new ExitCodeDescription(InstallationOutcome.FatalError)},
                        {7, new ExitCodeDescription(InstallationOutcome.FatalError)},
                        {
                            // restart required
                            8, new ExitCodeDescription(InstallationOutcome.FatalError, restartRequired: true)
                        }
                    },
                    InstallerType = InstallerType.Native
                }
            };
            return spotlightPackageInfo;
        }

        /// <summary>
        /// Detection requires the DisplayName to match exactly, because the pattern is anchored at
        /// both ends.
        /// </summary>
        private PackageInfo CreateSpeedupPackageInfo()
        {
            // Every switch is always emitted, so missing values leave a bare "/bundle= " and
            // "/download=". With language "de", bundle "b1" and source "web" the result is
            // "/install /OTC= /EMAIL= /VERYSILENT /SUPPRESSMSGBOXES /LANGUAGE=de /NOSTART
            // /NORESTART /bundle=b1 /download=web". Codes 0, the listed values from 1001 to 1128,
            // and 1641 with restart count as success; 1 to 8 are fatal, 8 with restart. The
            // 1000-range list has gaps, such as 1002 to 1006 and 1010, that are absent from the
            // map.
            var speedupPackageInfo = new ApplicationPackageInfo
            {
                PackageId = "speedup",
                DetectionInfo = new UninstallKeyDetectionInfo(RegistryHive.LocalMachine, "DisplayName",
                    new Regex("^Dalrotia System Speedup$")),
                WhenInstalled = DeployAction.Skip,
                DownloadInfo =
                    new DownloadInfo(new Uri("https://download.vendor.example/download/speedup-windows/quaneto.exe"), 27801088),
                InstallInfo = new InstallInfo
                {
                    Arguments = "/install " +
                                "/OTC= " +
                                "/EMAIL= " +
                                "/VERYSILENT /SUPPRESSMSGBOXES " +
                                "/LANGUAGE=" + TwoLetterLanguage + " /NOSTART /NORESTART " +
                                "/bundle=" + BundleId + " " +
                                "/download=" + DownloadSource,
                    AverageInstallTime = TimeSpan.FromSeconds(40),
                    ExitCodes = new Dictionary<int, ExitCodeDescription>
                    {
                        {0, new ExitCodeDescription(InstallationOutcome.Success)},
                        {1, new ExitCodeDescription(InstallationOutcome.FatalError)},
                        {2, new ExitCodeDescription(InstallationOutcome.FatalError)},
                        {3, new ExitCodeDescription(InstallationOutcome.FatalError)},
                        {4, new ExitCodeDescription(InstallationOutcome.FatalError)},
                        {5, new ExitCodeDescription(InstallationOutcome.FatalError)},
                        {6, new ExitCodeDescription(InstallationOutcome.FatalError)},
                        {7, new ExitCodeDescription(InstallationOutcome.FatalError)},
                        {
                            // restart required
                            8, new ExitCodeDescription(InstallationOutcome.FatalError, restartRequired: true)
                        },
                        {1001, new ExitCodeDescription(InstallationOutcome.Success)},
                        {1007, new ExitCodeDescription(InstallationOutcome.Success)},
                        {1008, new ExitCodeDescription(InstallationOutcome.Success)},
                        {1009, new ExitCodeDescription(InstallationOutcome.Success)},
                        {1011, new ExitCodeDescription(InstallationOutcome.Success)},
                        {1012, new ExitCodeDescription(InstallationOutcome.Success)},
                        {1013, new ExitCodeDescription(InstallationOutcome.Success)},
                        {1014, new ExitCodeDescription(InstallationOutcome.Success)},
                        {1101, new ExitCodeDescription(InstallationOutcome.Success)},
                        {1102, new ExitCodeDescription(InstallationOutcome.Success)},
                        {1103, new ExitCodeDescription(InstallationOutcome.Success)},
                        {1104, new ExitCodeDescription(InstallationOutcome.Success)},
                        {1108, new ExitCodeDescription(InstallationOutcome.Success)},
                        {1109, new ExitCodeDescription(InstallationOutcome.Success)},
                        {1111, new ExitCodeDescription(InstallationOutcome.Success)},
                        {1112, new ExitCodeDescription(InstallationOutcome.Success)},
                        {1113, new ExitCodeDescription(InstallationOutcome.Success)},
                        {1114, new ExitCodeDescription(InstallationOutcome.Success)},
                        {1115, new ExitCodeDescription(InstallationOutcome.Success)},
                        {1116, new ExitCodeDescription(InstallationOutcome.Success)},
                        {1117, new ExitCodeDescription(InstallationOutcome.Success)},
                        {1118, new ExitCodeDescription(InstallationOutcome.Success)},
                        {1119, new ExitCodeDescription(InstallationOutcome.Success)},
                        {1120, new ExitCodeDescription(InstallationOutcome.Success)},
                        {1121, new ExitCodeDescription(InstallationOutcome.Success)},
                        {1122, new ExitCodeDescription(InstallationOutcome.Success)},
                        {1123, new ExitCodeDescription(InstallationOutcome.Success)},
                        {1124, new ExitCodeDescription(InstallationOutcome.Success)},
                        {1125, new ExitCodeDescription(InstallationOutcome.Success)},
                        {1126, new ExitCodeDescription(InstallationOutcome.Success)},
                        {1127, new ExitCodeDescription(InstallationOutcome.Success)},
                        {1128, new ExitCodeDescription(InstallationOutcome.Success)},
                        {
                            // restart required
                            1641, new ExitCodeDescription(InstallationOutcome.Success, restartRequired: true)
                        }
                    },
                    InstallerType = InstallerType.Native
                }
            };
            return speedupPackageInfo;
        }

        /// <summary>
        /// Detection matches any DisplayName that starts with "Dalrotia" and ends with "VPN".
        /// </summary>
        private PackageInfo CreatePhantomVpnPackageInfo()
        {
            // Unlike the Speedup switches, each optional switch is left out when its value is
            // empty, so no bare "=" is produced. Culture en-US with bundle "b1" gives "/S
            // /LANG=en-us /bundle=b1", and the invariant culture with no bundle gives just "/S".
            // Exit codes 0 and 1223 both count as success.
            var phantomVpnPackageInfo = new ApplicationPackageInfo
            {
                PackageId = "vpn",
                DetectionInfo = new UninstallKeyDetectionInfo(RegistryHive.LocalMachine, "DisplayName", new Regex("^Dalrotia.*VPN$")),
                WhenInstalled = DeployAction.Skip,
                DownloadInfo = new DownloadInfo(new Uri("https://download.vendor.example/download/vpn-win/package/VpnInstaller.exe"), 7543928),
                InstallInfo = new InstallInfo
                {
                    Arguments = "/S"
                                + (FourLetterLanguage == string.Empty ? string.Empty : " /LANG=" + FourLetterLanguage)
                                + (BundleId == string.Empty ? string.Empty : " /bundle=" + BundleId),
                    AverageInstallTime = TimeSpan.FromSeconds(15),
                    ExitCodes = new Dictionary<int, ExitCodeDescription>
                    {
                        {0, new ExitCodeDescription(InstallationOutcome.Success)},
                        {1223, new ExitCodeDescription(InstallationOutcome.Success)}
                    },
                    InstallerType = InstallerType.Native
                }
            };
            return phantomVpnPackageInfo;
        }

        /// <summary>
        /// The pattern has no anchors, so any DisplayName that contains "Dalrotia Software
        /// Updater", even with text before or after it, is detected. This is the only package given
        /// InstallerType.Msi.
        /// </summary>
        private PackageInfo CreateSoftwareUpdaterPackageInfo()
        {
            // The arguments are name=value pairs without slashes, and each optional pair is added
            // with a leading space only when its value is non-empty. For example, bundle "b1" with
            // no source gives "channel=release bundle=b1". Exit code 0 is success, and 1618 is
            // mapped to success with restartRequired.
            var softwareUpdaterPackageInfo = new ApplicationPackageInfo
            {
                PackageId = "updater",
                DetectionInfo = new UninstallKeyDetectionInfo(RegistryHive.LocalMachine, "DisplayName", new Regex("Dalrotia Software Updater")),
                WhenInstalled = DeployAction.Skip,
                DownloadInfo = new DownloadInfo(new Uri("https://download.vendor.example/download/DalrotiaSoftwareUpdater/DalrotiaSoftwareUpdater.msi"),  63393792),
                InstallInfo = new InstallInfo
                {
                    Arguments = "channel=release" 
                                + (BundleId == string.Empty ? string.Empty : " bundle=" + BundleId)
                                + (DownloadSource == string.Empty ? string.Empty : " download=" + DownloadSource),
                    AverageInstallTime = TimeSpan.FromSeconds(30),
                    ExitCodes = new Dictionary<int, ExitCodeDescription>
                    {
                        {0, new ExitCodeDescription(InstallationOutcome.Success)},
                        {1618, new ExitCodeDescription(InstallationOutcome.Success, restartRequired: true)}
                    },
                    InstallerType = InstallerType.Msi
                }
            };
            return softwareUpdaterPackageInfo;
        }

        /// <summary>
        /// Detection accepts exactly four DisplayName values: "Dalrotia Free Antivirus", "Dalrotia
        /// Professional Security", "Dalrotia Antivirus" and "Antivirus Pro".
        /// </summary>
        private PackageInfo CreateAntivirusPackageInfo()
        {
            // The culture name appears in both the folder and the file name, so en-US gives an
            // address ending "/win/en-us/dalrotia_antivirus_en-us.exe". The /INF switch points to
            // AntivirusSetup.Inf in the executing assembly's directory and is quoted, so a path
            // with spaces stays one argument. Exit code 0 is not in the map: 1000 is success,
            // 1012, 1042 and 1043 are success with restart, and 1044 is fatal with restart.
            var antivirusPackageInfo = new ApplicationPackageInfo
            {
                PackageId = "antivirus",
                DetectionInfo = new UninstallKeyDetectionInfo(RegistryHive.LocalMachine, "DisplayName",
                    new Regex("^(Dalrotia (Free Antivirus|Professional Security|Antivirus)|Antivirus Pro)$")),
                WhenInstalled = DeployAction.Skip,
                DownloadInfo = new DownloadInfo(new Uri(
                    "https://download.vendor.example/package/antivirus/win/" + FourLetterLanguage + "/dalrotia_antivirus_" +
                    FourLetterLanguage + ".exe"), 207466104),
                InstallInfo = new InstallInfo
                {
                    Arguments = "/S /INF=\"" +
                    Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                        "AntivirusSetup.Inf") +
                    "\" /CONNECTLICENSE",
                    AverageInstallTime = TimeSpan.FromMinutes(2.5),
                    ExitCodes = new Dictionary<int, ExitCodeDescription>
                    {
                        {1000, new ExitCodeDescription(InstallationOutcome.Success)},
                        {1012, new ExitCodeDescription(InstallationOutcome.Success, restartRequired: true)},
                        {1042, new ExitCodeDescription(InstallationOutcome.Success, restartRequired: true)},
                        {1043, new ExitCodeDescription(InstallationOutcome.Success, restartRequired: true)},
                        {1044, new ExitCodeDescription(InstallationOutcome.FatalError, restartRequired: true)}
                    },
                    InstallerType = InstallerType.Native
                }
            };
            return antivirusPackageInfo;
        }
        
        /// <summary>
        /// Builds the launcher download address by filling four placeholders from the setup file
        /// name info. Each missing value becomes an empty string, so the address keeps its
        /// underscores and stays well formed. For example, with language "de" and nothing else
        /// known, the file name comes out as "dalrotia_de______.exe".
        /// </summary>
        private Uri GenerateConnectDownloadUri()
        {
            // Each placeholder is replaced with a plain string Replace, and the double underscore
            // after {LANGUAGE} stays in the address. For example, language "en", tracking "t1", no
            // token and source "web" yield "dalrotia_en__t1__web.exe".
            var uriString = "https://package.vendor.example/download/connect-client-win/package/dalrotia_{LANGUAGE}__{TRACKING}_{TOKEN}_{DOWNLOADSOURCE}.exe";
            
            // Uses the lowercased file name language, so "DE" becomes "de"; the other three values
            // are inserted exactly as provided.
            uriString = uriString.Replace("{LANGUAGE}", FilenameLanguage);
            uriString = uriString.Replace("{TRACKING}", _setupFileNameInfoProvider.SetupFileNameInfo?.TrackingId ?? string.Empty);
            uriString = uriString.Replace("{TOKEN}", _setupFileNameInfoProvider.SetupFileNameInfo?.Token ?? string.Empty);
            // Reads RegulatedDownloadSource, not the Source value that the Speedup and updater
            // switches receive through DownloadSource.
            uriString = uriString.Replace("{DOWNLOADSOURCE}", _setupFileNameInfoProvider.SetupFileNameInfo?.DownloadSource?.RegulatedDownloadSource ?? string.Empty);
            
            // The values are inserted without escaping, so the finished string must still be a
            // valid absolute URI; otherwise the Uri constructor throws UriFormatException, and the
            // exception propagates out of CreateDeploymentInfo.
            return new Uri(uriString);
        }
    }
}
