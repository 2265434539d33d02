/*
 * Sends deployment telemetry through the shared OeMixpanelEventTracker as start and end events for
 * deploy, download and install, each tagged with the service under "App". End events carry a Type
 * derived from the outcome: download states map through a switch, while deployment results map
 * through a MixPanelDeploymentResultAttribute on the result's enum member. Failed downloads add
 * progress, a DNS check of google.com and the HTTP status code, plus the exception text when the
 * code is -1. Failed installs and deploys add an error description and, for SetupFailed with a
 * non-zero exit code, that code. Progress notifications are not tracked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
using Dalrotia.OE.WinCore.Utility;
using Dalrotia.FileDownloader;

namespace Dalrotia.OE.ServiceHost.Deploy
{
  [Export(typeof(IServiceDeployNotifier))]
  public class MixpanelServiceDeployNotifier : IServiceDeployNotifier
  {
    /// <summary>
    /// Used only for the reachability check on failed downloads.
    /// </summary>
    private readonly IDnsResolver dnsResolver;

    [ImportingConstructor]
    public MixpanelServiceDeployNotifier(IDnsResolver dnsResolver)
    {
      this.dnsResolver = dnsResolver;
    }

    public void NotifyDeployStarted(ServiceDeployMessage deployMessage)
    {
      OeMixpanelEventTracker.Instance.TrackEventAsync("Launcher App Deploy Start", new Dictionary<string, object>{{"App", deployMessage.ServiceIdentifier}});
    }

    public void NotifyDeploySkipped(ServiceDeployMessage deployMessage, DeploymentResult reason)
    {
      // Emits a start event before the Canceled end event, so a skipped deploy is tracked as a
      // start and end pair like a completed one.
      NotifyDeployStarted(deployMessage);
      OeMixpanelEventTracker.Instance.TrackEventAsync("Launcher App Deploy End",
        new Dictionary<string, object>
        {
          {"App", deployMessage.ServiceIdentifier},
          {"Type", MixPanelEndActionEventType.Canceled.ToString()},
          {"Error Reason", EnumUtils<DeploymentResult>.GetDescription(reason)}
        });
    }

    /// <summary>
    /// Cancellation is reported as Aborted, distinct from the Canceled type used for skipped
    /// deploys, and carries no reason.
    /// </summary>
    public void NotifyDeployCanceled(string serviceIdentifier)
    {
      OeMixpanelEventTracker.Instance.TrackEventAsync("Launcher App Deploy End",
        new Dictionary<string, object>
      {
        {"App", serviceIdentifier},
        {"Type", MixPanelEndActionEventType.Aborted.ToString()}
      });
    }

    public void NotifyDownloadStarted(ServiceDeployMessage deployMessage, TimeSpan downloadProgressUpdateInterval)
    {
      OeMixpanelEventTracker.Instance.TrackEventAsync("Launcher App Download Start",
        new Dictionary<string, object>
      {
        {"App", deployMessage.ServiceIdentifier}
      });
    }

    public void NotifyDownloadProgressChanged(ServiceDeployMessage deployMessage, DownloadInfo downloadInfo)
    {
    }

    public void NotifyDownloadCompleted(ServiceDeployMessage deployMessage, DownloadInfo downloadInfo, CompletedState completedState, Exception error)
    {
      var properties = CreateTrackingProperties(deployMessage.ServiceIdentifier, downloadInfo, completedState, error);
      OeMixpanelEventTracker.Instance.TrackEventAsync("Launcher App Download End", properties);
    }

    /// <summary>
    /// Every download end event carries speed and byte counts as strings; progress is added for
    /// Failed and Aborted, and error details only for Failed.
    /// </summary>
    private IDictionary<string, object> CreateTrackingProperties(string serviceIdentifier, DownloadInfo downloadInfo, CompletedState completedState, Exception error)
    {
      var eventType = GetMixPanelEndActionEventType(completedState);
      var trackingProperties = new Dictionary<string, object>
        {
          {"App", serviceIdentifier},
          {"Type", eventType.ToString()},
          {"Download Speed", downloadInfo.DownloadSpeed.ToString()},
          {"Total Bytes Received", downloadInfo.BytesReceived.ToString()},
          {"Total Bytes", downloadInfo.TotalBytesToReceive.ToString()}
        };

      if (eventType == MixPanelEndActionEventType.Failed || eventType == MixPanelEndActionEventType.Aborted)
      {
        trackingProperties.Add("Download Progress", downloadInfo.Progress.ToString());
      }

      if (eventType == MixPanelEndActionEventType.Failed)
      {
        AddDownloadErrorTrackingInformation(trackingProperties, error);
      }

      return trackingProperties;
    }

    /// <summary>
    /// Succeeded maps to Success and Canceled maps to Aborted; any other state counts as Failed.
    /// </summary>
    private MixPanelEndActionEventType GetMixPanelEndActionEventType(CompletedState completedState)
    {
      switch (completedState)
      {
        case CompletedState.Succeeded:
          return MixPanelEndActionEventType.Success;
        case CompletedState.Canceled:
          return MixPanelEndActionEventType.Aborted;
        default:
          return MixPanelEndActionEventType.Failed;
      }
    }

    /// <summary>
    /// The DNS lookup of google.com runs inline before the event is handed to the tracker; its bool
    /// result and the status code are stored as strings.
    /// </summary>
    private void AddDownloadErrorTrackingInformation(Dictionary<string, object> additionalTrackingInformation, Exception error)
    {
      var statusCode = WebExceptionHelper.GetErrorCode(error);
      var googleReachable = dnsResolver.CanBeResolved("google.com");
      additionalTrackingInformation.Add("Google Reachable", googleReachable.ToString());
      additionalTrackingInformation.Add("Http Status Code", statusCode.ToString());

      // The error may be null here, in which case GetErrorMessage adds an empty string.
      if (statusCode == -1)
      {
        additionalTrackingInformation.Add("Error Message", GetErrorMessage(error));
      }
    }

    private string GetErrorMessage(Exception error)
    {
      if (error == null)
      {
        return string.Empty;
      }

      // For a WebException wrapping an IOException this gives "System.Net.WebException: <message>
      // InnerException: System.IO.IOException: <message>"; only one level of inner exception is
      // included.
      var message = error.GetType() + ": " + error.Message;
      if (error.InnerException != null)
      {
        message = message + " InnerException: " + error.InnerException.GetType() + ": " + error.InnerException.Message;
      }

      return message;
    }

    public void NotifyInstallStarted(ServiceDeployMessage deployMessage)
    {
      // Records only whether a license was supplied, as a bool, never the license value.
      OeMixpanelEventTracker.Instance.TrackEventAsync("Launcher App Install Start",
        new Dictionary<string, object>
      {
        {"App", deployMessage.ServiceIdentifier},
        {"License", !string.IsNullOrEmpty(deployMessage.License)}
      });
    }

    public void NotifyInstallProgressChanged(ServiceDeployMessage deployMessage, int progress)
    {
    }

    public void NotifyInstallCompleted(ServiceDeployMessage deployMessage, DeploymentResult deploymentResult, int exitErrorCode, InstallPackage installPackage)
    {
      var eventType = GetEventTypeFromDeploymentResult(deploymentResult);

      // Type is stored as the enum value here, whereas the download events store it as a string.
      var trackingProperties = new Dictionary<string, object>
      {
        {"App", deployMessage.ServiceIdentifier},
        {"Type", eventType}
      };

      if (eventType == MixPanelEndActionEventType.Failed)
      {
        trackingProperties.Add("Error Reason", EnumUtils<DeploymentResult>.GetDescription(deploymentResult));
        // The exit code is added only for SetupFailed with a non-zero code; other failures carry
        // just the description.
        if (deploymentResult == DeploymentResult.SetupFailed && exitErrorCode != 0)
        {
          trackingProperties.Add("Error Code", exitErrorCode.ToString());
        }

        // File name and prerequisite flag are added only when a package is given; Path.GetFileName
        // returns null for a null InstallerPath.
        if(installPackage != null)
        {
          trackingProperties.Add("Installer File Name", Path.GetFileName(installPackage.InstallerPath));
          trackingProperties.Add("Prerequisite", installPackage.IsPrerequisite);
        }
      }
      
      OeMixpanelEventTracker.Instance.TrackEventAsync("Launcher App Install End", trackingProperties);
    }

    /// <summary>
    /// Follows the same failure rules as NotifyInstallCompleted, without package details.
    /// </summary>
    public void NotifyDeployCompleted(ServiceDeployMessage deployMessage, DeploymentResult result, int exitcode)
    {
      var eventType = GetEventTypeFromDeploymentResult(result);

      var trackingProperties = new Dictionary<string, object>
      {
        {"App", deployMessage.ServiceIdentifier},
        {"Type", eventType}
      };

      if (eventType == MixPanelEndActionEventType.Failed)
      {
        trackingProperties.Add("Error Reason", EnumUtils<DeploymentResult>.GetDescription(result));
        if (result == DeploymentResult.SetupFailed && exitcode != 0)
        {
          trackingProperties.Add("Error Code", exitcode.ToString());
        }
      }

      OeMixpanelEventTracker.Instance.TrackEventAsync("Launcher App Deploy End", trackingProperties);
    }

    private MixPanelEndActionEventType GetEventTypeFromDeploymentResult(DeploymentResult deploymentResult)
    {
      // The end-event type comes from the attribute on the result's enum member, so adding a
      // result means attaching that attribute too.
      var mixPanelDeploymentResult = EnumExtensions.GetAttributeOfType<MixPanelDeploymentResultAttribute>(deploymentResult);
      return mixPanelDeploymentResult.EndActionEventType;
    }
  }
}
