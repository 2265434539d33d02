/*
 * Wraps a silent backup setup run and gates it on the user being registered.
 * PreInstallConditionCheck reports true at once when offline. When a token exists it waits for the
 * next connection-state change and checks again. Otherwise it asks the logged-on user's session to
 * show a registration page and registers itself for the success and failure replies, which
 * HandleMessage turns into the result before dropping those handlers; with no logged-on user it
 * reports false at once. After a successful setup the backup program is started in the user's
 * session.
 */
using System;
using System.Linq;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Extensions;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    public class BackupInstaller : ICustomInstaller, IMessageHandler
    {
        private readonly Dalrotia.OE.Communicator.Interface.ICommunicator communicator;

        private IProcessController processController;

        public BackupInstaller(Dalrotia.OE.Communicator.Interface.ICommunicator communicator)
        {
            // Stays empty until a registration page is requested.
            ActionId = string.Empty;
            this.communicator = communicator;
            // An empty handler is attached so the event can be raised without a null check.
            PreInstallConditionCheckFinished += (s, e) => { };
            // Registers the registration page message descriptors with the serializer that
            // HandleMessage uses to read replies.
            MessageSerializer.RegisterMessages(ShowRegistrationPageMessage.MessageDescriptors);
        }

        public event EventHandler<EventArgs<bool>> PreInstallConditionCheckFinished;

        internal string ActionId { get; set; }

        internal IProcessController ProcessController
        {
            get
            {
                return processController ?? (processController = new ProcessController());
            }
            set
            {
                processController = value;
            }
        }

        public void OnSkipInstallation()
        {
        }

        /// <summary>
        /// Skips only when a backup status provider exists and refuses installation; with no
        /// container or no provider the setup runs.
        /// </summary>
        public bool ShouldInstallationBeSkipped()
        {
            var backupServiceStatusProvider = GetBackupServiceStatusProvider();
            if (backupServiceStatusProvider == null)
            {
                return false;
            }

            return !backupServiceStatusProvider.IsInstallationAllowed();
        }

        public void BeforeInstall(IProcess setupInstance, string arguments)
        {
            if (String.IsNullOrEmpty(arguments))
            {
                // The default is a silent run with the short language code of the product culture;
                // caller-supplied non-empty arguments are passed through unchanged.
                arguments = "/S -lang " + CultureInfoExtensions.GetShortLanguage(OeProductInfo.Instance.Culture);
            }

            setupInstance.StartInfo.Arguments = arguments;
        }

        public void AfterInstall(bool installSucceeded)
        {
            // The backup program is started only after a successful setup and only when its path
            // is known, with empty arguments.
            if (installSucceeded && !string.IsNullOrEmpty(OnlineBackupProductInfo.ExeSecureBackup))
            {
                ProcessController.RunProcessAsUser(OnlineBackupProductInfo.ExeSecureBackup, string.Empty);
            }
        }

        public void PreInstallConditionCheck()
        {
            // Offline there is no registration to ask for, so the check passes at once.
            if (communicator.GetConnectionState() == Dalrotia.OE.Communicator.Interface.ConnectionState.Offline)
            {
                PreInstallConditionCheckFinished(this, new EventArgs<bool>(true));
                return;
            }

            // With a token the check waits: the handler unsubscribes itself and runs the whole
            // check again on the next connection-state change, and no result is raised until then.
            if (communicator.Authenticator.HasToken())
            {
                communicator.ConnectionStateChanged += CommunicatorOnConnectionStateChanged;
                return;
            }

            var loggedOnUserSid = SessionUtils.GetLoggedOnUserSid();
            if (!string.IsNullOrEmpty(loggedOnUserSid))
            {
                var registrationPageMessage =
                    ResourcesEvreBexServiceHost.RegisterUserPageSubtitleOnInstallProduct.Replace(
                        "$(ServiceName)", string.Format("$({0}ServiceName)", "backup"));

                // The tick count turned into an invariant-culture string serves as the id of this
                // request; it may be negative.
                ActionId = Environment.TickCount.ToString(System.Globalization.CultureInfo.InvariantCulture);

                var command = new Message<ShowRegistrationPageCommand>(
                    new Message.MessageCommand("DEV.SHOW_REGISTRATION_PAGE"),
                    new ShowRegistrationPageCommand(ActionId, registrationPageMessage));

                // Handlers are registered before the command is sent so that a quick reply is not
                // missed.
                RegisterMessageHandlers(loggedOnUserSid);

                communicator.DispatchMessage("DEV.SHOW_REGISTRATION_PAGE", MessageSerializer.SerializeMessage(command), loggedOnUserSid);
                return;
            }

            // With no logged-on user no page can be shown, so the check fails.
            PreInstallConditionCheckFinished(this, new EventArgs<bool>(false));
        }

        private void CommunicatorOnConnectionStateChanged(object sender, StatusChangedEventArgs<Dalrotia.OE.Communicator.Interface.ConnectionState> eventArgs)
        {
            // Unsubscribing first means one connection-state change triggers only one new check.
            communicator.ConnectionStateChanged -= CommunicatorOnConnectionStateChanged;
            PreInstallConditionCheck();
        }

        private void RegisterMessageHandlers(string loggedOnUserSid)
        {
            communicator.RegisterMessageHandler(this, "DEV.REGISTRATION.FAILED", loggedOnUserSid);
            communicator.RegisterMessageHandler(this, "DEV.REGISTRATION.SUCCESSFUL", loggedOnUserSid);
        }

        public void HandleMessage(string command, string message, MessageAcl messageAcl)
        {
            // Messages that do not deserialize to this type are ignored and the handlers stay
            // registered; only the exact command "DEV.REGISTRATION.SUCCESSFUL" counts as success,
            // so a failure reply reports false.
            var deserializedMessage = MessageSerializer.DeSerializeMessage(command, message) as Message<ShowRegistrationPageCommand>;
            if (deserializedMessage != null)
            {
                PreInstallConditionCheckFinished(this, new EventArgs<bool>(command == "DEV.REGISTRATION.SUCCESSFUL"));
                UnregisterMessageHandlers();
            }
        }

        private void UnregisterMessageHandlers()
        {
            communicator.UnregisterMessageHandler(this, "DEV.REGISTRATION.FAILED");
            communicator.UnregisterMessageHandler(this, "DEV.REGISTRATION.SUCCESSFUL");
        }

        /// <summary>
        /// The same lookup as in the antivirus installer, matched on the identifier "backup".
        /// </summary>
        private IServiceStatusProvider GetBackupServiceStatusProvider()
        {
            if (DiContainer.CompositionContainer == null)
            {
                return null;
            }

            var serviceModules = DiContainer.CompositionContainer.GetExportedValues<IServiceModule>();

            return
                serviceModules.OfType<IServiceStatusProvider>()
                    .FirstOrDefault(serviceStatusProvider => serviceStatusProvider.GetDeviceInfoIdentifier() == "backup");
        }
    }
}
