/*
 * Builds one tab resource from a tab type, a user SID and an optional style. The tab type's
 * configuration attribute supplies the text key, icon, order and action parameter. The style
 * becomes an optional lowercase display string. The factory is exported through MEF as
 * IUiTabDataFactory so repositories can import it.
 */
using System.ComponentModel.Composition;
using Dalrotia.Acp.Extensions;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.ServiceHost.Properties;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    public interface IUiTabDataFactory
    {
        Resource<UiTabData> CreateTab(TabType tabType, string userSid, TabStyle style);
        Resource<UiTabData> CreateTab(TabType tabType, string userSid);
    }

    [Export(typeof (IUiTabDataFactory))]
    public class UiTabDataFactory : IUiTabDataFactory
    {
        public const string StyleWarning = "warning";
        public const string StyleAttention = "attention";

        /// <summary>
        /// Computed once from UiTabData through the GetAcpTypeName extension and set as the Type of
        /// every resource this factory returns.
        /// </summary>
        public static readonly string UiTabType = typeof (UiTabData).GetAcpTypeName();

        public Resource<UiTabData> CreateTab(TabType tabType, string userSid)
        {
            return CreateTab(tabType, userSid, TabStyle.None);
        }

        public Resource<UiTabData> CreateTab(TabType tabType, string userSid, TabStyle style)
        {
            // Relies on the TabType member carrying the attribute; all three current members do.
            var config = tabType.GetAttributeOfType<TabConfigurationAttribute>();

            // Id joins the enum name and the SID with no separator, so MyDevices with S-1-5-21-100
            // gives MyDevicesS-1-5-21-100. Style None leaves display_style null, and Warning gives
            // warning.
            return new Resource<UiTabData>
            {
                Type = UiTabType,
                Id = tabType + userSid,
                Attributes = new UiTabData
                {
                    DisplayText = ResourcesEvreBexServiceHost.ResourceManager.GetString(config.DisplayTextId, ResourcesEvreBexServiceHost.Culture),
                    Icon = config.Icon,
                    Order = config.Order,
                    DisplayStyle = style != TabStyle.None ? style.ToString().ToLower() : null,
                    Action = new UiTabAction
                    {
                        ActionType = UiTabActionType.Content,
                        Parameter = config.ActionParameter
                    },
                    UserSid = userSid,
                    Tag = tabType.ToString()
                }
            };
        }
    }
}
