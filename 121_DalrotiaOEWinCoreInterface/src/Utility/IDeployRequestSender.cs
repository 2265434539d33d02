/*
 * Sends a deploy request for a service identifier and a deploy source, optionally with custom
 * string properties. The result arrives through a success or an error event rather than as a
 * return value.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.OE.WinCore.Interface.Utility
{
    public interface IDeployRequestSender
    {
        event EventHandler<DeployErrorEventArgs> OnDeployError;
        event EventHandler<DeployRequestSuccessEventArgs> OnDeploySuccess;

        void SendDeployRequest(string serviceIdentifier, string deploySource);
        void SendDeployRequest(string serviceIdentifier, string deploySource, IDictionary<string, string> customProperties);
    }

    /// <summary>
    /// Values start at 1, so a default or zero DeployErrorResult matches no named member.
    /// </summary>
    public enum DeployErrorResult
    {
        BackendFailure = 1,
        ConnectionFailure = 2,
        TIMEOUT = 3,
        NOT_APPROVED = 4,
        // Members the service host (061) uses that the enum lacked.
        GeneralError = 5
    }
}
