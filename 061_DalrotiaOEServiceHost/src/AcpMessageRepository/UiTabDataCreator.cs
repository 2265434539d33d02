/*
 * Builds the tab descriptions the launcher UI shows, each wrapped as an ACP message resource of
 * type "tabs" with an id, order, label, icon, style and action. The left and renewal tabs come
 * from CreateTabItem, which reads their values from OeSharedSettingsAccessor under the key
 * constants declared here and gives null when the action or label is missing. The This Computer
 * tab is fixed except for its content, and the My Devices tab forces its action to fit the current
 * UiType. The fixed orders are 0 for This Computer, 1 for My Devices, 2 for the left tab and 3 for
 * renewal.
 */
using System.ComponentModel.Composition;
using System.Resources;
using Dalrotia.Acp.Messages;
using Dalrotia.OE.ServiceHost.Properties;
using Dalrotia.OE.WinCore;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    /// <summary>
    /// Exported through MEF as IUiTabDataCreator, so consumers get it by import rather than by
    /// constructing it.
    /// </summary>
    [Export(typeof(IUiTabDataCreator))]
    public class UiTabDataCreator : IUiTabDataCreator
    {
        /// <summary>
        /// Tab ids carried in each message's Id; GetRenewalTab also uses LeftButtonId, so the
        /// renewal and left tabs go out under the same id.
        /// </summary>
        public const string LeftButtonId = "leftButtonId";
        public const string MyDevicesButtonId = "myDevicesButtonId";
        public const string ThisComputerButtonId = "thisComputerButtonId";
        public const string UiTabType = "tabs";

        /// <summary>
        /// Settings keys for the left button; UiTabsNotifier resends the tabs when a configuration
        /// update contains any of these three keys.
        /// </summary>
        public const string LeftButtonActionKey = "ui.buttons.bottomLeft.action";
        public const string LeftButtonLabelKey = "ui.buttons.bottomLeft.label";
        public const string LeftButtonIconKey = "ui.buttons.bottomLeft.icon";

        public const string RenewalButtonActionKey = "ui.buttons.renewal.action";
        public const string RenewalButtonLabelKey = "ui.buttons.renewal.label";
        public const string RenewalButtonIconKey = "ui.buttons.renewal.icon";

        public const string MyDevicesButtonActionKey = "ui.buttons.myDevices.action";
        public const string MyDevicesButtonLabelKey = "ui.buttons.myDevices.label";
        public const string MyDevicesButtonIconKey = "ui.buttons.myDevices.icon";

        /// <summary>
        /// The style constants are settings keys, not style values: CreateTabItem looks up the key
        /// and puts the stored value into DisplayStyle.
        /// </summary>
        private const string StyleDefault = "style.ui.buttons.default";
        public const string StyleWarning = "style.ui.buttons.warning";
        public const string StyleAttention = "style.ui.buttons.attention";


        public AcpMessageData<UiTabData> GetRenewalTab(string style)
        {
            // The caller's style argument is also treated as a settings key, for example
            // StyleWarning or StyleAttention.
            var data = CreateTabItem(LeftButtonId, 3, RenewalButtonLabelKey, RenewalButtonActionKey, RenewalButtonIconKey, style, UiTabActionType.Content);
            if (data == null)
            {
                return null;
            }

            // Only a label exactly equal to "Renew" (case-sensitive) is swapped for the localized
            // resource text; any other configured label is kept as is.
            data.Attributes.DisplayText = data.Attributes.DisplayText.Equals("Renew") ? ResourcesEvreBexServiceHost.renewalTabText : data.Attributes.DisplayText;
            return data;
        }

        public AcpMessageData<UiTabData> GetLeftTab()
        {
            return CreateTabItem(LeftButtonId, 2, LeftButtonLabelKey, LeftButtonActionKey, LeftButtonIconKey, StyleDefault, UiTabActionType.Uri);
        }

        /// <summary>
        /// Returns null when the action or label setting is null or empty, so both public callers
        /// can yield null; a missing style or icon does not stop the tab.
        /// </summary>
        private AcpMessageData<UiTabData> CreateTabItem(string id, int order, string labelKey, string actionKey, string iconKey, string styleKey, UiTabActionType actionType)
        {
            var action = OeSharedSettingsAccessor.Instance.Get(actionKey);
            var label = OeSharedSettingsAccessor.Instance.Get(labelKey);
            var style = OeSharedSettingsAccessor.Instance.Get(styleKey);
            if (string.IsNullOrEmpty(action) || string.IsNullOrEmpty(label))
            {
                return null;
            }

            var iconName = OeSharedSettingsAccessor.Instance.Get(iconKey);
            iconName = string.IsNullOrEmpty(iconName) ? GetIconFromAction(action) : iconName;
            
            return new AcpMessageData<UiTabData>
            {
                Type = UiTabType,
                Id = id,
                Attributes = new UiTabData()
                {
                    DisplayText = label,
                    Order = order,
                    Icon = iconName,
                    DisplayStyle = style,
                    Action = new UiTabAction()
                    {
                        ActionType = actionType,
                        Parameter = action
                    }
                }
            };
        }        

        /// <summary>
        /// Needs no settings: the label comes from the resources, and isBigUi picks the content,
        /// "servicesrows" for the big UI and "servicesgrid" otherwise. DisplayStyle is left unset.
        /// </summary>
        public AcpMessageData<UiTabData> CreateThisComputerTab(bool isBigUi)
        {
            return new AcpMessageData<UiTabData>
            {
                Type = UiTabType,
                Id = ThisComputerButtonId,
                Attributes = new UiTabData()
                {
                    DisplayText = ResourcesEvreBexServiceHost.ThisComputer,
                    Icon = "monitor4",
                    Order = 0,
                    Action = new UiTabAction()
                    {
                        ActionType = UiTabActionType.Content,
                        Parameter = isBigUi ? "servicesrows" : "servicesgrid"
                    }
                }
            };
        }

        /// <summary>
        /// Determines the button action specified in the settings;
        /// else it determines the default action based on the UiType;
        /// else it determines the action depending on the actionType;
        /// </summary>
        public AcpMessageData<UiTabData> CreateMyDevicesTab()
        {
            var action = OeSharedSettingsAccessor.Instance.Get(MyDevicesButtonActionKey);
            var label = OeSharedSettingsAccessor.Instance.Get(MyDevicesButtonLabelKey);
            var iconName = OeSharedSettingsAccessor.Instance.Get(MyDevicesButtonIconKey);

            if (string.IsNullOrEmpty(label) || label.Equals("My Devices"))
            {
                // Explicit check for old value that deployment replaced, so we don't rely on value serverside replacement.
                label = ResourcesEvreBexServiceHost.MyDevices;
            }

            // The big UI opens in-app content; every other UiType opens a URI.
            var defaultActionType = OeSharedSettings.UiType == UiType.Big ? UiTabActionType.Content : UiTabActionType.Uri;

            if (string.IsNullOrEmpty(action))
            {
                if(defaultActionType == UiTabActionType.Content)
                    action = "mydevices";

                if (defaultActionType == UiTabActionType.Uri)
                    action = "aoe://openDashboardUrl?section=dashboard";
            }

            if (defaultActionType == UiTabActionType.Uri && !action.StartsWith("aoe://"))
            {
                action = "aoe://openDashboardUrl?section=dashboard";
            }

            if(defaultActionType == UiTabActionType.Content && action.StartsWith("aoe://"))
            {
                action = "mydevices";
            }

            // Unlike CreateTabItem, this never returns null and always sends an empty style; the
            // icon stays null when no icon setting exists.
            return new AcpMessageData<UiTabData>
            {
                Id = MyDevicesButtonId,
                Type = UiTabType,
                Attributes = new UiTabData
                {
                    DisplayText = label,
                    Icon = iconName,
                    Order = 1,
                    DisplayStyle = string.Empty,
                    Action = new UiTabAction
                    {
                        ActionType = defaultActionType,
                        Parameter = action
                    },
                }
            };
        }

        /// <summary>
        /// Matches are case-sensitive substrings checked in order, so an action containing both
        /// sections gets "devices2"; anything else gets "maximize".
        /// </summary>
        private string GetIconFromAction(string action)
        {
            if (action.Contains("section=dashboard"))
            {
                return "devices2"; // ACP protocol must not be UI dependent
            }

            if (action.Contains("section=upgrade"))
            {
                return "refresh2"; // ACP protocol must not be UI dependent
            }

            return "maximize";
        } 
    }
}
