/*
 * Turns an incoming deploy message into a DeployCommand for the user given by SID. It looks up
 * that user's service model, creates a new per-user deployment directory, and builds one download
 * package and one install package for the service, linked by a shared InstallId. Each application
 * prerequisite that the checker says should be installed then adds another download and install
 * pair in the same directory. An unknown service yields null after a warning, so callers must
 * handle a null command.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Extensions;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost.Deploy
{
  [Export(typeof(IDeployCommandConverter))]
  public class DeployCommandConverter : IDeployCommandConverter
  {
    private readonly IServiceModelListStorage serviceModelListStorage;
    private readonly ICustomInstallerFactory customInstallerFactory;
    private readonly IPrerequisiteChecker prerequisiteChecker;
    private readonly ISecureDirectoryCreator secureDirectoryCreator;
    private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

    [ImportingConstructor]
    public DeployCommandConverter(IServiceModelListStorage serviceModelListStorage, ICustomInstallerFactory customInstallerFactory, IPrerequisiteChecker prerequisiteChecker, ISecureDirectoryCreator secureDirectoryCreator)
    {
      this.serviceModelListStorage = serviceModelListStorage;
      this.customInstallerFactory = customInstallerFactory;
      this.prerequisiteChecker = prerequisiteChecker;
      this.secureDirectoryCreator = secureDirectoryCreator;
    }

    public DeployCommand Convert(ServiceDeployMessage serviceDeployMessage, string userSid)
    {
      // The lookup is per user SID; a null model stops the conversion before any directory is
      // created.
      var serviceModel = serviceModelListStorage.GetServiceModel(userSid, serviceDeployMessage.ServiceIdentifier);
      if (serviceModel == null)
      {
        logger.Value.Warn("Could not deploy " + serviceDeployMessage.ServiceIdentifier + ". Service is not known.");
        return null;
      }

      // The folder name is "deployment" plus a new Guid, so repeated deploys of the same service
      // get separate directories; every package in the command uses this path.
      var deployPath = secureDirectoryCreator.CreateForUser(userSid, "deployment" + Guid.NewGuid());
      // A second Guid, separate from the folder's, pairs the service's download package with its
      // install package.
      var deployGuid = Guid.NewGuid();

      var deployCommand = new DeployCommand
      {
        ServiceIdentifier = serviceDeployMessage.ServiceIdentifier,
        DeployPath = deployPath.FullName,
        DownloadPackages = new List<DownloadPackage>
        {
          new DownloadPackage
         {
           InstallId = deployGuid,
           ServiceIdentifier = serviceDeployMessage.ServiceIdentifier,
           DownloadUri = serviceDeployMessage.Url,
           DownloadPath = deployPath.FullName
         }
        },
        InstallPackages = new List<InstallPackage>
        {
          new InstallPackage
         {
           // Same InstallId as the download above. An empty Parameters string is stored as null,
           // and a missing ProcessStartContext defaults to HiddenBreakAway.
           InstallId = deployGuid,
           ServiceIdentifier = serviceDeployMessage.ServiceIdentifier,
           CommandLineParameters = serviceDeployMessage.Parameters != string.Empty ? serviceDeployMessage.Parameters : null,
           CustomInstaller = customInstallerFactory.Create(serviceModel),
           IsPrerequisite = false,
           ReturnCodeActions = serviceDeployMessage.ReturnCodeActions,
           ServiceInstallerMonitor = ServiceInstallerMonitorFactory.Create(serviceDeployMessage.ServiceIdentifier),
           LicenseKey = serviceDeployMessage.License,
           ProcessStartBehavior = serviceDeployMessage.ProcessStartContext ?? ProcessStartBehavior.HiddenBreakAway,
           PublicKeys = serviceModel.PublicKeys
         }
        }
      };

      // Prerequisites are appended after the service's own packages, so index 0 of both lists is
      // always the service itself.
      AddPrerequisitesToDeployCommand(serviceModel, deployCommand, deployPath.FullName);

      return deployCommand;
    }

    private void AddPrerequisitesToDeployCommand(ServiceModel serviceModel, DeployCommand deployCommand, string deployPath)
    {
      // A model with no prerequisites leaves the command holding only the service pair.
      if (serviceModel.Prerequisites == null)
      {
        return;
      }
      
      foreach (var prerequisiteData in serviceModel.Prerequisites)
      {
        // Only application prerequisites are handled; any other value type, or one the checker
        // reports as not needed, is skipped without a log entry.
        var applicationPrerequisite = prerequisiteData.Value as ApplicationPrerequisiteValueData;
        if ((applicationPrerequisite != null) && prerequisiteChecker.ShouldBeInstalled(prerequisiteData))
        {
          logger.Value.Debug("Added Prerequisite to installation. Type:{0} MinVersion:{1}", prerequisiteData.Type, applicationPrerequisite.MinVersion);
          // Each prerequisite gets its own Guid, so its download and install packages match each
          // other but not the service's.
          var prerequisiteInstallGuid = Guid.NewGuid();
          // The URL's language placeholders are expanded before the Uri is built; text that is not
          // a valid absolute URI makes the Uri constructor throw.
          deployCommand.DownloadPackages.Add(new DownloadPackage
          {
            InstallId = prerequisiteInstallGuid,
            ServiceIdentifier = deployCommand.ServiceIdentifier,
            DownloadUri = new Uri(ReplacePlaceholders(applicationPrerequisite.Install.Url)),
            DownloadPath = deployPath
          });

          // Prerequisite installs use a monitor created for an empty id and a custom installer
          // created from a null model, and set no license or process start behavior.
          deployCommand.InstallPackages.Add(new InstallPackage
          {
            InstallId = prerequisiteInstallGuid,
            CommandLineParameters = applicationPrerequisite.Install.Parameters,
            PublicKeys = applicationPrerequisite.Install.PublicKeys,
            ReturnCodeActions = applicationPrerequisite.Install.ReturnCodeActions,
            ServiceInstallerMonitor = ServiceInstallerMonitorFactory.Create(string.Empty),
            ServiceIdentifier = deployCommand.ServiceIdentifier,
            CustomInstaller = customInstallerFactory.Create(null),
            IsPrerequisite = true,
            PrerequisiteData = prerequisiteData
          });
        }
      }
    }

    /// <summary>
    /// Expands the product culture's language into the text. For example, if GetShortLanguage
    /// returns "de", then "setup_$(TWO_LETTER_LANGUAGE).exe" becomes "setup_de.exe"; text without
    /// placeholders passes through unchanged.
    /// </summary>
    private string ReplacePlaceholders(string parameter)
    {
      var cultureInfo = OeProductInfo.Instance.Culture;
      return parameter.Replace("$(TWO_LETTER_LANGUAGE)", cultureInfo.GetShortLanguage()).
                       Replace("$(ENGLISH_LANGUAGE_NAME)", cultureInfo.GetLanguageInEnglish());
    }
  }
}
