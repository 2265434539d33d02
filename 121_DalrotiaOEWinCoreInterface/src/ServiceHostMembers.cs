// Members of this assembly's types that the service host (061) uses and the first commit lacks.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using ServiceStack.Text;

namespace Dalrotia.OE.WinCore.Interface
{
    public partial class ServiceModel
    {
        /// <summary>
        /// Backing fields for the properties that notify the HTML UI. They are changed only through
        /// SetHtml, so HtmlUiPropertyChanged fires only on a real change.
        /// </summary>
        private string expiringBundleName, expiringBundleId, upgradeText, notification;
        /// <summary>
        /// Null means the value is not known. SetHtml compares with EqualityComparer&lt;bool?&gt;,
        /// so a change from null to false still raises the event.
        /// </summary>
        private bool? isUpgradeable;

        /// <summary>Raised when a value the launcher's HTML UI shows changes (download progress, expiry, upgrade texts).</summary>
        public event PropertyChangedEventHandler HtmlUiPropertyChanged;

        /// <summary>
        /// Starts as an empty list, but UpdateManifestData assigns the source's list, which can be
        /// null.
        /// </summary>
        [DataMember(Name = "prerequisites")]
        public List<PrerequisiteData> Prerequisites { get; set; } = new List<PrerequisiteData>();

        [DataMember(Name = "installAction")]
        public InstallActionData InstallActionData { get; set; }

        [DataMember(Name = "defaultAcronym")]
        public string DefaultAcronym { get; set; }

        [DataMember(Name = "isSponsored")]
        public bool IsSponsored { get; set; }

        [DataMember(Name = "hasMarketingCard")]
        public bool HasMarketingCard { get; set; }

        [DataMember(Name = "blockLauncherUninstall")]
        public bool BlockLauncherUninstall { get; set; }

        /// <summary>
        /// May be null. Resolve treats null as an empty list, so GetResolvedOpenActions then
        /// returns an empty list.
        /// </summary>
        [DataMember(Name = "openActions")]
        public List<OpenActionData> OpenActions { get; set; }

        [DataMember(Name = "specialActions")]
        public List<OpenActionData> SpecialActions { get; set; }

        /// <summary>
        /// Has no DataMember attribute, unlike the manifest properties around it, and
        /// UpdateManifestData does not copy it.
        /// </summary>
        public string InstallLocation { get; set; }

        public string Notification { get => notification; set => SetHtml(ref notification, value, nameof(Notification)); }
        public string ExpiringBundleName { get => expiringBundleName; set => SetHtml(ref expiringBundleName, value, nameof(ExpiringBundleName)); }
        public string ExpiringBundleId { get => expiringBundleId; set => SetHtml(ref expiringBundleId, value, nameof(ExpiringBundleId)); }
        public string UpgradeText { get => upgradeText; set => SetHtml(ref upgradeText, value, nameof(UpgradeText)); }
        public bool? IsUpgradeable { get => isUpgradeable; set => SetHtml(ref isUpgradeable, value, nameof(IsUpgradeable)); }

        /// <summary>
        /// Setting these three directly raises no event. Only SetDownloadProgress raises one, and
        /// only under the name Progress.
        /// </summary>
        public int Progress { get; set; }
        public long BytesReceived { get; set; }
        public long TotalBytesToReceive { get; set; }

        public bool IsIdle => CurrentStatus == Status.Idle || CurrentStatus == Status.IdleState;

        /// <summary>
        /// DownloadComplete still counts as deploying, so UpdateCurrentStatus without the override
        /// flag is ignored until the status moves on to a non-deploying value.
        /// </summary>
        public bool IsDeploying => CurrentStatus == Status.Downloading || CurrentStatus == Status.DownloadPending || CurrentStatus == Status.DownloadComplete
                                   || CurrentStatus == Status.Installing || CurrentStatus == Status.InstallationPending;

        public bool IsInDeployCanceledState => CurrentStatus == Status.DownloadCanceled || CurrentStatus == Status.Cancelled;

        public bool HasRestartRequiredState => CurrentStatus == Status.RestartRequired || CurrentStatus == Status.SuccessRebootRequired
                                               || CurrentStatus == Status.RebootRequired || CurrentStatus == Status.needsRestart;

        public bool IsInDownloadFailedState => CurrentStatus == Status.DownloadError || CurrentStatus == Status.DownloadingFailed;

        /// <summary>
        /// Six statuses mean install failure. A new failure status must be added here or this
        /// property will not report it.
        /// </summary>
        public bool IsInInstallFailedState => CurrentStatus == Status.InstallationError || CurrentStatus == Status.InstallationFailed || CurrentStatus == Status.InstallingFailed
                                              || CurrentStatus == Status.InstallFailed || CurrentStatus == Status.InstallError || CurrentStatus == Status.Install_Failed;

        /// <summary>A state that waits for the computer to restart (clicking the service restarts it).</summary>
        public bool IsInRestartingState => HasRestartRequiredState || CurrentStatus == Status.RestartNeeded || CurrentStatus == Status.Reboot
                                           || CurrentStatus == Status.ProtectionRebootNeeded || CurrentStatus == Status.NeedReboot;

        /// <summary>Per-user install checks (a user's uninstall entry or a browser extension) make the status differ per user.</summary>
        public bool HasUserSpecificInstallCheck => InstallChecks != null
            && (InstallChecks.Any(c => c.Type == "userUninstallInfo") || KnownServices.IsBrowserExtension(InstallChecks));

        /// <summary>Sets the status with the text shown with it; a running deployment keeps its state unless overriding is allowed.</summary>
        public void UpdateCurrentStatus(Status status, string notificationText, bool allowOverridingDeploymentState)
        {
            // The guard returns before Notification is touched. For example, while the status is
            // Downloading, UpdateCurrentStatus(Idle, "x", false) leaves both the status and the
            // text unchanged.
            if (IsDeploying && !allowOverridingDeploymentState)
                return;
            Notification = notificationText;
            // Delegates to the one-argument overload after the text is set. Notification therefore
            // raises its change event before the status changes.
            UpdateCurrentStatus(status);
        }

        public void UpdateCurrentStatus(StatusData statusData, bool allowOverridingDeploymentState)
        {
            // Passes null as the text, so this call clears Notification whenever the guard lets it
            // through.
            UpdateCurrentStatus(statusData.Status, null, allowOverridingDeploymentState);
        }

        /// <summary>
        /// All three values are stored before the single event is raised, so handlers see
        /// consistent numbers. Nothing checks that progress is in the range 0–100 or that
        /// bytesReceived does not exceed the total.
        /// </summary>
        public void SetDownloadProgress(int progress, long bytesReceived, long totalBytesToReceive)
        {
            BytesReceived = bytesReceived;
            TotalBytesToReceive = totalBytesToReceive;
            Progress = progress;
            HtmlUiPropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Progress)));
        }

        /// <summary>
        /// Reuses the last total as the received count. For example, a total of 5000 becomes (100,
        /// 5000, 5000), and a total of 0 becomes (100, 0, 0).
        /// </summary>
        public void SetDownloadCompleted() => SetDownloadProgress(100, TotalBytesToReceive, TotalBytesToReceive);

        /// <summary>
        /// Sets all three values to zero and still raises the Progress event.
        /// </summary>
        public void ResetDownloadProgress() => SetDownloadProgress(0, 0, 0);

        /// <summary>Takes the manifest data, the notification text and the status of a newer copy of this model.</summary>
        public void UpdateStatus(ServiceModel source)
        {
            // The manifest is copied first, then the text, then the status. This path does not use
            // the three-argument overload, so the deploying guard is not applied.
            UpdateManifestData(source);
            Notification = source.Notification;
            UpdateCurrentStatus(source.CurrentStatus);
        }

        /// <summary>Takes the manifest data of a newer copy of this model; true when something changed.</summary>
        public bool UpdateManifestData(ServiceModel source)
        {
            // Changes are detected by comparing JSON snapshots taken before and after. Lists are
            // copied by reference, so this model and source then share them, and later edits to
            // one show in the other.
            var before = ManifestJson();
            ServiceName = source.ServiceName;
            Icon = source.Icon;
            Order = source.Order;
            Visible = source.Visible;
            ShowNotification = source.ShowNotification;
            InstallChecks = source.InstallChecks;
            PublicKeys = source.PublicKeys;
            LicenseExpirationDate = source.LicenseExpirationDate;
            Prerequisites = source.Prerequisites;
            InstallActionData = source.InstallActionData;
            DefaultAcronym = source.DefaultAcronym;
            IsSponsored = source.IsSponsored;
            HasMarketingCard = source.HasMarketingCard;
            BlockLauncherUninstall = source.BlockLauncherUninstall;
            OpenActions = source.OpenActions;
            SpecialActions = source.SpecialActions;
            // True only if the serialized text changed. If only Order changed, the method returns
            // true. New list instances with equal contents give false, because text is compared,
            // not references.
            return before != ManifestJson();
        }

        /// <summary>The open actions with "%%name%%" placeholders filled from the parameters and the extra command line appended.</summary>
        public List<OpenActionData> GetResolvedOpenActions(Dictionary<string, string> additionalParameters, string additionalCommandLineParameters)
        {
            // Placeholders are filled before the extra command line is appended, so a command line
            // that contains %%name%% is left as it is.
            return Resolve(OpenActions, additionalParameters, additionalCommandLineParameters);
        }

        public List<OpenActionData> GetResolvedSpecialActions()
        {
            // Passes no parameters and no command line. Fill then returns the text unchanged, so
            // placeholders in special actions stay unresolved.
            return Resolve(SpecialActions, null, null);
        }

        private static List<OpenActionData> Resolve(List<OpenActionData> actions, Dictionary<string, string> parameters, string commandLine)
        {
            // Each action is copied by a ServiceStack JSON round trip, so the edits below never
            // touch the stored OpenActions. Only members the serializer writes survive the copy.
            return (actions ?? new List<OpenActionData>()).Select(a =>
            {
                var copy = JsonSerializer.DeserializeFromString<OpenActionData>(JsonSerializer.SerializeToString(a));
                // An action with no Value has nothing to fill, and its copy is returned unchanged.
                if (copy.Value == null) return copy;
                copy.Value.Uri = Fill(copy.Value.Uri, parameters);
                copy.Value.Path = Fill(copy.Value.Path, parameters);
                copy.Value.Arguments = Fill(copy.Value.Arguments, parameters);
                // The command line is appended after a single space. Arguments "-a" with command
                // line "-b" gives "-a -b", and empty or null Arguments gives "-b".
                if (!string.IsNullOrEmpty(commandLine))
                    copy.Value.Arguments = string.IsNullOrEmpty(copy.Value.Arguments) ? commandLine : copy.Value.Arguments + " " + commandLine;
                return copy;
            }).ToList();
        }

        private static string Fill(string text, Dictionary<string, string> parameters)
        {
            if (text == null || parameters == null) return text;
            // Applies each key's replacement in dictionary order. For example, "open %%id%%" with
            // id = "42" gives "open 42". A substituted value that itself contains a placeholder
            // can be replaced by a later pair.
            return parameters.Aggregate(text, (t, p) => t.Replace("%%" + p.Key + "%%", p.Value));
        }

        private string ManifestJson()
        {
            // The array order and membership define what counts as a manifest change. A new
            // manifest property must be added both here and in UpdateManifestData, or changes to
            // it go undetected.
            return JsonSerializer.SerializeToString(new object[] { ServiceName, Icon, Order, Visible, ShowNotification, InstallChecks, PublicKeys,
                LicenseExpirationDate, Prerequisites, InstallActionData, DefaultAcronym, IsSponsored, HasMarketingCard, BlockLauncherUninstall,
                OpenActions, SpecialActions });
        }

        private void SetHtml<T>(ref T field, T value, string name)
        {
            // For strings, this compares contents. Setting the same text again raises nothing.
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            // Raised after the field is assigned, so handlers that read the property see the new
            // value.
            HtmlUiPropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>The icon of a product as the service host stores it.</summary>
    public class IconData : ServiceIcon
    {
    }

    /// <summary>Kinds of products, told apart by their install checks.</summary>
    public static class KnownServices
    {
        public static bool IsApplication(IEnumerable<InstallCheck> installChecks)
        {
            // Returns false for a null sequence. Type names are compared exactly, so a change in
            // letter case does not match.
            return installChecks != null && installChecks.Any(c => c.Type == "machineUninstallInfo" || c.Type == "userUninstallInfo" || c.Type == "application");
        }

        public static bool IsBrowserExtension(IEnumerable<InstallCheck> installChecks)
        {
            // Checked independently of IsApplication, so a product with both kinds of check counts
            // as both.
            return installChecks != null && installChecks.Any(c => c.Type == "chromeExtension" || c.Type == "firefoxExtension" || c.Type == "ieExtension");
        }
    }

    public partial interface IServiceStatusProvider
    {
        event EventHandler<EventArgs> DeviceStatusChanged;
        event EventHandler<StatusChangedEventArgs<StatusData>> DeviceStateChanged;
        event EventHandler<InstallLocationChangedEventArgs> InstallLocationChanged;
        /// <summary>
        /// DeviceState is also what DeviceStateChanged reports through
        /// StatusChangedEventArgs&lt;StatusData&gt;.
        /// </summary>
        StatusData DeviceState { get; }
        IServiceStatus GetServiceStatus();
        string GetServiceIdentifier();
        string GetInstallLocation();
        bool IsInstalled();
    }

    public partial class StatusData
    {
        /// <summary>
        /// Returns the same value as Status under another name. It has no setter.
        /// </summary>
        public ServiceModel.Status Value => Status;
    }
}

namespace Dalrotia.OE.WinCore
{
    using Dalrotia.OE.WinCore.Interface;

    /// <summary>A prerequisite of a manifest entry; Value's type depends on Type. (Here, not in WinCore, because ServiceModel holds a list of them.)</summary>
    [DataContract]
    public class PrerequisiteData
    {
        [DataMember(Name = "type")]
        public PrerequisiteType Type { get; set; }

        /// <summary>
        /// Declared as object, so its runtime type depends on how the serializer fills it. Code
        /// that reads it must check the type against Type.
        /// </summary>
        [DataMember(Name = "value")]
        public object Value { get; set; }
    }
}

namespace Dalrotia.OE.WinCore.Interface
{
    public partial class OpenActionData
    {
        /// <summary>
        /// Declared in a second partial part. It is serialized with the other OpenActionData
        /// members.
        /// </summary>
        [DataMember(Name = "id")]
        public string Id { get; set; }

        public partial class ValueData
        {
            [DataMember(Name = "browser")]
            public Dalrotia.Acp.Resources.ConnectServices.Browser Browser { get; set; }
        }
    }
}

namespace Dalrotia.OE.WinCore.Interface
{
    public partial class ProfileInfoData
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        /// <summary>
        /// Nullable, so a message without the key leaves it null rather than false.
        /// </summary>
        [DataMember(Name = "confirmationDialog")]
        public bool? ConfirmationDialog { get; set; }
    }

    public partial class LicenseUpdateMessage
    {
        /// <summary>Extra command-line parameters for the licence update executable.</summary>
        [DataMember(Name = "parameters")]
        public string Parameters { get; set; }
    }

    public partial class ServiceDeployStatusMessage
    {
        /// <summary>
        /// Chains to the six-argument constructor and then sets Progress. Note the parameter order:
        /// progress comes between state and errorCode here.
        /// </summary>
        public ServiceDeployStatusMessage(string deviceId, string serviceName, string state, int? progress, int? errorCode, string partnerId, string productAcronym)
            : this(deviceId, serviceName, state, errorCode, partnerId, productAcronym)
        {
            Progress = progress;
        }
    }

    /// <summary>Request for a one-time login URL of the web dashboard ("AUTH.LOGIN.GENERATE_OTLU").</summary>
    [DataContract]
    public class OneTimeLoginUrlData
    {
        [DataMember(Name = "section")] public string Section { get; set; }
        [DataMember(Name = "service")] public string Service { get; set; }
        [DataMember(Name = "slider")] public string Slider { get; set; }
        [DataMember(Name = "lightbox")] public string Lightbox { get; set; }
        [DataMember(Name = "extraParameters")] public Dictionary<string, string> ExtraParameters { get; set; }
        [DataMember(Name = "target")] public string Target { get; set; }
        [DataMember(Name = "windowId")] public string WindowId { get; set; }
        [DataMember(Name = "productAcronym")] public string ProductAcronym { get; set; }
        [DataMember(Name = "windowPosition")] public string WindowPosition { get; set; }
        [DataMember(Name = "source")] public string Source { get; set; }
        /// <summary>Set when the dashboard of an administrator's profile is asked for.</summary>
        [DataMember(Name = "administratorId")] public ulong? AdministratorId { get; set; }
    }

    /// <summary>The backend's answer: the one-time login URL and where to open it.</summary>
    [DataContract]
    public class OneTimeLoginResponse
    {
        [DataMember(Name = "target")] public string Target { get; set; }
        [DataMember(Name = "otlu")] public string OTLU { get; set; }
        [DataMember(Name = "windowId")] public string WindowId { get; set; }
    }

    public class OneTimeLoginUrlMessages
    {
        /// <summary>
        /// The success and error names are the request name with ".SUCCESS" or ".ERROR" appended.
        /// </summary>
        public const string GenerateOtlu = "AUTH.LOGIN.GENERATE_OTLU";
        public const string GenerateOtluSuccess = "AUTH.LOGIN.GENERATE_OTLU.SUCCESS";
        public const string GenerateOtluError = "AUTH.LOGIN.GENERATE_OTLU.ERROR";

        /// <summary>
        /// Built once, when the class is first used. The error descriptor maps to the plain Message
        /// type, so an error carries no typed payload.
        /// </summary>
        public static List<MessageDescriptor> MessageDescriptors { get; } = new List<MessageDescriptor>
        {
            new MessageDescriptor(GenerateOtlu, typeof(Message<OneTimeLoginUrlData>)),
            new MessageDescriptor(GenerateOtluSuccess, typeof(Message<OneTimeLoginResponse>)),
            new MessageDescriptor(GenerateOtluError, typeof(Message))
        };
    }
}

// Moved from the service host: the tray (081/022) uses these too.
namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>The backend's SVC.DEPLOY command: which service to install, from where and how.</summary>
    [DataContract]
    public class ServiceDeployMessage
    {
        [DataMember(Name = "serviceIdentifier")]
        public string ServiceIdentifier { get; set; }

        [DataMember(Name = "userServiceIdentifier")]
        public string UserServiceIdentifier { get; set; }

        [DataMember(Name = "uniqueServiceId")]
        public string UniqueServiceId { get; set; }

        [DataMember(Name = "productAcronym")]
        public string ProductAcronym { get; set; }

        [DataMember(Name = "bundleId")]
        public string BundleId { get; set; }

        /// <summary>
        /// A Uri, not a string, so the url value must parse as a URI when the message is
        /// deserialized.
        /// </summary>
        [DataMember(Name = "url")]
        public Uri Url { get; set; }

        [DataMember(Name = "parameters")]
        public string Parameters { get; set; }

        [DataMember(Name = "license")]
        public string License { get; set; }

        [DataMember(Name = "email")]
        public string Email { get; set; }

        /// <summary>
        /// Nullable, so a command without processStartContext leaves it null.
        /// </summary>
        [DataMember(Name = "processStartContext")]
        public ProcessStartBehavior? ProcessStartContext { get; set; }

        [DataMember(Name = "returnCodes")]
        public List<ReturnCodeAction> ReturnCodeActions { get; set; }

        /// <summary>
        /// A plain int. When the key is absent it stays 0.
        /// </summary>
        [DataMember(Name = "progressSendIntervalInSeconds")]
        public int ProgressSendIntervalInSeconds { get; set; }

        [DataMember(Name = "forceDeployment")]
        public bool ForceDeployment { get; set; }

        /// <summary>
        /// A list of BrowserDeploymentInfo. It stays null when the command has no data.
        /// </summary>
        [DataMember(Name = "data")]
        public List<BrowserDeploymentInfo> Data { get; set; }

        /// <summary>A deploy that is not stored for a later retry (for example when no user is logged on).</summary>
        [DataMember(Name = "skipDeployRetry")]
        public bool SkipDeployRetry { get; set; }

        /// <summary>Id of the message that carried this command; answers (SVC.DEPLOY.ERROR) refer to it.</summary>
        public string DeployMessageId { get; set; }
    }
}

namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>The service list messages and their payload types, for the message serializer.</summary>
    public static class ServicesInfoMessages
    {
        /// <summary>
        /// Ties the "SVC.DEPLOY" name to Message&lt;ServiceDeployMessage&gt;, so the serializer can
        /// build the typed payload.
        /// </summary>
        public static readonly MessageDescriptor ServiceDeployDescriptor = new MessageDescriptor("SVC.DEPLOY", typeof(Message<ServiceDeployMessage>));

        public static readonly MessageDescriptor ServiceModelListDescriptor = new MessageDescriptor("SVC.GET_SERVICEMODEL_LIST.SUCCESS", typeof(Message<ServiceModelDictionary>));

        /// <summary>
        /// Must stay below the two fields it lists. Static initializers run in textual order, so
        /// moving this line above them would put nulls in the array.
        /// </summary>
        public static readonly MessageDescriptor[] MessageDescriptors = { ServiceDeployDescriptor, ServiceModelListDescriptor };
    }
}
