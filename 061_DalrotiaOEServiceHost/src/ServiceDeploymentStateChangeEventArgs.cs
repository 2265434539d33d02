/*
 * Event data describing one step of a service deployment: its status, identifiers, optional
 * progress and error code, and whether it finished successfully. Every constructor chains down to
 * the first one. The others add an error message or download info, and the last form leaves
 * ProductAcronym null.
 */
using System;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
using static Dalrotia.OE.WinCore.Interface.ServiceModel;

namespace Dalrotia.OE.ServiceHost
{
    public class ServiceDeploymentStateChangeEventArgs : EventArgs
    {
        public ServiceDeploymentStateChangeEventArgs(Status status, string serviceIdentifier, string productAcronym, bool deploymentFinishedSuccessfully, 
                                                    int? progress = null, int? errorCode = null, DeploymentResult deploymentResult = DeploymentResult.Success)
        {
            Status = status;
            ServiceIdentifier = serviceIdentifier;
            ProductAcronym = productAcronym;
            Progress = progress;
            ErrorCode = errorCode;
            DeploymentFinishedSuccessfully = deploymentFinishedSuccessfully;
            DeploymentResult = deploymentResult;
        }

        /// <summary>
        /// This form passes no deployment result down the chain, so DeploymentResult is always
        /// Success here.
        /// </summary>
        public ServiceDeploymentStateChangeEventArgs(Status status, string serviceIdentifier, string productAcronym, bool deploymentFinishedSuccessfully,
                                                     string errorMessage, int? progress = null, int? errorCode = null)
            : this(status, serviceIdentifier, productAcronym, deploymentFinishedSuccessfully, progress, errorCode)
        {
            ErrorMessage = errorMessage;
        }

        /// <summary>
        /// The only form that sets DownloadInfo, and it also passes the deployment result through.
        /// </summary>
        public ServiceDeploymentStateChangeEventArgs(Status status, string serviceIdentifier, string productAcronym, bool deploymentFinishedSuccessfully, 
                                                     DownloadInfo downloadInfo, int? progress = null, int? errorCode = null,
                                                     DeploymentResult deploymentResult = DeploymentResult.Success)
                    : this(status, serviceIdentifier, productAcronym, deploymentFinishedSuccessfully, progress, errorCode, deploymentResult)
        {
            DownloadInfo = downloadInfo;
        }

        // The form the extension side-loading installers call (no product acronym).
        public ServiceDeploymentStateChangeEventArgs(Status status, string serviceIdentifier, bool deploymentFinishedSuccessfully,
                                                     string errorMessage = null, int? progress = null, int? errorCode = null)
            : this(status, serviceIdentifier, null, deploymentFinishedSuccessfully, errorMessage, progress, errorCode)
        {
        }

        public Status Status { get; private set; }
        public string ServiceIdentifier { get; private set; }
        /// <summary>
        /// The only publicly settable property, so a handler can fill in the acronym after
        /// construction.
        /// </summary>
        public string ProductAcronym { get; set; }
        /// <summary>
        /// Null when the caller supplied no progress value.
        /// </summary>
        public int? Progress { get; private set; }
        public int? ErrorCode { get; private set; }
        public string ErrorMessage { get; private set; }
        public bool DeploymentFinishedSuccessfully { get; private set; }
        public DeploymentResult DeploymentResult { get; private set; }
        public DownloadInfo DownloadInfo { get; private set; }
    }
}
