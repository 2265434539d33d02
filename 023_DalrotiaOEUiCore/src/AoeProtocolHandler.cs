/*
 * Carries out AOE commands that have already been parsed into an AoeCommand and a string parameter
 * dictionary, turning each one into a window operation, a view request, a deployment, a license
 * change, a special action, a dashboard launch or a broker request. ExecuteCommand is the single
 * entry point: it runs the matching private helper and then reports Succeeded or Failed through
 * the finishedAction callback. For Close with a "_result" parameter and for AcceptRemote, the
 * callback is handed to acceptRemoteCommandHandler instead. Initialize must supply the main window
 * before OpenMiniGui is handled. Hide, close, minimize and show are marshalled through
 * UiThreadHelper, while move and resize act directly.
 */
namespace Dalrotia.OE.UiCore
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Security.Authentication;

    using Dalrotia.Acp;
    using Dalrotia.Acp.Messages;
    using Dalrotia.Acp.Messages.JsonApi;

    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Extensions;
    using Dalrotia.OE.WinCore.Interface;
    using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
    using Dalrotia.OE.WinCore.Utility;

    /// <summary>
    /// All collaborators arrive through the constructor and are never replaced; only
    /// launcherMainWindow is assigned later, by Initialize.
    /// </summary>
    public class AoeProtocolHandler : IAoeProtocolHandler
    {
        /// <summary>
        /// Thin P/Invoke wrapper over user32 SendMessage, used only by MoveWindow together with the
        /// message constants below.
        /// </summary>
        internal class NativeMethods
        {
            internal const int SC_MOVE = 0xF010;

            /// <summary>
            /// Sends the message.
            /// </summary>
            /// <param name="hWnd">
            /// The h wnd.
            /// </param>
            /// <param name="Msg">
            /// The MSG.
            /// </param>
            /// <param name="wParam">
            /// The w param.
            /// </param>
            /// <param name="lParam">
            /// The l param.
            /// </param>
            /// <returns>
            /// The <see cref="IntPtr"/>.
            /// </returns>
            [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
            public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

            /// <summary>
            /// Standard Windows system-command message; its wParam selects the command, here a
            /// move.
            /// </summary>
            public const int WM_SYSCOMMAND = 0x0112;

            /// <summary>
            /// Standard left-button-release message, 0x0202.
            /// </summary>
            public const int WM_LBUTTONUP = 514;
            /// <summary>
            /// 61458 is 0xF012, which is SC_MOVE (0xF010) with low bits set; Windows reserves the
            /// four low-order bits of a WM_SYSCOMMAND wParam for its own use, so the command is
            /// still handled as a move.
            /// </summary>
            public const int SC_MOUSEMOVE = 61458;
        }

        /// <summary>
        /// The view requester. Responsible to dispatch open view requests.
        /// </summary>
        private readonly IViewsRequester viewsRequester;

        /// <summary>
        /// Receives LicenseChange commands once both required keys are present.
        /// </summary>
        private readonly ILicenseChangeHandler licenseChangeHandler;

        /// <summary>
        /// Handles AcceptRemote commands and any Close that carries "_result"; in both cases it
        /// becomes responsible for calling finishedAction.
        /// </summary>
        private readonly IAcceptRemoteCommandHandler acceptRemoteCommandHandler;

        /// <summary>
        /// Runs the deployment for RequestServiceDeployment, receiving the service, the source and
        /// the remaining parameters.
        /// </summary>
        private readonly IInstallActionExecutor deployInstallActionExecutor;

        /// <summary>
        /// Starts special actions; its result is not awaited here.
        /// </summary>
        private readonly ISpecialActionExecutor specialActionExecutor;

        /// <summary>
        /// Supplies a web accessor chosen by dashboard section for OpenDashboardUrl.
        /// </summary>
        private readonly IConnectWebAccessorFactory connectWebAccessorFactory;

        /// <summary>
        /// Used only by DeploySpotlight to send its request.
        /// </summary>
        private readonly IAcpMessageBroker messageBroker;

        /// <summary>
        /// The main window for the UI.
        /// </summary>
        private ILauncherMainWindow launcherMainWindow;

        /// <summary>
        /// The logger.
        /// </summary>
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        /// <summary>
        /// Only stores references and does no null checks, so a missing dependency fails only when
        /// a command that needs it arrives.
        /// </summary>
        public AoeProtocolHandler(IViewsRequester viewsRequester, IAcceptRemoteCommandHandler acceptRemoteCommandHandler, ILicenseChangeHandler licenseChangeHandler, IInstallActionExecutor deployInstallActionExecutor, ISpecialActionExecutor specialActionExecutor, IConnectWebAccessorFactory connectWebAccessorFactory, IAcpMessageBroker messageBroker)
        {
            this.viewsRequester = viewsRequester;
            this.acceptRemoteCommandHandler = acceptRemoteCommandHandler;
            this.licenseChangeHandler = licenseChangeHandler;
            this.deployInstallActionExecutor = deployInstallActionExecutor;
            this.specialActionExecutor = specialActionExecutor;
            this.connectWebAccessorFactory = connectWebAccessorFactory;
            this.messageBroker = messageBroker;
        }

        /// <summary>
        /// Initializes the protocol handler component.
        /// </summary>
        /// <param name="mainWindow">The launcher main window that show or hide the entire launcher UI.</param>
        public void Initialize(ILauncherMainWindow mainWindow)
        {
            // OpenGui reads this field inside its UI-thread delegate, so OpenMiniGui needs
            // Initialize to have run first.
            this.launcherMainWindow = mainWindow;
        }

        /// <summary>
        /// Executes a AOE command based on the input parameters.
        /// </summary>
        /// <param name="aoeCommand">The AOE command.</param>
        /// <param name="parameters">The command parameters.</param>
        /// <param name="targetWindow">The target window.</param>
        /// <param name="finishedAction">The finished action.</param>
        public void ExecuteCommand(AoeCommand aoeCommand, IDictionary<string, string> parameters, ILauncherWindow targetWindow, AoeCallFinishedAction finishedAction)
        {
            // If a helper throws, for example because parameters is null in ChangeLicense or
            // targetWindow is null in MoveWindow, the exception leaves this method and
            // finishedAction is not called.
            switch (aoeCommand)
            {
                case AoeCommand.Close:
                    // The window is closed or hidden before any "_result" handling, so the close
                    // takes effect even when that handler later reports failure.
                    this.CloseWindow(targetWindow);

                    // parameters must not be null here, because ContainsKey is called on it
                    // directly.
                    if (parameters.ContainsKey("_result"))
                    {
                        // Ownership of the callback passes on; this method calls finishedAction no
                        // further for this command.
                        this.acceptRemoteCommandHandler.CloseEventHandler(parameters, finishedAction);
                    }
                    else
                    {
                        finishedAction(ExecuteAoeCommandResult.Succeeded);
                    }

                    break;

                case AoeCommand.Move:
                    this.MoveWindow(targetWindow);
                    // Reported as succeeded without looking at the SendMessage return values.
                    finishedAction(ExecuteAoeCommandResult.Succeeded);          
                    break;

                case AoeCommand.Minimize:
                    this.MinimizeWindow(targetWindow);
                    finishedAction(ExecuteAoeCommandResult.Succeeded);
                    break;

                case AoeCommand.OpenDashboardUrl:
                    // Reported as succeeded whatever the accessor does, even when no parameter was
                    // given.
                    this.OpenDashboardUrl(parameters);
                    finishedAction(ExecuteAoeCommandResult.Succeeded);
                    break;

                case AoeCommand.OpenMiniGui:
                    this.OpenGui();
                    finishedAction(ExecuteAoeCommandResult.Succeeded);
                    break;

                case AoeCommand.ShowGui:
                    var showGuiResult = this.ShowGui(parameters);
                    // Fails only when parameters is null or has no "service" entry.
                    finishedAction(showGuiResult ? ExecuteAoeCommandResult.Succeeded : ExecuteAoeCommandResult.Failed);
                    break;

                case AoeCommand.RequestServiceDeployment:
                    var deploy = this.RequestServiceDeployment(parameters);
                    // Fails only when no service name is found; the executor's outcome is not
                    // examined.
                    finishedAction(deploy ? ExecuteAoeCommandResult.Succeeded : ExecuteAoeCommandResult.Failed);
                    break;

                case AoeCommand.AcceptRemote:
                    // Only the accept-remote handler reports the result for this command.
                    this.acceptRemoteCommandHandler.ExecuteCommand(parameters, finishedAction);
                    break;

                case AoeCommand.Resize:
                    // ResizeWindow catches its own errors, so a bad width or height is logged and
                    // still reported as succeeded.
                    this.ResizeWindow(targetWindow, parameters);
                    finishedAction(ExecuteAoeCommandResult.Succeeded);
                    break;

                case AoeCommand.LicenseChange:
                    // Missing keys are only logged, so this case also reports success.
                    this.ChangeLicense(parameters);
                    finishedAction(ExecuteAoeCommandResult.Succeeded);
                    break;

                case AoeCommand.ExecuteSpecialAction:
                    // Success is reported even when service or action is missing, and before the
                    // started action finishes.
                    this.ExecuteSpecialAction(parameters);
                    finishedAction(ExecuteAoeCommandResult.Succeeded);
                    break;

                case AoeCommand.Undefined:
                    finishedAction(ExecuteAoeCommandResult.Failed);
                    break;
                
                case AoeCommand.DeploySpotlight:
                    this.DeploySpotlight();
                    finishedAction(ExecuteAoeCommandResult.Succeeded);
                    break;

                default:
                    // Reached for any enum value without a case, including numbers outside the
                    // defined members.
                    this.logger.Value.Error("The AoeCommand '{0}' was not handled.", aoeCommand);
                    finishedAction(ExecuteAoeCommandResult.Failed);
                    break;
            }
        }

        /// <summary>
        /// Needs both "service" and "action"; if either is missing it returns silently, without
        /// logging, and the caller still reports success.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        private void ExecuteSpecialAction(IDictionary<string, string> parameters)
        {
            var service = this.GetServiceName(parameters);

            if (service == null)
            {
                return;
            }

            var action = this.GetAction(parameters);

            if (action == null)
            {
                return;
            }

            // The action is started for the SID of the user logged on to the session, not taken
            // from the parameters.
            var user = SessionUtils.GetLoggedOnUserSid();
            specialActionExecutor.StartSpecialActionAsync(service, user, action);
        }

        private void ChangeLicense(IDictionary<string, string> parameters)
        {
            // Both keys are required; their values are passed on as given, even if empty.
            if (parameters.ContainsKey("componentcode") && parameters.ContainsKey("licensetype"))
            {
                this.licenseChangeHandler.ChangeLicense(parameters["componentcode"], parameters["licensetype"]);
            }
            else
            {
                this.logger.Value.Error("Not able to do an LicenseChange. AOE-AoeCommand not completed. ComponentCode or LicenseType is missing.");
            }
        }

        /// <summary>
        /// Returns false only for a missing service; any other outcome counts as true once Execute
        /// has been called.
        /// </summary>
        private bool RequestServiceDeployment(IDictionary<string, string> parameters)
        {
            var service = this.GetServiceName(parameters);

            if (service == null)
            {
                return false;
            }

            var deploySource = this.GetDeploySource(parameters);

            // A missing or empty "deploysource" falls back to "aoe"; for example {service=x,
            // deploysource=""} deploys x with source "aoe".
            if (string.IsNullOrEmpty(deploySource))
            {
                deploySource = "aoe";
            }
 
            // Builds a new dictionary without the two keys already passed as arguments, so the
            // executor gets only extra settings and cannot alter the caller's dictionary;
            // {service=a, deploysource=b, foo=1} becomes {foo=1}. The keys are compared exactly,
            // so "Service" would remain.
            var parametersCopy = parameters.Where(p => p.Key != "service").Where(p => p.Key != "deploysource")
                .ToDictionary(p => p.Key, p => p.Value);       

            this.deployInstallActionExecutor.Execute(service, deploySource, parametersCopy);

            return true;
        }

        private void ResizeWindow(ILauncherWindow targetWindow, IDictionary<string, string> parameters)
        {
            try
            {
                // A missing key, a non-numeric value under the current culture, or a null
                // targetWindow all throw inside this try and end up as one warning.
                var width = int.Parse(parameters["width"]);
                var height = int.Parse(parameters["height"]);
                targetWindow.SetWindowPlacement(width, height);
            }
            catch (Exception ex)
            {
                this.logger.Value.Warn("ResizeWindow failed. {0}", ex);
            }
        }

        /// <summary>
        /// Has no null check, unlike the other window helpers. The first message starts a system
        /// move of the target window; the second then sends it a left-button release.
        /// </summary>
        private void MoveWindow(ILauncherWindow targetWindow)
        {
            NativeMethods.SendMessage(targetWindow.Handle, NativeMethods.WM_SYSCOMMAND,
                (IntPtr)NativeMethods.SC_MOUSEMOVE, IntPtr.Zero);
            NativeMethods.SendMessage(targetWindow.Handle, NativeMethods.WM_LBUTTONUP, IntPtr.Zero, IntPtr.Zero);
        }

        private void CloseWindow(ILauncherWindow targetWindow)
        {
            if (targetWindow == null)
            {
                return;
            }

            // The main window is only hidden, so OpenMiniGui can show the same instance again; any
            // other window is closed.
            if (targetWindow is ILauncherMainWindow)
            {
                UiThreadHelper.InvokeUiThread(targetWindow.Hide);
            }
            else
            {
                UiThreadHelper.InvokeUiThread(targetWindow.Close);
            }
        }

        private void MinimizeWindow(ILauncherWindow targetWindow)
        {
            // A null window, as given for global commands, is ignored without error.
            if (targetWindow != null)
            {
                UiThreadHelper.InvokeUiThread(targetWindow.Minimize);
            }
        }

        private void OpenGui()
        {
            // The field is read when the delegate runs on the UI thread, not when OpenGui is
            // called.
            UiThreadHelper.InvokeUiThread(() => { 
                this.launcherMainWindow.Show(); 
            });
        }

        private void OpenDashboardUrl(IDictionary<string, string> parameters)
        {
            // Every missing key yields null. Keys are looked up exactly as spelled, including the
            // mixed-case "windowPosition".
            var openDashboardParameters = new ConnectWebParameters
            {
                Section = parameters.GetValueOrDefault("section", null),
                Service = parameters.GetValueOrDefault("service", null),
                Slider = parameters.GetValueOrDefault("slider", null),
                Lightbox = parameters.GetValueOrDefault("lightbox", null),
                Target = parameters.GetValueOrDefault("target", null),
                WindowId = parameters.GetValueOrDefault("windowid", null),
                ProductAcronym = parameters.GetValueOrDefault("product_acronym", null),
                WindowPosition = parameters.GetValueOrDefault("windowPosition", null),
                Source = parameters.GetValueOrDefault("source", null),
                Upgrade = parameters.GetValueOrDefault("upgrade", null),
                XaParams = GetXaParams(parameters)
            };

            // ExtraParams is touched only if "bundleid" or "device" is present, and the values are
            // stored under "bundleId" and "device".
            this.UpdateExtraParams(openDashboardParameters, "bundleId", parameters.GetValueOrDefault("bundleid", null));
            this.UpdateExtraParams(openDashboardParameters, "device", parameters.GetValueOrDefault("device", null));

            // The accessor is chosen by Section, which is null when no "section" was given.
            this.connectWebAccessorFactory.GetAccessor(openDashboardParameters.Section).Open(openDashboardParameters);
        }

        private Dictionary<string, string> GetXaParams(IDictionary<string, string> parameters)
        {
            // The prefix test ignores case and the keys keep their original spelling; {X-A-id=5,
            // section=s} yields {X-A-id=5}.
            return parameters.Where(
                parameter => parameter.Key.StartsWith("x-a-", true, CultureInfo.InvariantCulture))
                .ToDictionary(parameter => parameter.Key, parameter => parameter.Value);
        }

        private void UpdateExtraParams(ConnectWebParameters openDashboardParameters, string parameterName, string parameterValue)
        {
            if (parameterValue == null)
            {
                return;
            }

            if(openDashboardParameters.ExtraParams == null)
            {
                openDashboardParameters.ExtraParams = new Dictionary<string, string>();
            }

            // Add throws if the name already exists; the two calls in OpenDashboardUrl use
            // different names, so they never collide with each other.
            openDashboardParameters.ExtraParams.Add(parameterName, parameterValue);
        }

        private bool ShowGui(IDictionary<string, string> parameters)
        {
            // Unlike other paths, this guard lets ShowGui report Failed instead of throwing on
            // null parameters.
            if (parameters == null)
            {
                return false;
            }

            var service = this.GetServiceName(parameters);

            if (service == null)
            {
                this.logger.Value.Error("Not possible to open view, parameter 'service' was not provided.");
                return false;
            }
            
            // The view is opened for the session's logged-on user, like special actions.
            var userSid = SessionUtils.GetLoggedOnUserSid();
            this.viewsRequester.OpenView(service, userSid);

             return true;
        }

        private void DeploySpotlight()
        {
            // Builds a POST request for "/actions", with the fixed argument "launcher", carrying
            // an "actions" resource whose Id and Command are both DeploySpotlight.
            var request = Request.Create<Actions>("POST", "launcher", "/actions",
                new Resource<Actions> { Id = "DeploySpotlight", Type = "actions", Attributes = new Actions { Command = "DeploySpotlight" } });

            // The response callback is empty, so the command counts as succeeded once dispatched,
            // whatever the reply.
            messageBroker.DispatchRequest(request, delegate(Response response){});
        }

        /// <summary>
        /// Tries to extract the service name from a key/value parameter dictionary.
        /// </summary>
        /// <param name="parameters">A key/value parameter dictionary.</param>
        /// <returns>The service name, or <see langword="null"/> if unable to extract the service name.</returns>
        private string GetServiceName(IDictionary<string, string> parameters)
        {
            if (parameters == null)
            {
                return null;
            }

            // An empty string is returned as is and counts as a service name in every caller; only
            // the deploy source is checked with IsNullOrEmpty.
            return parameters.GetValueOrDefault("service");
        }

        /// <summary>
        /// Tries to extract the deploy source from the parameter dictionary.
        /// </summary>
        /// <param name="parameters">A key/value parameter dictionary.</param>
        /// <returns>The deploysource name, or <see langword="null"/> if unable to extract the service name.</returns>
        private string GetDeploySource(IDictionary<string, string> parameters)
        {
            if (parameters == null)
            {
                return null;
            }

            return parameters.GetValueOrDefault("deploysource");
        }

        /// <summary>
        /// Same null guard as the other getters; the value is used only by ExecuteSpecialAction.
        /// </summary>
        private string GetAction(IDictionary<string, string> parameters)
        {
            if (parameters == null)
            {
                return null;
            }

            return parameters.GetValueOrDefault("action");
        }
    }
}
