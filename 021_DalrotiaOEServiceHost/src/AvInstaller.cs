/*
 * Prepares and wraps a silent antivirus setup run. It decides whether the run may be skipped,
 * grants the logged-on user extra rights on the Windows temp folder and writes a Setup.inf before
 * the setup process starts. After the run it restores those rights and removes the desktop
 * shortcut. BeforeInstall stores an undo action in resetAccessRightsForFolder that AfterInstall
 * runs, so the two are expected in that order for each setup run. The skip decision asks the
 * antivirus status provider found among the service modules exported by the shared composition
 * container.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Extensions;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    public class AvInstaller : ICustomInstaller
    {
        private readonly Lazy<ILogger> logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        private IProcessController processController;
        /// <summary>
        /// Undo action returned by SetAdvancedAccessRightsForFolder; it is null until BeforeInstall
        /// sets it, and it is run by AfterInstall or by BeforeInstall's failure path.
        /// </summary>
        private Action resetAccessRightsForFolder;

        public AvInstaller()
        {
            // An empty handler is attached so PreInstallConditionCheck can raise the event without
            // a null check.
            PreInstallConditionCheckFinished += (s, e) => { };
        }

        public event EventHandler<EventArgs<bool>> PreInstallConditionCheckFinished;

        /// <summary>
        /// Creates a default ProcessController on first read unless one was assigned before.
        /// </summary>
        internal IProcessController ProcessController
        {
            get
            {
                return processController ?? (processController = new ProcessController());
            }
            set
            {
                processController = value;
            }
        }

        public void OnSkipInstallation()
        {
            AvProductInfo.DeleteDesktopShortCut();
        }

        /// <summary>
        /// Skips only when the product is already installed and an antivirus status provider exists
        /// that refuses installation; with no installed product or no provider the setup runs.
        /// </summary>
        public bool ShouldInstallationBeSkipped()
        {
            if (!AvProductInfo.IsInstalled())
            {
                return false;
            }

            var antivirusServiceStatusProvider = GetAntivirusServiceStatusProvider();
            if (antivirusServiceStatusProvider == null)
            {
                return false;
            }

            return !antivirusServiceStatusProvider.IsInstallationAllowed();
        }

        public void BeforeInstall(IProcess setupInstance, string arguments)
        {
            // Cleared first so that a failure before the rights change does not run the undo
            // action left by an earlier call.
            resetAccessRightsForFolder = null;
            try
            {
                resetAccessRightsForFolder = this.SetAdvancedAccessRightsForFolder(SessionUtils.GetLoggedOnUserSid(), @"C:\Windows\Temp");
                var setupInfFile = CreateAvSetupInf();
                // Caller-supplied arguments take precedence and the default silent command line is
                // used only for null or empty arguments, but the inf file is written in both
                // cases.
                if (string.IsNullOrEmpty(arguments))
                {
                    arguments = $"/S /SETUP2DATE /INF=\"{setupInfFile}\"";
                }

                setupInstance.StartInfo.Arguments = arguments;
            }
            catch (Exception ex)
            {
                // If the rights were already widened when a later step throws, they are restored
                // here; the exception is logged and not rethrown, so the caller gets no failure
                // signal.
                if (resetAccessRightsForFolder != null)
                {
                    resetAccessRightsForFolder();
                }

                logger.Value.Error(ex, "Starting Setup of AntiVirus failed!");
            }
        }

        public void AfterInstall(bool installSucceeded)
        {
            if (resetAccessRightsForFolder != null)
            {
                resetAccessRightsForFolder();
            }

            if (installSucceeded)
            {
                DoInstallationSuccessfulActions();
            }
        }

        private string CreateAvSetupInf()
        {
            // Setup.inf is placed in the product temp directory and the writer is given the key
            // file path in the app-data directory; the path the writer reports is what goes into
            // the /INF argument.
            var ini = new IniFile(OeProductInfo.Instance.MakeFullPathInTempDirectory("Setup.inf"));
            var writer = new AvSetupInfWriter(ini);

            writer.CreateSetupInfFile(OeProductInfo.Instance.MakeFullPathInAppDataDirectory("hbedv.key"));
            return writer.SetupInfFilePath;
        }

        private void DoInstallationSuccessfulActions()
        {
            AvProductInfo.DeleteDesktopShortCut();
        }

        public void PreInstallConditionCheck()
        {
            PreInstallConditionCheckFinished(this, new EventArgs<bool>(true));
        }

        private IServiceStatusProvider GetAntivirusServiceStatusProvider()
        {
            // Before the service host has built the container there are no modules to ask, and the
            // null result makes the caller allow installation.
            if (DiContainer.CompositionContainer == null)
            {
                return null;
            }

            var serviceModules = DiContainer.CompositionContainer.GetExportedValues<IServiceModule>();

            return
                serviceModules.OfType<IServiceStatusProvider>()
                    .FirstOrDefault(serviceStatusProvider => serviceStatusProvider.GetDeviceInfoIdentifier() == "antivirus");
        }

        /// <summary>
        /// Grants the user full control on the folder, inherited by subfolders and files, and
        /// returns an action that removes that grant and puts back the user's first earlier rule,
        /// if any. A null SID changes nothing and returns a no-op.
        /// </summary>
        private Action SetAdvancedAccessRightsForFolder(string currentlyLoggedInUserSid, string folderPath)
        {
            if (currentlyLoggedInUserSid == null)
            {
                return () => { };
            }

            var currentlyLoggedInUser = new SecurityIdentifier(currentlyLoggedInUserSid).Translate(typeof (NTAccount));

            var dirInfo = new DirectoryInfo(folderPath);
            var dirSecurity = dirInfo.GetAccessControl();

            // Only the first matching rule, explicit or inherited, is kept for restoring, and it
            // is rebuilt with the three-argument constructor, so it carries no inheritance flags.
            var initialRuleForCurrentlyLoggedInUser = dirSecurity
                .GetAccessRules(true, true, typeof(NTAccount))
                .Cast<FileSystemAccessRule>()
                .Where(rule => rule.IdentityReference.Equals(currentlyLoggedInUser))
                .Select(rule => new FileSystemAccessRule(currentlyLoggedInUser, rule.FileSystemRights, rule.AccessControlType))
                .FirstOrDefault();

            var intermediatAccessRule = new FileSystemAccessRule(
                                currentlyLoggedInUser.ToString(),
                                FileSystemRights.FullControl,
                                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                                PropagationFlags.None,
                                AccessControlType.Allow);

            dirSecurity.AddAccessRule(intermediatAccessRule);
            dirInfo.SetAccessControl(dirSecurity);

            // The closure reuses the security object read here, so running it writes back that ACL
            // without the temporary rule and overwrites any ACL changes made to the folder in
            // between.
            return () =>
            {
                dirSecurity.RemoveAccessRule(intermediatAccessRule);
                if (initialRuleForCurrentlyLoggedInUser != null)
                {
                    dirSecurity.AddAccessRule(initialRuleForCurrentlyLoggedInUser);
                }

                dirInfo.SetAccessControl(dirSecurity);
            };
        }
    }
}
