/*
 * Prepares and finishes an unattended antivirus setup run by the service host. PrepareInstallation
 * must come first: it opens the Windows temp directory to the built-in Users group, writes the
 * license key file into the app data directory, and writes Setup.inf into the temp directory,
 * keeping that file's path. PrepareCommandLineParameters then puts that path and the UI language
 * into either the package's own arguments or a default set, chosen by whether the setup is a
 * webloader. AfterInstall undoes the permission change, and GetAfterInstallServiceStatus maps the
 * deployment outcome to a service status.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Extensions;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    public class AntivirusInstaller : ICustomInstaller
    {
        /// <summary>
        /// Joined to the app data directory in the constructor to form LicenseKeyPath, which is
        /// used both for the key file and inside Setup.inf.
        /// </summary>
        private const string KeyFileName = "hbedv.key";
        private readonly IAntivirusSetupDistinguisher antivirusSetupDistinguisher;
        private readonly IAvLicenseKeyReader avLicenseKeyReader;
        /// <summary>
        /// Set only by CreateAvSetupInf and null until PrepareInstallation has run, so command
        /// lines must be built after that call.
        /// </summary>
        private string setupInfFilePath;

        /// <summary>
        /// Computed once at construction; a Windows directory of C:\Windows gives C:\Windows\temp.
        /// Setup.inf is written here and its ACL is changed.
        /// </summary>
        private readonly string windowsTempDirectory =
            Path.Combine(WindowsInfo.GetWindowsDirectory(), "temp");

        /// <summary>
        /// Starts as a no-op so AfterInstall can always call it. MakeWindowsTempDirectoryAccessible
        /// replaces it with the rule removal once the rules are in place.
        /// </summary>
        private Action afterInstallAction = () => { };

        public AntivirusInstaller(IAntivirusSetupDistinguisher antivirusSetupDistinguisher, IAvLicenseKeyReader avLicenseKeyReader)
        {
            this.antivirusSetupDistinguisher = antivirusSetupDistinguisher;
            this.avLicenseKeyReader = avLicenseKeyReader;
            LicenseKeyPath = OeProductInfo.Instance.MakeFullPathInAppDataDirectory(KeyFileName);
        }

        public string LicenseKeyPath { get; internal set; }

        /// <summary>
        /// Returns false, so the install runs, for a null item or when the antivirus product is not
        /// installed. When the product is installed, it skips if the item has no license key or if
        /// its key equals the installed license read in Base64 form. A different key returns false
        /// so the install runs.
        /// </summary>
        public bool ShouldInstallationBeSkipped(IPackageItem packageItem)
        {
            if (packageItem == null || !AvProductInfo.IsInstalled())
            {
                return false;
            }

            return string.IsNullOrEmpty(packageItem.LicenseKey) || IsTheSameLicense(packageItem.LicenseKey);
        }

        private bool IsTheSameLicense(string license)
        {
            var avLicense = avLicenseKeyReader.GetBase64EncodedLicense();
            return license.Equals(avLicense);
        }

        /// <summary>
        /// Order matters: the temp directory must be writable before Setup.inf is written there,
        /// and Setup.inf refers to LicenseKeyPath. packageItem must be non-null. Always returns
        /// true.
        /// </summary>
        public bool PrepareInstallation(IPackageItem packageItem)
        {
            MakeWindowsTempDirectoryAccessible();
            CreateLicenseKeyFile(packageItem.LicenseKey);
            CreateAvSetupInf();

            return true;
        }

        /// <summary>
        /// Parameters set on the package take priority over the defaults, but their placeholders
        /// are still replaced. An empty string is not null, so it counts as set.
        /// </summary>
        public string PrepareCommandLineParameters(IPackageItem packageItem)
        {
            if (packageItem == null)
            {
                return string.Empty;
            }

            if ((packageItem.CommandLineParameters) != null)
            {
                return ReplacePlaceholders(packageItem.CommandLineParameters);
            }

            return CreateCommandLineArguments(packageItem.InstallFileName);
        }

        /// <summary>
        /// The permission rollback runs whether or not the install succeeded. Only the success path
        /// deletes the desktop shortcut.
        /// </summary>
        public void AfterInstall(bool installSucceeded)
        {
            afterInstallAction();

            if (installSucceeded)
            {
                DoInstallationSuccessfulActions();
            }
        }

        /// <summary>
        /// Restart results map to needsRestart. Succeeded also becomes needsRestart while the
        /// product reports a pending reboot. Every other result is failed, and exitCode is not
        /// read.
        /// </summary>
        public WinCore.Interface.ServiceModel.Status GetAfterInstallServiceStatus(DeploymentResult result, int exitCode)
        {
            switch (result)
            {
                case DeploymentResult.NeedsRestart:
                case DeploymentResult.RestartAndRetry:
                    return WinCore.Interface.ServiceModel.Status.needsRestart;

                case DeploymentResult.Succeeded:
                    if (AvProductInfo.IsRebootPending())
                    {
                        return WinCore.Interface.ServiceModel.Status.needsRestart;
                    }
                    return WinCore.Interface.ServiceModel.Status.ok;

                default:
                    return WinCore.Interface.ServiceModel.Status.failed;
            }
        }

        private string CreateCommandLineArguments(string pathToSetup)
        {
            return antivirusSetupDistinguisher.IsWebloader(pathToSetup) ? GetArgumentsForWebloader() : GetArgumentsForFullPackage();
        }

        private string GetArgumentsForFullPackage()
        {
            var arguments = "/S /SETUP2DATE /INF=\"$(SETUP_INF_FILE_PATH)\"";
            return ReplacePlaceholders(arguments);
        }

        private string GetArgumentsForWebloader()
        {
            var placeholderText = "/NOGUI /LANG=\"$(TWO_LETTER_LANGUAGE)\" /S /SETUP2DATE /INF=$(SETUP_INF_FILE_PATH)";
            return ReplacePlaceholders(placeholderText);
        }

        /// <summary>
        /// Replaces every occurrence of both placeholders. With setupInfFilePath X,
        /// /INF=$(SETUP_INF_FILE_PATH) becomes /INF=X. The language placeholder is filled from the
        /// product culture.
        /// </summary>
        private string ReplacePlaceholders(string commandLine)
        {
            var commandLineWithPathPlaceholder = commandLine.Replace(
                "$(SETUP_INF_FILE_PATH)", setupInfFilePath);
            return commandLineWithPathPlaceholder.Replace(
                "$(TWO_LETTER_LANGUAGE)",
                OeProductInfo.Instance.Culture.GetShortLanguage());
        }

        private void CreateAvSetupInf()
        {
            var iniFile = new IniFile(Path.Combine(windowsTempDirectory, "Setup.inf"));
            var avSetupInfWriter = new AvSetupInfWriter(iniFile);
            avSetupInfWriter.CreateSetupInfFile(LicenseKeyPath);
            setupInfFilePath = avSetupInfWriter.SetupInfFilePath;
        }

        /// <summary>
        /// With no license nothing is written, but CreateAvSetupInf still passes LicenseKeyPath to
        /// the Setup.inf writer.
        /// </summary>
        private void CreateLicenseKeyFile(string license)
        {
            if (string.IsNullOrEmpty(license))
            {
                return;
            }

            var avSetupLicenseKeyWriter = new AvSetupLicenseKeyWriter(LicenseKeyPath);
            avSetupLicenseKeyWriter.CreateLicenseKeyFile(license);
        }

        /// <summary>
        /// Adds the rules and schedules their removal for AfterInstall only after
        /// AddFileSystemAccessRules returns. If adding throws, afterInstallAction stays a no-op.
        /// Both steps run inside Catch.All.
        /// </summary>
        private void MakeWindowsTempDirectoryAccessible()
        {
            Catch.All(() =>
            {
                var fileSystemAccessRulesForEveryone = GetFullAccessForEveryone();
                AddFileSystemAccessRules(windowsTempDirectory, fileSystemAccessRulesForEveryone);
                afterInstallAction = () => Catch.All(() =>
                    {
                        RemoveFileSystemAccessRules(windowsTempDirectory, fileSystemAccessRulesForEveryone);
                    });
            });
        }

        private FileSystemAccessRule[] GetFullAccessForEveryone()
        {
            // The SID used is the built-in Users group.
            var everyone = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
            // Applies to the temp directory itself and to its direct files and subfolders, and
            // NoPropagateInherit stops it from reaching deeper levels. The rights cover reading,
            // writing, deleting and executing, but not changing permissions or ownership.
            var directoryRule = new FileSystemAccessRule(everyone,
                FileSystemRights.ReadData | FileSystemRights.WriteData | FileSystemRights.AppendData
                | FileSystemRights.ReadExtendedAttributes | FileSystemRights.WriteExtendedAttributes
                | FileSystemRights.ExecuteFile | FileSystemRights.ReadAttributes
                | FileSystemRights.WriteAttributes | FileSystemRights.Delete
                | FileSystemRights.ReadPermissions | FileSystemRights.Synchronize,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.NoPropagateInherit,
                AccessControlType.Allow);

            // Same rights, but InheritOnly keeps this rule off the directory itself, and it is
            // inherited by files and subfolders at every depth.
            var fileRule = new FileSystemAccessRule(everyone,
                FileSystemRights.ReadData | FileSystemRights.WriteData | FileSystemRights.AppendData
                | FileSystemRights.ReadExtendedAttributes | FileSystemRights.WriteExtendedAttributes
                | FileSystemRights.ExecuteFile | FileSystemRights.ReadAttributes
                | FileSystemRights.WriteAttributes | FileSystemRights.Delete
                | FileSystemRights.ReadPermissions | FileSystemRights.Synchronize,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.InheritOnly,
                AccessControlType.Allow);

            var fileSystemAccessRulesForEveryone = new[] { directoryRule, fileRule };
            return fileSystemAccessRulesForEveryone;
        }

        private void AddFileSystemAccessRules(string path, System.Collections.Generic.IEnumerable<FileSystemAccessRule> fileSystemAccessRules)
        {
            var dSecurity = Directory.GetAccessControl(path);
            foreach (var fileSystemAccessRule in fileSystemAccessRules)
            {
                dSecurity.AddAccessRule(fileSystemAccessRule);
            }
            Directory.SetAccessControl(path, dSecurity);
        }

        /// <summary>
        /// Gets the same two rule objects that were added. It removes rules that match them in
        /// identity, rights and flags, then writes the ACL back.
        /// </summary>
        private void RemoveFileSystemAccessRules(string path, System.Collections.Generic.IEnumerable<FileSystemAccessRule> fileSystemAccessRules)
        {
            var dSecurity = Directory.GetAccessControl(path);
            foreach (var fileSystemAccessRule in fileSystemAccessRules)
            {
                dSecurity.RemoveAccessRule(fileSystemAccessRule);
            }
            Directory.SetAccessControl(path, dSecurity);
        }

        private void DoInstallationSuccessfulActions()
        {
            AvProductInfo.DeleteDesktopShortCut();
        }
    }
}
