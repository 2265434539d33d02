// The tray's own contracts and small classes that the first commit calls but lacks
// (members are those its callers use).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Dalrotia.OE.WinCore.Interface.Acp;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.AvConnector.Interface;
using Dalrotia.OE.UiCore;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.Systray
{
    /// <summary>
    /// Pairs RequestAvStatus with the event that carries AvStatusData; the contract does not say
    /// whether the event fires inside the call, so subscribe before requesting.
    /// </summary>
    public interface IAvStatusDataProvider
    {
        event EventHandler<EventArgs<AvStatusData>> AvStatusUpdateReceived;

        void RequestAvStatus();
    }

    /// <summary>
    /// The values keep their default ordinals 0, 1 and 2, so Open is also
    /// default(SystrayIconStatus).
    /// </summary>
    public enum SystrayIconStatus
    {
        Open,
        Closed,
        Custom
    }

    /// <summary>
    /// The change event carries no data, so listeners re-read SystrayIconStatus and
    /// SystrayIconIdentifier after it fires.
    /// </summary>
    public interface ISystrayIconStatusProvider
    {
        event EventHandler SystrayIconStatusChanged;

        SystrayIconStatus SystrayIconStatus { get; }

        string SystrayIconIdentifier { get; }

        void Initialize();
    }

    /// <summary>
    /// Get returns a single ContextMenuEntry per call.
    /// </summary>
    public interface IUserLoginContextMenuFactory
    {
        ContextMenuEntry Get();
    }
}

namespace Dalrotia.OE.Systray.CertificateTools
{
    /// <summary>
    /// Success is 0, the default value of this enum.
    /// </summary>
    internal enum AuthenticodeError
    {
        Success,
        ErrorEmptySignature,
        ErrorUnknownSignature
    }
}

namespace Dalrotia.OE.CertificateTools
{
    /// <summary>The WinVerifyTrust call of 022's verifier (built here); the call itself is WinCore's WinTrustFile (024).</summary>
    internal static class WinVerifyTrustNativeMethods
    {
        /// <summary>
        /// SetLastError keeps the native error code of the call so it can be read back after the
        /// call returns.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("wintrust.dll", SetLastError = true)]
        private static extern uint WinVerifyTrust(IntPtr hWnd, IntPtr actionId, IntPtr trustData);

        /// <summary>
        /// The extern is private, so this overload is the only way in; it passes the extern as a
        /// delegate to WinTrustFile.Verify with the file and false. The error that call reports
        /// always overwrites lastWin32Error, and its incoming value is never read.
        /// </summary>
        public static uint WinVerifyTrust(string file, ref int lastWin32Error)
        {
            return Dalrotia.OE.WinCore.CertificateTools.WinTrustFile.Verify(file, false, WinVerifyTrust, out lastWin32Error);
        }
    }
}

namespace Dalrotia.OE.UiCore.AcpMessageRepository
{
    [DataContract(Name = "custom_icon")]
    public class CustomIconData
    {
        [DataMember(Name = "identifier")]
        public string Identifier { get; set; }

        [DataMember(Name = "path")]
        public string Path { get; set; }

        [DataMember(Name = "signature_path")]
        public string SignaturePath { get; set; }
    }

    /// <summary>
    /// ShowCustomIcon and CustomIcon are separate members, so a status may raise the flag with no
    /// icon or carry an icon with the flag false; readers must check both.
    /// </summary>
    [DataContract(Name = "systray_icon_status")]
    public class ExternalSystrayIconStatus
    {
        [DataMember(Name = "show_custom_icon")]
        public bool ShowCustomIcon { get; set; }

        [DataMember(Name = "custom_icon")]
        public CustomIconData CustomIcon { get; set; }

        [DataMember(Name = "tooltip_text")]
        public string TooltipText { get; set; }
    }

    /// <summary>The status another app (e.g. Spotlight) asked the tray icon to show.</summary>
    public interface IExternalSystrayIconStatusProvider
    {
        /// <summary>
        /// Updated carries no data; handlers read ExternalSystrayIconStatus to get the new value.
        /// </summary>
        event EventHandler Updated;

        ExternalSystrayIconStatus ExternalSystrayIconStatus { get; }
    }

    /// <summary>
    /// This adds the writing side to the read-only provider, so consumers can be given only the
    /// provider.
    /// </summary>
    public interface IExternalSystrayIconStatusStorage : IExternalSystrayIconStatusProvider
    {
        void Store(ExternalSystrayIconStatus status);
    }

    public class ExternalSystrayIconStatusStorage : IExternalSystrayIconStatusStorage
    {
        public event EventHandler Updated;

        /// <summary>
        /// This is null until the first Store. Each later Store replaces the whole object, with no
        /// merging of fields.
        /// </summary>
        public ExternalSystrayIconStatus ExternalSystrayIconStatus { get; private set; }

        public void Store(ExternalSystrayIconStatus status)
        {
            ExternalSystrayIconStatus = status;
            // The event is raised after the assignment, so a handler that reads the property sees
            // the status just stored.
            Updated.SafeInvoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Base of the tray's own repositories: registered on the launcher-ui host of the logged-on user.</summary>
    public abstract class LauncherUiRepository<T> : BaseResourceRepository<T> where T : class
    {
        /// <summary>
        /// This runs before the derived constructor body, so the repository is registered before
        /// the subclass assigns its own fields. The host is fixed once from the logged-on user's
        /// SID. With a null provider nothing is registered.
        /// </summary>
        protected LauncherUiRepository(IGlobalResourceProvider globalResourceProvider, string path)
        {
            globalResourceProvider?.RegisterResourceRepository(this,
                new ResourceLocation { Host = Hosts.LauncherUi(SessionUtils.GetLoggedOnUserSid()), Path = path });
        }

        /// <summary>
        /// This turns a missing resource or missing attributes into a 400 Bad Request, so
        /// subclasses can use the result without null checks.
        /// </summary>
        protected static T Attributes(Resource<T> resource)
        {
            if (resource?.Attributes == null)
            {
                throw new ResourceCreateException(HttpStatusCode.BadRequest, new Error { Detail = "The resource has no attributes." });
            }

            return resource.Attributes;
        }
    }

    /// <summary>POST /systray-icon-status: another app sets or clears the tray's custom icon.</summary>
    public class SystrayIconStatusRepository : LauncherUiRepository<ExternalSystrayIconStatus>
    {
        private readonly IExternalSystrayIconStatusStorage storage;

        public SystrayIconStatusRepository(IGlobalResourceProvider globalResourceProvider, IExternalSystrayIconStatusStorage storage)
            : base(globalResourceProvider, "/systray-icon-status")
        {
            this.storage = storage;
        }

        /// <summary>
        /// The stored status is taken as sent, and the same resource object is returned with no Id
        /// assigned.
        /// </summary>
        public override Resource<ExternalSystrayIconStatus> Create(Resource<ExternalSystrayIconStatus> resource)
        {
            storage.Store(Attributes(resource));
            return resource;
        }

        /// <summary>
        /// The id is only echoed back; every read returns the one current status, whose Attributes
        /// are null before any Create.
        /// </summary>
        public override Resource<ExternalSystrayIconStatus> Read(string id)
        {
            return new Resource<ExternalSystrayIconStatus> { Id = id, Type = "systray_icon_status", Attributes = storage.ExternalSystrayIconStatus };
        }
    }

    /// <summary>POST /executions: the web UI asks the tray to run an open action (start an app, a URI...).</summary>
    public class ExecutionsRepository : LauncherUiRepository<OpenActionData>
    {
        private readonly IOpenActionHandler openActionHandler;

        public ExecutionsRepository(IGlobalResourceProvider globalResourceProvider, IOpenActionHandler openActionHandler)
            : base(globalResourceProvider, "/executions")
        {
            this.openActionHandler = openActionHandler;
        }

        /// <summary>
        /// The handler runs synchronously inside the request, and any exception it throws
        /// propagates to the caller.
        /// </summary>
        public override Resource<OpenActionData> Create(Resource<OpenActionData> resource)
        {
            openActionHandler.Handle(Attributes(resource));
            return resource;
        }
    }

    /// <summary>
    /// The body has no fields; only the POST itself matters.
    /// </summary>
    [DataContract(Name = "restarts")]
    public class RestartData
    {
    }

    /// <summary>POST /restarts: asks the user whether to restart the PC (the question is the tray's resource text).</summary>
    public class RestartsRepository : LauncherUiRepository<RestartData>
    {
        private readonly IRestartComputerTrigger restartComputerTrigger;
        private readonly string restartComputerQuestion;

        public RestartsRepository(IGlobalResourceProvider globalResourceProvider, IRestartComputerTrigger restartComputerTrigger, string restartComputerQuestion)
            : base(globalResourceProvider, "/restarts")
        {
            this.restartComputerTrigger = restartComputerTrigger;
            this.restartComputerQuestion = restartComputerQuestion;
        }

        /// <summary>
        /// This never checks the resource, so even an empty body triggers a restart prompt. Each
        /// POST asks the same fixed question again.
        /// </summary>
        public override Resource<RestartData> Create(Resource<RestartData> resource)
        {
            restartComputerTrigger.InitiateRestart(restartComputerQuestion);
            return resource;
        }
    }

    /// <summary>/elevated_messages: messages the web UI sends to the service's admin pipe.</summary>
    public class ElevatedMessagesRepository : BaseResourceRepository<ElevatedMessage>
    {
        private readonly IAdminMessenger adminMessenger;

        /// <summary>
        /// This class derives straight from BaseResourceRepository, so unlike the
        /// LauncherUiRepository subclasses it registers nothing and only keeps the messenger.
        /// </summary>
        public ElevatedMessagesRepository(IAdminMessenger adminMessenger)
        {
            this.adminMessenger = adminMessenger;
        }

        public override Resource<ElevatedMessage> Create(Resource<ElevatedMessage> resource)
        {
            if (resource?.Attributes == null)
            {
                throw new ResourceCreateException(HttpStatusCode.BadRequest, new Error { Detail = "The resource has no attributes." });
            }

            // The request blocks on the admin pipe, and the deserialized reply is returned as the
            // resource's Id, not in its attributes.
            string reply = adminMessenger.ExecuteRequest(MessageSerializer.SerializeMessage(resource.Attributes.Message));
            resource.Id = MessageSerializer.DeSerializeCommand(reply);
            return resource;
        }
    }
}

namespace Dalrotia.OE.UiCore
{
    using Dalrotia.Acp.Messages;

    /// <summary>Asks the launcher host to open an app's view, as the tray's own default-view request does (POST launcher /views).</summary>
    public class ViewsRequester : IViewsRequester
    {
        private readonly IAcpMessageBroker acpMessageBroker;
        /// <summary>
        /// The logger is created only on the first warning.
        /// </summary>
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        public ViewsRequester(IAcpMessageBroker acpMessageBroker)
        {
            this.acpMessageBroker = acpMessageBroker;
        }

        /// <summary>
        /// The caller's dictionary is copied, never changed. A non-empty path overwrites any "path"
        /// entry: for example, additionalParameters {path: "a"} with path "b" sends "b". A null or
        /// empty path keeps "a".
        /// </summary>
        public void OpenView(string appId, string userSid, Dictionary<string, string> additionalParameters = null, string path = null)
        {
            var parameters = additionalParameters == null ? new Dictionary<string, string>() : new Dictionary<string, string>(additionalParameters);
            if (!string.IsNullOrEmpty(path))
            {
                parameters["path"] = path;
            }

            var request = Request.Create("POST", "launcher", "/views", new Resource<ApplicationUserRelationInformation>
            {
                Type = "app",
                Attributes = new ApplicationUserRelationInformation { Id = appId, UserSid = userSid, AdditionalParameters = parameters }
            });
            // OpenView returns without waiting for the reply. Failures reach only the log, never
            // the caller.
            acpMessageBroker.DispatchRequest(request, response =>
            {
                // Only 200 and 201 count as success; a 204 No Content would also be logged as a
                // warning.
                if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.Created)
                {
                    logger.Value.Warn("Opening the view of '{0}' failed: {1}", appId, response.StatusCode);
                }
            });
        }
    }
}
