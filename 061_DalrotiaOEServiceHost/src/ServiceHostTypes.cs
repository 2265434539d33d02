// Message, event-argument and interface types of the service host that its classes
// use and the first commit lacks; members are those of the implementing classes and their callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Dalrotia.OE.ServiceHost
{
    /// <summary>Combined progress of all downloads of one deployment.</summary>
    public class MultiDownloadFileProgressChangedArgs : ProgressChangedEventArgs
    {
        /// <summary>
        /// Passes null as the user state to ProgressChangedEventArgs, so UserState is always null
        /// here; the percentage lands in ProgressPercentage and the byte counts, speed and
        /// remaining time are stored as given, with nothing checking them against each other.
        /// </summary>
        public MultiDownloadFileProgressChangedArgs(int progressPercentage, long bytesReceived, long totalBytesToReceive, double? speed, TimeSpan? remainingTime)
            : base(progressPercentage, null)
        {
            BytesReceived = bytesReceived;
            TotalBytesToReceive = totalBytesToReceive;
            Speed = speed;
            RemainingTime = remainingTime;
        }

        public long BytesReceived { get; }

        public long TotalBytesToReceive { get; }

        /// <summary>
        /// Speed and RemainingTime are nullable, so a handler must allow for a raiser that supplies
        /// neither.
        /// </summary>
        public double? Speed { get; }

        public TimeSpan? RemainingTime { get; }
    }
}

namespace Dalrotia.OE.ServiceHost.Deploy
{
    /// <summary>
    /// Carries one package's installation progress; the value is kept as given, with no range
    /// check.
    /// </summary>
    public class SynchronizedInstallerProgressChangedEventArgs : EventArgs
    {
        public SynchronizedInstallerProgressChangedEventArgs(InstallPackage installPackage, int currentInstallationProgressValue)
        {
            InstallPackage = installPackage;
            CurrentInstallationProgressValue = currentInstallationProgressValue;
        }

        public InstallPackage InstallPackage { get; }

        public int CurrentInstallationProgressValue { get; }
    }

    /// <summary>
    /// The exit code, result and success flag are stored independently; nothing here makes
    /// InstallationSucceeded agree with ExitErrorCode or Result, so a handler reads whichever it
    /// relies on.
    /// </summary>
    public class SynchronizedInstallerCompletedEventArgs : EventArgs
    {
        public SynchronizedInstallerCompletedEventArgs(InstallPackage installPackage, int exitErrorCode, DeploymentResult result, bool installationSucceeded)
        {
            InstallPackage = installPackage;
            ExitErrorCode = exitErrorCode;
            Result = result;
            InstallationSucceeded = installationSucceeded;
        }

        public InstallPackage InstallPackage { get; }

        public int ExitErrorCode { get; }

        public DeploymentResult Result { get; }

        public bool InstallationSucceeded { get; }
    }

    /// <summary>
    /// These two declare no members of their own: both expose only IInstallProxy's members, but
    /// code can ask for a service proxy or an extension proxy as distinct types.
    /// </summary>
    public interface IServiceInstallProxy : IInstallProxy
    {
    }

    public interface IExtensionInstallProxy : IInstallProxy
    {
    }

    public interface IAppNotInstalledPrerequisiteApplier
    {
    }
}

namespace Dalrotia.OE.ServiceHost
{
    public interface ILicenseUpdateHandler : Dalrotia.OE.WinCore.Interface.IMessageHandler
    {
    }

    /// <summary>
    /// Like the interfaces around it, this one declares no members, so a value typed by it offers
    /// nothing callable; it only provides a distinct type.
    /// </summary>
    public interface IRestartComputerMessageHandler
    {
    }

    public interface ISystrayStartHandler
    {
    }

    public interface IUpdatePreconditionChecker
    {
    }

    public interface IBlockLauncherUninstallChecker
    {
    }

    public interface IWelcomeNotificationHandler
    {
    }

    public interface IServiceModelStatusUpdater
    {
    }

    /// <summary>
    /// Adds no members to IResourceRepository of QuickAction; it gives that repository a type of
    /// its own.
    /// </summary>
    public interface IAvQuickActionsRepository : Dalrotia.Acp.IResourceRepository<Dalrotia.Acp.Resources.QuickAction>
    {
    }

    public interface IAnonymousUserDeviceStatusConnector
    {
        /// <summary>
        /// The bool is all a caller gets back; no error detail travels through this interface.
        /// </summary>
        bool SendAnonymousSyncStatus();
    }

    public interface IAnonymousUserDeviceStatusProvider
    {
        /// <summary>
        /// Typed as object, so a reader has to cast it to whatever type the provider actually
        /// returns.
        /// </summary>
        object CurrentComputerAndServiceInfo { get; }
    }

    /// <summary>Internet Explorer as a target of the browser protection extension.</summary>
    public interface IInternetExplorerProductInfo : Dalrotia.OE.BrowserExtensionConnector.IBrowserProductInfo
    {
    }

    /// <summary>Raised when the installed version or language differs from the one last seen.</summary>
    public class ProductUpdateArguments : EventArgs
    {
        /// <summary>
        /// All four values are stored as given; nothing checks that they are non-null or that the
        /// previous and current ones differ.
        /// </summary>
        public ProductUpdateArguments(Version previousVersion, Version currentVersion, string previousLanguageName, string currentLanguageName)
        {
            PreviousVersion = previousVersion;
            CurrentVersion = currentVersion;
            PreviousLanguageName = previousLanguageName;
            CurrentLanguageName = currentLanguageName;
        }

        public Version PreviousVersion { get; }

        public Version CurrentVersion { get; }

        public string PreviousLanguageName { get; }

        public string CurrentLanguageName { get; }
    }

    /// <summary>Answer to SVC.EXTERNAL.ISUNINSTALLATIONBLOCKING: the installed products that block the uninstall.</summary>
    [DataContract]
    public class UninstallationBlockingSuccessPayload
    {
        /// <summary>
        /// The DataMember names fix the serialized keys as "isBlocked" and "products" regardless of
        /// the property names; Products stays null when nothing sets it.
        /// </summary>
        [DataMember(Name = "isBlocked")]
        public bool IsBlocked { get; set; }

        [DataMember(Name = "products")]
        public List<string> Products { get; set; }
    }

    /// <summary>Names the product a custom installer belongs to.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class InstallerMetadataAttribute : Attribute
    {
        /// <summary>
        /// The name is stored unchecked, so null or empty is kept; because AllowMultiple keeps its
        /// default of false, a class can carry only one of these attributes.
        /// </summary>
        public InstallerMetadataAttribute(string productName)
        {
            ProductName = productName;
        }

        public string ProductName { get; }
    }
}

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    public interface IAppInstancesResolverForLicenses : IAppInstancesResolver
    {
    }

    public interface IAppNotifier
    {
        /// <summary>
        /// Each call hands over both the user SID and the service model; this interface keeps no
        /// state between calls.
        /// </summary>
        void UpdateServiceModel(string userSid, Dalrotia.OE.WinCore.Interface.ServiceModel serviceModel);
    }

    public interface IDevicesNotifier
    {
    }

    public interface IDeploymentInfoNotifier
    {
    }

    /// <summary>
    /// Like IAvQuickActionsRepository, this only narrows IResourceRepository, here to AppStatus
    /// resources.
    /// </summary>
    public interface ISafeShoppingStatusRepository : Dalrotia.Acp.IResourceRepository<Dalrotia.Acp.Resources.AppStatus>
    {
    }
}

namespace Dalrotia.OE.ServiceHost.SpotlightRollout
{
    /// <summary>
    /// Adds no members to IDeployRequestSender; it only gives the synchronized deploy path its own
    /// type.
    /// </summary>
    public interface ISynchronizedDeployRequestSender : Dalrotia.OE.WinCore.Interface.Utility.IDeployRequestSender
    {
    }
}
