/*
 * Serves the launcher's "/ui_tabs" resource as a list of tabs. The list holds a fixed "this
 * computer" tab plus up to two tabs built from the bottom-left and bottom-right button settings in
 * the shared settings store. The constructor reads both button settings first, then subscribes to
 * CONFIG.UPDATED and registers for host "launcher". On each config update both buttons are
 * re-read, and if any label or action changed, the full list from ReadAll is sent as a POST
 * collection notification. The four cached button fields are the state shared by reads, updates
 * and notifications.
 */
using System.Linq;
using Dalrotia.Acp.Messages.JsonApi;
namespace Dalrotia.OE.ServiceHost
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using Acp;
    using Acp.Messages;
    using Communicator.Interface;
    using OE.WinCore;
    using OE.WinCore.Interface;
    using OE.WinCore.AcpMessageProvider;
    using Properties;

    /// <summary>
    /// Exported through MEF, so the importing constructor runs when the container composes it, and
    /// all setup happens there.
    /// </summary>
    // Not exported (build): older "/ui_tabs" repository; the host's IResourceRepository<UiTabData> is AcpMessageRepository.UiTabsRepository.
    public class UiTabsRepository : BaseResourceRepository<UiTabData>, IMessageHandler
    {
        /// <summary>
        /// Used both for registration and for the outgoing notification, so both refer to the same
        /// resource.
        /// </summary>
        internal const string UiTabsResourcePath = "/ui_tabs";
        internal const string UiTabType = "uiTab";

        /// <summary>
        /// Settings keys read on every update; a button becomes a tab only when both its label and
        /// action values are non-empty.
        /// </summary>
        internal const string RightButtonActionKey = "ui.buttons.bottomRight.action";
        internal const string RightButtonLabelKey = "ui.buttons.bottomRight.label";
        internal const string LeftButtonActionKey = "ui.buttons.bottomLeft.action";
        internal const string LeftButtonLabelKey = "ui.buttons.bottomLeft.label";

        private readonly IGlobalResourceProvider globalResourceProvider;
        private readonly IMessageBroker messageBroker;
        private readonly IAcpMessageBroker acpMessageBroker;

        /// <summary>
        /// Built once and reused as the first item of every ReadAll result.
        /// </summary>
        private readonly UiTabData thisComputerTabData;

        /// <summary>
        /// Hold the values last returned by the settings accessor; fresh reads are compared against
        /// them to detect changes.
        /// </summary>
        private string currentRightButtonAction;
        private string currentRightButtonLabel;
        private string currentLeftButtonAction;
        private string currentLeftButtonLabel;

        [ImportingConstructor]
        public UiTabsRepository(IGlobalResourceProvider globalResourceProvider, IMessageBroker messageBroker, 
            IAcpMessageBroker acpMessageBroker)
        {
            this.globalResourceProvider = globalResourceProvider;
            this.messageBroker = messageBroker;
            this.acpMessageBroker = acpMessageBroker;

            thisComputerTabData = CreateThisComputerTabData();

            // The change flags are discarded here, so construction seeds the cache without sending
            // a notification.
            UpdateLeftButton();
            UpdateRightButton();

            // Subscribing and registering come after the cache is filled, so no message or read
            // sees unset button fields.
            RegisterMessageHandler();
            RegisterResource();
        }

        private void RegisterMessageHandler()
        {
            messageBroker.RegisterMessageHandler(this, "CONFIG.UPDATED", null);
        }

        private void RegisterResource()
        {
            var location = new ResourceLocation
            {
                Host = "launcher",
                Path = UiTabsResourcePath
            };

            globalResourceProvider.RegisterResourceRepository(this, location);
        }

        public void HandleMessage(string command, string message, Session session, MessageAcl messageAcl)
        {
            // Any other command is ignored; the message, session and ACL arguments are not used.
            if (command == "CONFIG.UPDATED")
            {
                UpdateButtons();
            }
        }

        private UiTabData CreateThisComputerTabData()
        {
            return new UiTabData
            {
                DisplayText = ResourcesEvreBexServiceHost.ThisComputer,
                Icon = "monitor4",
                Action = new UiTabAction
                {
                    ActionType = UiTabActionType.None
                }
            };
        }

        /// <summary>
        /// The filter is ignored. Items come in a fixed order: this-computer, left, right. For
        /// example, with a left label set but an empty left action and a complete right pair, the
        /// result has two items.
        /// </summary>
        public override List<Resource<UiTabData>> ReadAll(string filter)
        {
            var messageItems = new List<AcpMessageData<UiTabData>>
            {
                new AcpMessageData<UiTabData>
                {
                    Type = UiTabType,
                    Attributes = thisComputerTabData
                }
            };

            if (!string.IsNullOrEmpty(currentLeftButtonLabel) && !string.IsNullOrEmpty(currentLeftButtonAction))
            {
                messageItems.Add(CreateTabItem(currentLeftButtonLabel, currentLeftButtonAction, UiTabActionType.Uri));
            }

            if (!string.IsNullOrEmpty(currentRightButtonLabel) && !string.IsNullOrEmpty(currentRightButtonAction))
            {
                messageItems.Add(CreateTabItem(currentRightButtonLabel, currentRightButtonAction, UiTabActionType.Uri));
            }

            // Each AcpMessageData is converted to its Resource<UiTabData> base type for the return
            // list.
            return messageItems.ToList<Resource<UiTabData>>();
        }

        private AcpMessageData<UiTabData> CreateTabItem(string text, string action, UiTabActionType actionType)
        {
            return new AcpMessageData<UiTabData>
            {
                Type = UiTabType,
                Attributes = new UiTabData
                {
                    DisplayText = text,
                    Icon = GetIconFromAction(action),
                    Action = new UiTabAction
                    {
                        ActionType = actionType,
                        Parameter = action
                    }
                }
            };
        }

        /// <summary>
        /// Plain substring tests, with the dashboard test first. An action containing both markers
        /// therefore gets "devices2", one with only "section=upgrade" gets "refresh2", and any
        /// other action gets "maximize".
        /// </summary>
        private string GetIconFromAction(string action)
        {
            if (action.Contains("section=dashboard"))
            {
                return "devices2";
            }
            if (action.Contains("section=upgrade"))
            {
                return "refresh2";
            }
            return "maximize";
        }

        private void UpdateButtons()
        {
            // Both results are stored before testing, so both sides' caches refresh even when the
            // left side already changed.
            var changedLeft = UpdateLeftButton();
            var changedRight = UpdateRightButton();

            if (changedLeft || changedRight)
            {
                SendNotification();
            }

        }

        private bool UpdateLeftButton()
        {
            var newAction = OeSharedSettingsAccessor.Instance.Get(LeftButtonActionKey);
            var newLabel = OeSharedSettingsAccessor.Instance.Get(LeftButtonLabelKey);

            // Ordinary string equality, so a change in either the label or the action counts, and
            // null and empty are treated as different.
            if (newLabel != currentLeftButtonLabel || newAction != currentLeftButtonAction)
            {
                currentLeftButtonLabel = newLabel;
                currentLeftButtonAction = newAction;

                return true;
            }

            return false;
        }

        private bool UpdateRightButton()
        {
            var newAction = OeSharedSettingsAccessor.Instance.Get(RightButtonActionKey);
            var newLabel = OeSharedSettingsAccessor.Instance.Get(RightButtonLabelKey);

            if (newLabel != currentRightButtonLabel || newAction != currentRightButtonAction)
            {
                currentRightButtonLabel = newLabel;
                currentRightButtonAction = newAction;

                return true;
            }
            
            return false;
            
        }

        private void SendNotification()
        {
            // The whole current collection is resent rather than just the changed button.
            var buttonsPayload = new AcpCollectionMessagePayload<UiTabData>
            {
                Data = ReadAll(string.Empty)
            };

            var notification = Notification.CreateCollection("POST", UiTabsResourcePath, "launcher", buttonsPayload);

            acpMessageBroker.DispatchNotification(notification);
        }
    }
}
