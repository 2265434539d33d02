/*
 * Lets only one deploy request reach the wrapped sender at a time. Each request is queued under a
 * lock, and the caller that finds nothing in progress starts ProcessQueue, which peeks at the head
 * entry and sends it without removing it. The head is removed only when a notifier callback
 * reports that the install completed, or that the deploy was skipped, canceled or failed to
 * download. The next entry is then sent. An authenticated OAuth change sends the current head
 * again. The queue and isProcessing are shared state guarded by locker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Dalrotia.FileDownloader;
using Dalrotia.OE.ServiceHost.Deploy;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
using Dalrotia.OE.WinCore.Interface.Utility;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost.SpotlightRollout
{
    using DeploymentResult = Dalrotia.OE.ServiceHost.Deploy.DeploymentResult;
    [Export(typeof(ISynchronizedDeployRequestSender))]
    [Export(typeof(IServiceDeployNotifier))]
    [Export(typeof(IOauthFlowInterceptor))]
    public class SynchronizedDeployRequestSender : ISynchronizedDeployRequestSender, IDeployRequestSender, IServiceDeployNotifier, IOauthFlowInterceptor
    {
        /// <summary>
        /// Keeps the arguments of one SendDeployRequest call so the request can be sent later, or
        /// sent again.
        /// </summary>
        private struct DeployRequestEntry
        {
            public string ServiceIdentifier { get; set; }
            public string DeploySource { get; set; }
            public IDictionary<string, string> CustomProperties { get; set; }
        }

        private readonly IDeployRequestSender deployRequestSender;
        private readonly Queue<DeployRequestEntry> requestStorage = new Queue<DeployRequestEntry>();
        private readonly ILogger logger = LoggerFacade.GetCurrentClassLogger();
        private readonly object locker = new object();

        /// <summary>
        /// Set by the caller that starts the queue and cleared only when ProcessQueue finds the
        /// queue empty. While it is false, completion callbacks and ProcessQueue do nothing.
        /// </summary>
        private bool isProcessing;

        [ImportingConstructor]
        public SynchronizedDeployRequestSender(IDeployRequestSender deployRequestSender)
        {
            // Events from the wrapped sender are raised again with this instance as the sender.
            deployRequestSender.OnDeployError += (sender, e) => OnDeployError.SafeInvoke(this, e);
            deployRequestSender.OnDeploySuccess += (sender, e) => OnDeploySuccess.SafeInvoke(this, e);
            this.deployRequestSender = deployRequestSender;
        }

        public event EventHandler<DeployErrorEventArgs> OnDeployError;
        public event EventHandler<DeployRequestSuccessEventArgs> OnDeploySuccess;

        public void SendDeployRequest(string serviceIdentifier, string deploySource)
        {
            // Passes an empty dictionary, not null, as the custom properties.
            SendDeployRequest(serviceIdentifier, deploySource, new Dictionary<string, string>());
        }

        public void SendDeployRequest(string serviceIdentifier, string deploySource, IDictionary<string, string> customProperties)
        {
            logger.Info("Send deploy request for " + serviceIdentifier);

            bool callProcess = false;
            lock (locker)
            {
                requestStorage.Enqueue(new DeployRequestEntry
                {
                    ServiceIdentifier = serviceIdentifier,
                    DeploySource = deploySource,
                    CustomProperties = customProperties
                });

                // Only the caller that sets the flag sends anything. For example, two quick calls
                // for A and B send A at once and leave B queued until a callback reports that A
                // finished.
                if (isProcessing == false)
                {
                    isProcessing = true;
                    callProcess = true;
                }
            }
            // Runs outside the lock, so locker is not held during the wrapped sender call.
            if (callProcess)
                this.ProcessQueue();
        }

        public void NotifyInstallCompleted(ServiceDeployMessage deployMessage, DeploymentResult deploymentResult, int exitErrorCode,
            InstallPackage installPackage)
        {
            lock (locker)
            {
                // Nothing was started, so there is no head entry that the callback could belong
                // to.
                if (isProcessing == false)
                    return;

                // Removes the entry that ProcessQueue peeked at. The callback arguments are not
                // compared with that entry.
                requestStorage.Dequeue();
            }
            ProcessQueue();
        }

        public void NotifyDeployCanceled(string serviceIdentifier)
        {
            // A canceled, skipped or failed download deploy gets no install-completed callback,
            // so the queue moves on here.
            NotifyInstallCompleted(null, DeploymentResult.CancelledByUser, 0, null);
        }

        public void NotifyDeployStarted(ServiceDeployMessage deployMessage)
        {
        }

        public void NotifyDeploySkipped(ServiceDeployMessage deployMessage, DeploymentResult reason)
        {
            // A skipped deploy counts as finished, so the queue moves on.
            NotifyInstallCompleted(deployMessage, reason, 0, null);
        }

        public void NotifyDownloadStarted(ServiceDeployMessage deployMessage,
            TimeSpan downloadProgressUpdateInterval)
        {
        }

        public void NotifyDownloadProgressChanged(ServiceDeployMessage deployMessage, DownloadInfo downloadInfo)
        {
        }

        public void NotifyDownloadCompleted(ServiceDeployMessage deployMessage, DownloadInfo downloadInfo, CompletedState completedState,
            Exception error)
        {
            // After a successful download the install still has to run and reports through
            // NotifyInstallCompleted. Any other download state ends the current entry here.
            if (completedState != CompletedState.Successful)
                NotifyInstallCompleted(deployMessage, DeploymentResult.DownloadError, 0, null);
        }

        public void NotifyInstallStarted(ServiceDeployMessage deployMessage)
        {
        }

        public void NotifyInstallProgressChanged(ServiceDeployMessage deployMessage, int progress)
        {
        }

        public void NotifyDeployCompleted(ServiceDeployMessage deployMessage, DeploymentResult result, int exitcode)
        {
        }

        public void AuthenticationChanging(AcpOAuthEventArgs acpOAuthEventArgs)
        {
            logger.Info("Authentication changed, resending deploy requests from the queue. Authenticated : " + acpOAuthEventArgs.IsAuthenticated);
            // Sends the head entry again, since it stays queued until a callback removes it. If
            // nothing is processing, ProcessQueue returns at once.
            if (acpOAuthEventArgs.IsAuthenticated)
                this.ProcessQueue();
        }

        private void ProcessQueue()
        {
            DeployRequestEntry entry;
            lock (locker)
            {
                if (isProcessing == false)
                    return;

                if (requestStorage.Any() == false)
                {
                    isProcessing = false;
                    return;
                }

                // Peek rather than Dequeue, so the entry stays at the head until a completion
                // callback removes it.
                entry = requestStorage.Peek();
            }
            deployRequestSender.SendDeployRequest(entry.ServiceIdentifier, entry.DeploySource, entry.CustomProperties);
        }
    }
}
