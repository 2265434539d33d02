using System;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.ServiceModel;

namespace Dalrotia.OE.ServiceHost
{
    /// <summary>
    /// Represents a service status that signals no change.
    /// </summary>
    public struct NoChangeServiceStatus : IServiceStatus
    {
        /// <summary>
        /// The this() call is needed because a struct constructor must assign every field,
        /// including the auto-property backing field, before setting a property.
        /// </summary>
        public NoChangeServiceStatus(string checkSum)
            : this()
        {
            CheckSum = checkSum;
        }

        public string CheckSum { get; set; }

        /// <summary>
        /// Ignores its input and always returns an instance with a null CheckSum, so any checksum
        /// in the JSON is dropped.
        /// </summary>
        public static NoChangeServiceStatus Parse(string json)
        {
            return new NoChangeServiceStatus(null);
        }

        /// <summary>
        /// Returns a string that represents the current object.  
        /// </summary>
        /// <returns>
        /// A string that represents the current object.  
        /// </returns>
        public override string ToString()
        {
            // Fixed marker text, independent of CheckSum, so two instances with different
            // checksums print the same.
            return "NOCHANGE";
        }
    }

    /// <summary>
    /// Result and InstallationSucceeded are set separately and nothing here keeps them consistent;
    /// readers should not assume one implies the other.
    /// </summary>
    public class InstallationFinishedEventArgs : EventArgs
    {
        /// <summary>
        /// Returns the exit code of the silent installer.
        /// </summary>
        public int ExitErrorCode { get; private set; }

        /// <summary>
        /// Returns the Result of the installation.
        /// </summary>
        public DeploymentResult Result { get; set; }

        /// <summary>
        /// The package in which the install finished event refers to
        /// </summary>
        public IPackageItem Package { get; set; }

        /// <summary>
        /// Indicates whether the installation succeeded.
        /// </summary>
        public bool InstallationSucceeded { get; set; }

        public InstallationFinishedEventArgs(int exitErrorCode, DeploymentResult result, IPackageItem package, bool installationSucceeded)
        {
            ExitErrorCode = exitErrorCode;
            Result = result;
            Package = package;
            InstallationSucceeded = installationSucceeded;
        }
    }

    /// <summary>
    /// Carries only the installer exit code, with no package or result attached.
    /// </summary>
    public class ServiceInstallationFinishedWithErrorCodeEventArgs : EventArgs
    {
        /// <summary>
        /// Returns the exit code of the silent installer.
        /// </summary>
        public int ExitErrorCode { get; private set; }

        public ServiceInstallationFinishedWithErrorCodeEventArgs(int exitErrorCode)
        {
            ExitErrorCode = exitErrorCode;
        }
    }

    public class ServiceDeploymentStateChangeEventArgs : EventArgs
    {
        public Status Status { get; private set; }
        public string ServiceIdentifier { get; private set; }
        public int? Progress { get; private set; }
        public int? ErrorCode { get; private set; }

        public bool InstallFinishedSuccessfully { get; private set; }

        /// <summary>
        /// Progress and ErrorCode stay null unless given, so null means not reported rather than
        /// zero.
        /// </summary>
        public ServiceDeploymentStateChangeEventArgs(Status status, string serviceIdentifier, bool installFinishedSuccessfully, int? progress = null, int? errorCode = null)
        {
            Status = status;
            ServiceIdentifier = serviceIdentifier;
            Progress = progress;
            ErrorCode = errorCode;
            InstallFinishedSuccessfully = installFinishedSuccessfully;
        }
    }
}
