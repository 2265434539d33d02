// The service model the manifest gives for each product (callers in 017, 021, 061, 081, 122).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>One product of the manifest with its install checks and its current status.</summary>
    [DataContract]
    public partial class ServiceModel : INotifyPropertyChanged
    {
        public enum Status
        {
            Unknown, Idle, NotInstalled, Installed, Downloading, DownloadComplete, DownloadCanceled, DownloadError, DownloadPending,
            DownloadingFailed, Download, Installing, InstallationPending, InstallationError, InstallationFailed, InstallingFailed,
            InstallFailed, InstallError, Install, Install_InProgress, Install_Failed, Install_NoSupportedBrowserFound, SideLoaded,
            Warning, Ok, Error, Updating, TaskFail, Pending, Active, InActive, needsRestart, UserActionNecessary, SuccessRebootRequired,
            Success, RestartRequired, ReadyForInstall, ReadyForUpdate, Protected, Unprotected, InsufficientRights, FetchFailed, ok, failed,
            UpAndRunning, TryingToRepair, ServiceHost_Nothing_To_Do, Secured, RestartNeeded, Reboot, ProtectionRebootNeeded, NoError,
            NeedReboot, MissingImplementation, Missing, Logout, Incompatible, IdleState, Failure, Failed, DISABLED, Checking, Cancelled,
            AlreadyUpToDate, AlreadyInstalled, Valid, RebootRequired, ActionRequired,
            // Members the service host (061) uses that the enum lacked.
            Applied, Disabled, Corruption, Corrupted,
            // Members the AV connector (098) uses that the enum lacked.
            NotConnected, NotInitialized, Initializing
        }

        private Status currentStatus;

        public event PropertyChangedEventHandler PropertyChanged;

        [DataMember(Name = "serviceIdentifier")]
        public string ServiceIdentifier { get; set; }

        [DataMember(Name = "serviceName")]
        public string ServiceName { get; set; }

        [DataMember(Name = "icon")]
        public ServiceIcon Icon { get; set; }

        [DataMember(Name = "order")]
        public int Order { get; set; }

        [DataMember(Name = "visible")]
        public int Visible { get; set; }

        [DataMember(Name = "showNotification")]
        public bool ShowNotification { get; set; }

        [DataMember(Name = "installChecks")]
        public List<InstallCheck> InstallChecks { get; set; } = new List<InstallCheck>();

        [DataMember(Name = "publicKey")]
        public List<string> PublicKeys { get; set; }

        [DataMember(Name = "licenseExpirationDate")]
        public DateTime LicenseExpirationDate { get; set; }

        [DataMember(Name = "currentStatus")]
        public Status CurrentStatus
        {
            get { return currentStatus; }
            set { UpdateCurrentStatus(value); }
        }

        /// <summary>Sets the status and tells the subscribers when it changed (or always, with notify).</summary>
        public void UpdateCurrentStatus(Status status, bool notify = false)
        {
            var changed = currentStatus != status;
            currentStatus = status;
            if (changed || notify)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentStatus)));
        }
    }

    /// <summary>The icon file of a manifest entry.</summary>
    [DataContract]
    public class ServiceIcon
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "url")]
        public string Url { get; set; }
    }

    /// <summary>One install check of a manifest entry ("chromeExtension", "firefoxExtension", "staticValue"...).</summary>
    [DataContract]
    public class InstallCheck
    {
        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "value")]
        public object Value { get; set; }
    }
}
