/*
 * Writes each deploy, download and installation milestone to the class logger as one info-level
 * line. Each notifier method starts a new LogMessage from one of the three static properties. It
 * then appends the event word and service, optionally the bundle and a result, reason or state,
 * and logs the text. For example, a skipped deploy with bundle b1 logs "Deploy skipped: svc,
 * bundle: b1, reason: X", where X is the enum's text. Progress notifications write nothing.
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
  [Export(typeof(IServiceDeployNotifier))]
  public class LogServiceDeployNotifier : IServiceDeployNotifier
  {
    private readonly WinCore.Lazy<ILogger> logger;

    /// <summary>
    /// The public constructor creates a lazily resolved class logger; the internal one lets a
    /// caller supply its own.
    /// </summary>
    public LogServiceDeployNotifier() : this(new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger)) { }

    internal LogServiceDeployNotifier(WinCore.Lazy<ILogger> logger)
    {
      this.logger = logger;
    }

    public void NotifyDeployStarted(ServiceDeployMessage deployMessage)
    {
      LogMessage.Deploy.
        Started(deployMessage.ServiceIdentifier).
        WithBundle(deployMessage).
        LogAsInfo(logger.Value);
    }

    public void NotifyDeploySkipped(ServiceDeployMessage deployMessage, DeploymentResult reason)
    {
      LogMessage.Deploy.
        Skipped(deployMessage.ServiceIdentifier).
        WithBundle(deployMessage).
        WithReason(reason).
        LogAsInfo(logger.Value);
    }

    public void NotifyDeployCanceled(string serviceIdentifier)
    {
      LogMessage.Deploy.
        Canceled(serviceIdentifier).
        LogAsInfo(logger.Value);
    }

    public void NotifyDownloadStarted(ServiceDeployMessage deployMessage, TimeSpan downloadProgressUpdateInterval)
    {
      LogMessage.Download.
        Started(deployMessage.ServiceIdentifier).
        LogAsInfo(logger.Value);
    }

    public void NotifyDownloadProgressChanged(ServiceDeployMessage deployMessage, DownloadInfo downloadInfo)
    {
    }

    /// <summary>
    /// The error argument is not logged; only the completed state appears.
    /// </summary>
    public void NotifyDownloadCompleted(ServiceDeployMessage deployMessage, DownloadInfo downloadInfo, CompletedState completedState, Exception error)
    {
      LogMessage.Download.
        Completed(deployMessage.ServiceIdentifier).
        WithState(completedState).
        LogAsInfo(logger.Value);
    }

    public void NotifyInstallStarted(ServiceDeployMessage deployMessage)
    {
      LogMessage.Installation.
        Started(deployMessage.ServiceIdentifier).
        LogAsInfo(logger.Value);
    }

    public void NotifyInstallProgressChanged(ServiceDeployMessage deployMessage, int progress)
    {
    }

    /// <summary>
    /// Only the result is logged; the exit code and package are left out.
    /// </summary>
    public void NotifyInstallCompleted(ServiceDeployMessage deployMessage, DeploymentResult deploymentResult, int exitErrorCode, InstallPackage installPackage)
    {
      LogMessage.Installation.
        Completed(deployMessage.ServiceIdentifier).
        WithResult(deploymentResult).
        LogAsInfo(logger.Value);
    }

    public void NotifyDeployCompleted(ServiceDeployMessage deployMessage, DeploymentResult result, int exitcode)
    {
      LogMessage.Deploy.
        Completed(deployMessage.ServiceIdentifier).
        WithBundle(deployMessage).
        WithResult(result).
        LogAsInfo(logger.Value);
    }

    /// <summary>
    /// A small fluent builder: every method appends to the same string and returns this, so a chain
    /// must end with LogAsInfo for anything to be written.
    /// </summary>
    private class LogMessage
    {
      private string message;

      private LogMessage(string state)
      {
        message = state;
      }

      /// <summary>
      /// Each access creates a new instance, so separate notifications never share text.
      /// </summary>
      public static LogMessage Deploy => new LogMessage("Deploy");

      public static LogMessage Download => new LogMessage("Download");

      public static LogMessage Installation => new LogMessage("Installation");

      public LogMessage Started(string serviceIdentifier)
      {
        message += " started: " + serviceIdentifier;
        return this;
      }

      public LogMessage Skipped(string serviceIdentifier)
      {
        message += " skipped: " + serviceIdentifier;
        return this;
      }

      public LogMessage Completed(string serviceIdentifier)
      {
        message += " completed: " + serviceIdentifier;
        return this;
      }

      public LogMessage Canceled(string serviceIdentifier)
      {
        message += " canceled: " + serviceIdentifier;
        return this;
      }

      /// <summary>
      /// A null or empty BundleId adds nothing, so the line carries no empty bundle field.
      /// </summary>
      public LogMessage WithBundle(ServiceDeployMessage deployMessage)
      {
        if (!string.IsNullOrEmpty(deployMessage.BundleId))
        {
          message += ", bundle: " + deployMessage.BundleId;
        }
        return this;
      }

      /// <summary>
      /// Interpolation formats the enum through ToString, giving text such as ", result: Success".
      /// </summary>
      public LogMessage WithResult(DeploymentResult result)
      {
        message += $", result: {result}";
        return this;
      }

      public LogMessage WithReason(DeploymentResult reason)
      {
        message += $", reason: {reason}";
        return this;
      }

      public LogMessage WithState(CompletedState state)
      {
        message += $", state: {state}";
        return this;
      }

      public void LogAsInfo(ILogger logger)
      {
        logger.Info(message);
      }
    }
  }
}
