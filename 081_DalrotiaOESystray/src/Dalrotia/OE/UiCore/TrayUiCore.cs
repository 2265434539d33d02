// UI-core classes that only the tray creates (WindowFactory, ProgramEntryPoint) and the first
// commit lacks; written from their callers and from MiniGui's (020) older copies where one exists.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Dalrotia.FileDownloader;
using System.Windows.Forms;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using ServiceStack.Text;
using Message = Dalrotia.OE.WinCore.Interface.Message;
using IUriLauncher = Dalrotia.OE.MiniGui.IUriLauncher;

namespace Dalrotia.OE.UiCore
{
    /// <summary>Asks the service to change a component's licence ("SVC.LICENSE.CHANGE"); a refusal is only logged (as MiniGui's copy).</summary>
    public class LicenseChangeHandler : ILicenseChangeHandler
    {
        /// <summary>
        /// The broker is used both to send the change request and to receive the error reply.
        /// </summary>
        private readonly IMessageBroker messageBroker;
        private readonly Dalrotia.OE.WinCore.Interface.IDeviceInformation deviceInformation;
        private readonly System.Lazy<ILogger> logger;

        public LicenseChangeHandler(IMessageBroker messageBroker, Dalrotia.OE.WinCore.Interface.IDeviceInformation deviceInformation, System.Lazy<ILogger> logger)
        {
            this.messageBroker = messageBroker;
            this.deviceInformation = deviceInformation;
            this.logger = logger;
            // The message descriptors are registered before the error handler is subscribed, so an
            // error reply can already be deserialized into its typed form.
            MessageSerializer.RegisterMessages(LicenseChangeMessages.MessageDescriptors);
            // Only the error message has a handler; a successful change produces no callback here.
            messageBroker.RegisterMessageHandler((message, session, acl) => OnError(message), LicenseChangeMessages.ServiceLicenseChangeError);
        }

        public void ChangeLicense(string componentCode, string licenseType)
        {
            // Sent with no response handler, so the outcome surfaces only through the separately
            // registered error handler, and a success stays silent.
            messageBroker.DispatchRequestAsync(Message.CreateRequest(LicenseChangeMessages.ServiceLicenseChange,
                new LicenseChangeMessage(deviceInformation.DeviceId, componentCode, licenseType)), null, null);
        }

        private void OnError(Message message)
        {
            // A message of another type becomes null, and an absent or empty ErrorCode gives the
            // short text; for example, code X logs "Not able to change the license. Reason: X."
            var error = message as Message<LicenseChangeErrorMessage>;
            logger.Value.Error(string.IsNullOrEmpty(error?.Parameters?.ErrorCode)
                ? "Not able to change the license"
                : string.Format("Not able to change the license. Reason: {0}.", error.Parameters.ErrorCode));
        }
    }

    /// <summary>Runs an open action with the executor of its type (as MiniGui's copy).</summary>
    public class OpenActionHandler : IOpenActionHandler
    {
        private readonly IOpenExecutorProvider openActionExecutorProvider;

        public OpenActionHandler(IOpenExecutorProvider openActionExecutorProvider)
        {
            this.openActionExecutorProvider = openActionExecutorProvider;
        }

        public void Handle(OpenActionData openActionData)
        {
            // The null check runs before parsing. Enum.Parse ignores case, so "URI" and "uri" both
            // map to Uri, while an unknown name throws ArgumentException before any executor runs.
            ArgumentValidator.VerifyNotNull(openActionData, "openActionData");
            var type = (OpenActionType)Enum.Parse(typeof(OpenActionType), openActionData.Type, true);
            openActionExecutorProvider.Get(type).Execute(openActionData);
        }
    }

    /// <summary>One executor per open-action type: URIs, programs, and the embedded views of the main window.</summary>
    public class OpenActionExecutorProvider : IOpenExecutorProvider
    {
        /// <summary>
        /// Each executor is built once in the constructor and reused for every action of its type.
        /// </summary>
        private readonly Dictionary<OpenActionType, IOpenActionExecutor> executors = new Dictionary<OpenActionType, IOpenActionExecutor>();

        public OpenActionExecutorProvider(IUriHandler uriHandler, ILauncherMainWindow launcherMainWindow, IEmbeddedWebBrowserWindowsManager embeddedWebBrowserWindowsManager)
        {
            executors[OpenActionType.Uri] = new UriOpenActionExecutor(uriHandler);
            // Executable and shellexecute share one instance, so both types start their path
            // through the shell.
            executors[OpenActionType.Executable] = executors[OpenActionType.shellexecute] = new ExecutableOpenActionExecutor(new ProcessStarter());
            executors[OpenActionType.Embedded] = new EmbeddedOpenActionExecutor(launcherMainWindow, embeddedWebBrowserWindowsManager, uriHandler);
        }

        public IOpenActionExecutor Get(OpenActionType type)
        {
            // Any type without an entry among the four keys set above throws ArgumentException
            // naming that type.
            if (!executors.TryGetValue(type, out var executor))
            {
                throw new ArgumentException(string.Format("Open action '{0}' is not supported.", type), "type");
            }

            return executor;
        }
    }

    public class UriOpenActionExecutor : IOpenActionExecutor
    {
        private readonly IUriHandler uriHandler;

        public UriOpenActionExecutor(IUriHandler uriHandler)
        {
            this.uriHandler = uriHandler;
        }

        public void Execute(OpenActionData openActionData)
        {
            // new Uri throws on a null or relative value, so a malformed action fails here before
            // reaching the handler.
            uriHandler.Handle(new Uri(openActionData.Value.Uri));
        }
    }

    public class ExecutableOpenActionExecutor : IOpenActionExecutor
    {
        private readonly IProcessStarter processStarter;

        public ExecutableOpenActionExecutor(IProcessStarter processStarter)
        {
            this.processStarter = processStarter;
        }

        public void Execute(OpenActionData openActionData)
        {
            // UseShellExecute lets Path name a document as well as a program; null Arguments
            // becomes an empty string.
            processStarter.Start(new ProcessStartInfo(openActionData.Value.Path, openActionData.Value.Arguments ?? string.Empty) { UseShellExecute = true });
        }
    }

    /// <summary>The product's own aoe:// links go to the AOE handler; web pages open in the browser.</summary>
    public class UriHandler : IUriHandler
    {
        private readonly IAoeUriHandler aoeUriHandler;
        private readonly IUriLauncher uriLauncher;

        public UriHandler(IAoeUriHandler aoeUriHandler, IUriLauncher uriLauncher)
        {
            this.aoeUriHandler = aoeUriHandler;
            this.uriLauncher = uriLauncher;
        }

        public bool IsDalrotiaProtocol(Uri uri)
        {
            // Only the scheme decides, and "aoe" matches in any letter case.
            return string.Equals(uri.Scheme, "aoe", StringComparison.OrdinalIgnoreCase);
        }

        public bool Handle(Uri uri)
        {
            return Handle(uri, null);
        }

        public bool Handle(Uri uri, ILauncherWindow targetWindow)
        {
            // The checks run in this order: aoe links, then file URIs, then https. Any other
            // scheme, plain http included, returns false and nothing is opened.
            if (IsDalrotiaProtocol(uri))
            {
                aoeUriHandler.Handle(uri, targetWindow);
                return true;
            }

            if (uri.IsFile)
            {
                uriLauncher.OpenLocalWebPage(uri);
                return true;
            }

            if (uri.Scheme == Uri.UriSchemeHttps)
            {
                uriLauncher.OpenSecureWebPage(uri);
                return true;
            }

            return false;
        }
    }

    /// <summary>Asks the user, then requests the restart from the service ("SVC.RESTART_REQUEST", as MiniGui's copy).</summary>
    public class RestartComputerTrigger : IRestartComputerTrigger
    {
        private readonly IMessageBroker messageBroker;

        public RestartComputerTrigger(IMessageBroker messageBroker)
        {
            this.messageBroker = messageBroker;
        }

        public void InitiateRestart(string restartComputerQuestion)
        {
            // Nothing is sent unless the user clicks Yes, and the dialog blocks the calling thread
            // until it is answered.
            if (MessageBox.Show(restartComputerQuestion, "Dalrotia Launcher", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                // Sent as a notification, so the tray gets no reply on whether the restart
                // happens.
                messageBroker.DispatchNotificationAsync(Message.CreateNotification("SVC.RESTART_REQUEST"), null);
            }
        }
    }

    /// <summary>Starts a service's quick action over ACP (PUT &lt;service&gt;/quickactions), as the tray's antivirus menu does.</summary>
    public class SpecialActionExecutor : ISpecialActionExecutor
    {
        private readonly IAcpMessageBroker acpMessageBroker;

        public SpecialActionExecutor(IAcpMessageBroker acpMessageBroker)
        {
            this.acpMessageBroker = acpMessageBroker;
        }

        public void StartSpecialActionAsync(string serviceId, string userSid, string actionId)
        {
            // The attributes are built by serializing a string dictionary and reparsing it as a
            // JsonObject, producing {"action":"<actionId>","user_sid":"<userSid>"}.
            var resource = new Resource<JsonObject>
            {
                Type = "quickactions",
                Attributes = JsonObject.Parse(JsonSerializer.SerializeToString(new Dictionary<string, string> { { "action", actionId }, { "user_sid", userSid } }))
            };
            // The response callback does nothing, so the caller never learns whether the action
            // started.
            acpMessageBroker.DispatchRequest(Request.Create("PUT", serviceId, "/quickactions", resource), response => { });
        }
    }

    /// <summary>
    /// AOE calls that come from the backend through the service ("AOE.CALL"): parsed like aoe:// links, run on the
    /// main window, answered with "AOE.CALL.SUCCESS" or "AOE.CALL.ERROR".
    /// </summary>
    public class AoeCallMessageHandler
    {
        private readonly IAoeProtocolHandler aoeProtocolHandler;
        private readonly IMessageBroker messageBroker;
        private readonly ILauncherMainWindow launcherMainWindow;
        private readonly IAoeProtocolParser aoeProtocolParser;

        public AoeCallMessageHandler(IAoeProtocolHandler aoeProtocolHandler, IMessageBroker messageBroker, ILauncherMainWindow launcherMainWindow, IAoeProtocolParser aoeProtocolParser)
        {
            this.aoeProtocolHandler = aoeProtocolHandler;
            this.messageBroker = messageBroker;
            this.launcherMainWindow = launcherMainWindow;
            this.aoeProtocolParser = aoeProtocolParser;
            // Registering the descriptor lets AOE.CALL payloads deserialize as AoeCallData before
            // Handle reads their parameter.
            MessageSerializer.RegisterMessage(new MessageDescriptor("AOE.CALL", typeof(AoeCallData)));
            messageBroker.RegisterMessageHandler((message, session, acl) => Handle(message), "AOE.CALL");
        }

        private void Handle(Message message)
        {
            try
            {
                aoeProtocolParser.Parse(Message<AoeCallData>.GetParameter(message), out var command, out var parameters);
                // The reply is sent from the completion callback, so it can arrive after Handle
                // returns; Succeeded maps to AOE.CALL.SUCCESS and every other result to
                // AOE.CALL.ERROR.
                aoeProtocolHandler.ExecuteCommand(command, parameters, launcherMainWindow, result => Reply(message,
                    result == ExecuteAoeCommandResult.Succeeded ? "AOE.CALL.SUCCESS" : "AOE.CALL.ERROR"));
            }
            catch (AoeCommandParseException)
            {
                // Only parse failures are answered here; an exception thrown by ExecuteCommand
                // itself propagates with no reply.
                Reply(message, "AOE.CALL.ERROR");
            }
        }

        private void Reply(Message message, string response)
        {
            // The response carries the request's Id, which ties the reply to its call.
            messageBroker.DispatchResponseAsync(Message.CreateResponse(message.Id, response), null);
        }
    }

    /// <summary>
    /// Push-to-accept commands: the backend offers a program (an https "url", optional "arguments"); once the user accepted
    /// it in the UI it is downloaded to a temporary folder and started. A prompt closed with a "_result" other than
    /// "accepted" ends the call as failed.
    /// </summary>
    public class AcceptRemoteCommandHandler : IAcceptRemoteCommandHandler
    {
        private readonly IFileDownloaderFactory fileDownloaderFactory;
        private readonly IProcessStarter processStarter;
        private readonly ISystemIOWrapper systemIO;
        private readonly IMessageBroker messageBroker;

        public AcceptRemoteCommandHandler(IFileDownloaderFactory fileDownloaderFactory, IProcessStarter processStarter, ISystemIOWrapper systemIO, IMessageBroker messageBroker)
        {
            this.fileDownloaderFactory = fileDownloaderFactory;
            this.processStarter = processStarter;
            this.systemIO = systemIO;
            this.messageBroker = messageBroker;
        }

        public void ExecuteCommand(IDictionary<string, string> parameters, AoeCallFinishedAction finishedAction)
        {
            if (!parameters.TryGetValue("url", out var url) || !Uri.TryCreate(url, UriKind.Absolute, out var source) || source.Scheme != Uri.UriSchemeHttps)
            {
                finishedAction(ExecuteAoeCommandResult.Failed);
                return;
            }

            // A fresh GUID folder under the temp path keeps concurrent downloads with the same
            // file name apart.
            string directory = Path.Combine(Path.GetTempPath(), "Dalrotia", Guid.NewGuid().ToString("N"));
            systemIO.CreateDirectory(directory);
            string file = Path.Combine(directory, Path.GetFileName(source.LocalPath));
            parameters.TryGetValue("arguments", out var arguments);
            IFileDownloader downloader = fileDownloaderFactory.Create(false);
            // Subscribed before the download starts, so even a quick completion is seen.
            downloader.DownloadFileCompleted += (sender, args) =>
            {
                downloader.Dispose();
                // The program starts only if the download succeeded, the file exists and the
                // starter returns a process; the checks short-circuit, and any failing step
                // reports Failed.
                var started = args.State == CompletedState.Succeeded && systemIO.FileExists(file) && processStarter.Start(file, arguments ?? string.Empty) != null;
                finishedAction(started ? ExecuteAoeCommandResult.Succeeded : ExecuteAoeCommandResult.Failed);
            };
            downloader.DownloadFileAsync(source, file);
        }

        public void CloseEventHandler(IDictionary<string, string> parameters, AoeCallFinishedAction finishedAction)
        {
            // The indexer throws KeyNotFoundException when _result is absent, and any value other
            // than exactly "accepted", letter case included, reports Failed.
            finishedAction(parameters["_result"] == "accepted" ? ExecuteAoeCommandResult.Succeeded : ExecuteAoeCommandResult.Failed);
        }
    }

    /// <summary>Shows HTML notifications on the tray's UI thread; knows whether a full-screen window is in front.</summary>
    public class NotificationInvoker : INotificationInvoker
    {
        public void ShowHtmlNotificationOnUiThread(HtmlNotificationParameter htmlNotificationParameter, Action<HtmlNotificationParameter> showHtmlNotificationWindow)
        {
            // The parameter is captured in the closure, so the window action runs on the UI thread
            // with the same object the caller passed.
            UiThreadHelper.InvokeUiThread(() => showHtmlNotificationWindow(htmlNotificationParameter));
        }

        public bool IsActiveWindowFullScreen()
        {
            try
            {
                IntPtr window = NativeMethods.GetForegroundWindow();
                // No foreground window, or a failed GetWindowRect, counts as not full screen.
                if (window == IntPtr.Zero || !NativeMethods.GetWindowRect(window, out var rect))
                {
                    return false;
                }

                // Compares against the bounds of the monitor that holds the window. On a 1920x1080
                // screen, a window spanning 0,0 to 1920,1080 or more counts as full screen, while
                // one whose bottom stops at 1040 does not.
                var bounds = Screen.FromHandle(window).Bounds;
                return rect.Left <= bounds.Left && rect.Top <= bounds.Top && rect.Right >= bounds.Right && rect.Bottom >= bounds.Bottom;
            }
            catch (Exception)
            {
                return false; // no user32 here
            }
        }

        private static class NativeMethods
        {
            /// <summary>
            /// The layout mirrors the native RECT: four ints in Left, Top, Right, Bottom order.
            /// </summary>
            [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
            public struct Rect { public int Left, Top, Right, Bottom; }

            [System.Runtime.InteropServices.DllImport("user32.dll")]
            public static extern IntPtr GetForegroundWindow();

            [System.Runtime.InteropServices.DllImport("user32.dll")]
            public static extern bool GetWindowRect(IntPtr window, out Rect rect);
        }
    }

    /// <summary>Fetches a notification's HTML template (web or local file) and fills its {{placeholders}}.</summary>
    public class HtmlTemplateResolver : IHtmlTemplateResolver
    {
        private readonly IFileDownloaderFactory fileDownloaderFactory;

        public HtmlTemplateResolver(IFileDownloaderFactory fileDownloaderFactory)
        {
            this.fileDownloaderFactory = fileDownloaderFactory;
        }

        public void CreateHtmlContentFromTemplateAsync(string uri, Dictionary<string, string> parameters, Action<string> asyncCallback)
        {
            var source = new Uri(uri);
            // Local templates are read synchronously and the callback runs before this method
            // returns; remote ones call back later, from the download's completion.
            if (source.IsFile)
            {
                asyncCallback(Fill(File.ReadAllText(source.LocalPath), parameters));
                return;
            }

            // Each remote template gets its own GUID-named .html file under the temp folder, so
            // parallel requests never share a file.
            string file = Path.Combine(Path.GetTempPath(), "Dalrotia", Guid.NewGuid().ToString("N") + ".html");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            IFileDownloader downloader = fileDownloaderFactory.Create(true);
            downloader.DownloadFileCompleted += (sender, args) =>
            {
                downloader.Dispose();
                // A failed download passes null to the callback instead of HTML, so callers must
                // handle null.
                asyncCallback(args.State == CompletedState.Succeeded ? Fill(File.ReadAllText(file), parameters) : null);
            };
            downloader.DownloadFileAsync(source, file);
        }

        private static string Fill(string template, Dictionary<string, string> parameters)
        {
            // Null parameters become an empty dictionary, so the template still compiles, with
            // every placeholder given no value.
            return MustacheTemplate.FromString(template).Compile(parameters ?? new Dictionary<string, string>());
        }
    }

    /// <summary>
    /// Opens URIs for the tray's UI: "embedded" targets in the tray's own browser windows, the product's aoe:// links
    /// through the URI handler, other pages in the user's browser (MiniGui's copy did this inside its DashboardAccessor).
    /// </summary>
    public class UriOpener : IUriOpener
    {
        private readonly IEmbeddedWebBrowserWindowsManager embeddedWebBrowserWindowsManager;
        private readonly IUriLauncher uriLauncher;
        private readonly ISystemIOWrapper systemIO;
        private readonly Dalrotia.OE.WinCore.ILauncherReadyInidicator launcherReadyIndicator;
        /// <summary>
        /// Null until SetUriHandler is called; until then, OpenUri sends every non-embedded URI
        /// straight to the browser.
        /// </summary>
        private IUriHandler uriHandler;

        public UriOpener(IEmbeddedWebBrowserWindowsManager embeddedWebBrowserWindowsManager, IUriLauncher uriLauncher, ISystemIOWrapper systemIO,
            Dalrotia.OE.WinCore.ILauncherReadyInidicator launcherReadyIndicator)
        {
            this.embeddedWebBrowserWindowsManager = embeddedWebBrowserWindowsManager;
            this.uriLauncher = uriLauncher;
            this.systemIO = systemIO;
            this.launcherReadyIndicator = launcherReadyIndicator;
        }

        public void SetUriHandler(IUriHandler uriHandler)
        {
            this.uriHandler = uriHandler;
        }

        public void OpenUri(string rawUri)
        {
            // A null target and windowId, with default(WindowPosition), make this a non-embedded
            // open.
            OpenUri(rawUri, null, null, default(WindowPosition));
        }

        public void OpenUri(string rawUri, string target, string windowId, WindowPosition windowPosition)
        {
            var uri = new Uri(rawUri);
            // Only an exact, case-sensitive "embedded" goes to the tray's browser windows.
            // Otherwise the URI handler gets the first try, and the browser opens anything it
            // returns false for, such as plain http.
            if (target == "embedded")
            {
                embeddedWebBrowserWindowsManager.Show(uri, uriHandler, windowId, windowPosition);
            }
            else if (uriHandler == null || !uriHandler.Handle(uri))
            {
                uriLauncher.OpenSecureWebPage(uri);
            }
        }

        /// <summary>The installation's pages\&lt;culture&gt;\connection_error.html, else the en-US one.</summary>
        public void OpenConnectionErrorPage()
        {
            // With culture de-DE, for example, the path is pages\de-DE\connection_error.html under
            // the installation directory; the en-US fallback is opened without an existence check.
            var page = OeProductInfo.Instance.MakeFullPathInInstallationDirectory($"pages\\{OeProductInfo.Instance.Culture.Name}\\connection_error.html");
            if (!systemIO.FileExists(page))
            {
                page = OeProductInfo.Instance.MakeFullPathInInstallationDirectory(@"pages\en-US\connection_error.html");
            }

            uriLauncher.OpenLocalWebPage(new Uri(page, UriKind.Absolute));
        }

        /// <summary>Pages opened in the browser mark the launcher as ready; embedded ones do not.</summary>
        public void SetLauncherReady(string target, string rawUri)
        {
            // Uses the same exact "embedded" comparison as OpenUri, so the two agree on which
            // opens count as in the browser.
            if (target != "embedded")
            {
                launcherReadyIndicator.SetReady();
            }
        }
    }

    /// <summary>The web page of a section: login, payment and after-install pages have their own URL resources; the others are dashboard pages.</summary>
    public class ConnectWebAccessorFactory : IConnectWebAccessorFactory
    {
        private readonly Dictionary<string, IConnectWebAccessor> accessors;
        /// <summary>
        /// Returned for every section that has no entry in the table.
        /// </summary>
        private readonly IConnectWebAccessor dashboardUrlsHandler;

        public ConnectWebAccessorFactory(IDashboardAccessor dashboardAccessor, IConnectWebAccessor paymentUrlsHandler, IConnectWebAccessor loginUrlsHandler,
            IConnectWebAccessor dashboardUrlsHandler, IConnectWebAccessor afterInstallUrlsHandler)
        {
            this.dashboardUrlsHandler = dashboardUrlsHandler;
            // Section names match case-insensitively, so "Login" finds the login handler.
            accessors = new Dictionary<string, IConnectWebAccessor>(StringComparer.OrdinalIgnoreCase)
            {
                { "login", loginUrlsHandler },
                { "payment", paymentUrlsHandler },
                { "afterinstall", afterInstallUrlsHandler }
            };
        }

        public IConnectWebAccessor GetAccessor(string section)
        {
            // A null or unknown section, such as "settings", falls back to the dashboard handler,
            // so this method never returns null as long as that handler was supplied.
            return section != null && accessors.TryGetValue(section, out var accessor) ? accessor : dashboardUrlsHandler;
        }
    }
}
