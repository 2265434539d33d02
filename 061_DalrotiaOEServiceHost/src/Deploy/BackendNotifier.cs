/*
 * Reports deployment progress to the backend over the message broker. Each notification from the
 * deploy pipeline becomes either an SVC.DEPLOY_STATUS request carrying a state string, or, on
 * failure, an SVC.DEPLOY.ERROR response to the original deploy message. Both paths stamp the
 * device id, or an empty string when it is unknown, and send on whatever session the session
 * manager reports as active at call time. The state strings sent are pending, downloading,
 * downloadFailed, installing, installed, sideLoaded, restartRequired and installationFailed.
 * Progress and cancel notifications send nothing, and dispatch exceptions are logged at debug
 * level instead of reaching the caller.
 */
using System;
using System.ComponentModel.Composition;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
using Dalrotia.OE.WinCore.Utility;
using Dalrotia.FileDownloader;

namespace Dalrotia.OE.ServiceHost.Deploy
{
  /// <summary>
  /// Exported to MEF as an IServiceDeployNotifier; the broker and session manager come in through
  /// the importing constructor.
  /// </summary>
  [Export(typeof(IServiceDeployNotifier))]
  public class BackendNotifier : IServiceDeployNotifier, IMessageHandler
  {
    private readonly IMessageBroker messageBroker;
    private readonly ISessionManager sessionManager;
    private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

    [ImportingConstructor]
    public BackendNotifier(IMessageBroker messageBroker, ISessionManager sessionManager)
    {
      this.messageBroker = messageBroker;
      this.sessionManager = sessionManager;
    }

    public void NotifyDeployStarted(ServiceDeployMessage deployMessage)
    {
      SendRequest(deployMessage.ServiceIdentifier, "pending", null, deployMessage.ProductAcronym);
    }

    /// <summary>
    /// Sends only an error response and no status request; the skip reason goes out as the decimal
    /// text of its integer enum value.
    /// </summary>
    public void NotifyDeploySkipped(ServiceDeployMessage deployMessage, DeploymentResult reason)
    {
      SendDeployErrorResponse(deployMessage, ((int)reason).ToString());
    }

    public void NotifyDeployCanceled(string serviceIdentifier)
    {
    }

    public void NotifyDownloadStarted(ServiceDeployMessage deployMessage, TimeSpan downloadProgressUpdateInterval)
    {
      SendRequest(deployMessage.ServiceIdentifier, "downloading", null, deployMessage.ProductAcronym);
    }

    public void NotifyDownloadProgressChanged(ServiceDeployMessage deployMessage, DownloadInfo downloadInfo)
    {
    }

    public void NotifyDownloadCompleted(ServiceDeployMessage deployMessage, DownloadInfo downloadInfo,
      CompletedState completedState, Exception error)
    {
      // Success sends nothing here; any other completed state sends the downloadFailed status
      // first and the error response second.
      if (completedState != CompletedState.Succeeded)
      {
        SendRequest(deployMessage.ServiceIdentifier, "downloadFailed", null, deployMessage.ProductAcronym);

        // With an exception, the code comes from WebExceptionHelper; with none, it falls back to
        // the integer value of DeploymentResult.ConnectivityIssue.
        var errorCode = error != null ? WebExceptionHelper.GetErrorCode(error).ToString() : ((int)DeploymentResult.ConnectivityIssue).ToString();

        SendDeployErrorResponse(deployMessage, errorCode);
      }
    }

    public void NotifyInstallStarted(ServiceDeployMessage deployMessage)
    {
      SendRequest(deployMessage.ServiceIdentifier, "installing", null, deployMessage.ProductAcronym);
    }

    public void NotifyInstallProgressChanged(ServiceDeployMessage deployMessage, int progress)
    {
    }

    public void NotifyInstallCompleted(ServiceDeployMessage deployMessage, DeploymentResult deploymentResult, int exitErrorCode, InstallPackage installPackage)
    {
      // The four listed results count as success and send nothing; every other result sends an
      // error response with its integer value. The status string itself comes from
      // NotifyDeployCompleted.
      switch (deploymentResult)
      {
        case DeploymentResult.Success:
        case DeploymentResult.SideLoaded:
        case DeploymentResult.NeedsRestart:
        case DeploymentResult.AlreadySideLoaded:
          break;
        default:
          SendDeployErrorResponse(deployMessage, ((int)deploymentResult).ToString());
          break;
      }
    }

    public void NotifyDeployCompleted(ServiceDeployMessage deployMessage, DeploymentResult result, int exitcode)
    {
      // ServiceAlreadyInstalled reports installed just like Success, and both send a null error
      // code; the other branches pass the exit code along.
      if(result == DeploymentResult.Success || result == DeploymentResult.ServiceAlreadyInstalled)
      {
        SendRequest(deployMessage.ServiceIdentifier, "installed", null, deployMessage.ProductAcronym);
      }
      else if (result == DeploymentResult.SideLoaded || result == DeploymentResult.AlreadySideLoaded)
      {
        SendRequest(deployMessage.ServiceIdentifier, "sideLoaded", exitcode, deployMessage.ProductAcronym);
      }
      else if (result == DeploymentResult.NeedsRestart)
      {
        SendRequest(deployMessage.ServiceIdentifier, "restartRequired", exitcode, deployMessage.ProductAcronym);
      }
      else
      {
        // Every remaining result reports installationFailed with the exit code.
        SendRequest(deployMessage.ServiceIdentifier, "installationFailed", exitcode, deployMessage.ProductAcronym);
      }
    }

    /// <summary>
    /// Builds an SVC.DEPLOY_STATUS request from the device id, service, state, optional error code,
    /// the fixed "dalrotia" value and the product acronym, and passes this instance as the reply
    /// handler.
    /// </summary>
    private void SendRequest(string serviceIdentifier, string state, int? errorCode, string productAcronym)
    {
      var uid = DeviceInformation.Instance.DeviceId ?? string.Empty;
      var statusMessage = new ServiceDeployStatusMessage(uid, serviceIdentifier, state, errorCode, "dalrotia", productAcronym);
      var request = Message.CreateRequest("SVC.DEPLOY_STATUS", statusMessage);
      try
      {
        // The active session is looked up on each send; an exception thrown by this call is logged
        // and does not reach the notifier's caller.
        messageBroker.DispatchRequestAsync(request, sessionManager.GetActiveSession(), this);
      }
      catch (Exception ex)
      {
        logger.Value.Debug("Could not send {0} due to exception {1}", "SVC.DEPLOY_STATUS", ex);
      }
    }

    private void SendDeployErrorResponse(ServiceDeployMessage serviceDeployMessage, string errorCode)
    {
      // CreateResponse needs the id of the deploy request being answered, so a message without one
      // gets no error response at all.
      if (string.IsNullOrEmpty(serviceDeployMessage.DeployMessageId))
      {
        return;
      }

      var id = DeviceInformation.Instance.DeviceId ?? string.Empty;
      var deployErrorMessageReq = new ServiceDeploymentErrorMessage(serviceDeployMessage.ServiceIdentifier, errorCode,
          serviceDeployMessage.BundleId, id, serviceDeployMessage.ProductAcronym, serviceDeployMessage.UniqueServiceId);

      var response = Message.CreateResponse(serviceDeployMessage.DeployMessageId, "SVC.DEPLOY.ERROR", deployErrorMessageReq);
      try
      {
        messageBroker.DispatchResponseAsync(response, sessionManager.GetActiveSession());
      }
      catch (Exception ex)
      {
        logger.Value.Debug("Could not send {0} due to exception {1}", "SVC.DEPLOY_STATUS", ex);
      }
    }

    /// <summary>
    /// Replies to the status requests are routed here and ignored.
    /// </summary>
    public void HandleMessage(string command, string message, Session session, MessageAcl messageAcl)
    {
    }
  }
}
