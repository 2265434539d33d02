/*
 * Serves reads of the launcher's /ui-tabs resource. The constructor registers the instance with
 * the global resource provider. ReadAll parses the filter, takes the user_sid value and returns
 * that user's tabs, built by the factory. A filter without a user_sid value is rejected with a
 * BadRequest error.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.WinCore.AcpMessageProvider;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    // Not exported (build): older "/ui-tabs" repository (user_sid filter); the fuller UiTabsRepository (usersid, isbigui, renewal) is.
    public class UiTabRepository : BaseResourceRepository<UiTabData>
    {
        private readonly IGlobalResourceProvider globalResourceProvider;
        private readonly IUiTabDataFactory uiTabDataFactory;

        [ImportingConstructor]
        public UiTabRepository(IGlobalResourceProvider globalResourceProvider, IUiTabDataFactory uiTabDataFactory)
        {
            this.uiTabDataFactory = uiTabDataFactory;
            this.globalResourceProvider = globalResourceProvider;
            // Both fields are assigned first, so they are in place before the instance is handed
            // to the provider.
            RegisterResource();
        }

        private void RegisterResource()
        {
            var resourceLocation = new ResourceLocation
            {
                Host = "launcher",
                Path = "/ui-tabs"
            };

            globalResourceProvider.RegisterResourceRepository(this, resourceLocation);
        }

        public override List<Resource<UiTabData>> ReadAll(string filter)
        {
            var parameters = AcpRequestParameterParser.Parse(filter);

            var userSid = GetUserSidFromFilter(parameters);

            if (userSid != null)
            {
                return GetTabsForUser(userSid);
            }

            // Reached when there is no user_sid entry or it has a null value; the detail shows the
            // caller the expected filter form.
            throw new ResourceReadException(HttpStatusCode.BadRequest, new[]
            {
                new Error
                {
                    Title = "Filter has wrong format.",
                    Detail = "Required filter is missing: 'user_sid' (filter[user_sid]=<userid>)."
                }
            });
        }

        /// <summary>
        /// Builds up to three unstyled tabs in ThisComputer, MyDevices, License order; a null
        /// result from the factory is skipped rather than added.
        /// </summary>
        private List<Resource<UiTabData>> GetTabsForUser(string userSid)
        {
            var tabs = new List<Resource<UiTabData>>();
            AddItemToTabList(tabs, uiTabDataFactory.CreateTab(TabType.ThisComputer, userSid));
            AddItemToTabList(tabs, uiTabDataFactory.CreateTab(TabType.MyDevices, userSid));
            AddItemToTabList(tabs, uiTabDataFactory.CreateTab(TabType.License, userSid));

            return tabs;
        }

        private string GetUserSidFromFilter(List<AcpRequestParameter> filterParameters)
        {
            // The property match is ordinal and case-sensitive, so User_Sid is not found. Only the
            // first user_sid entry is used, and later duplicates are ignored.
            var userIdFilter = filterParameters.FirstOrDefault(f => f.Property.Equals("user_sid"));
            return userIdFilter?.Value;
        }

         private void AddItemToTabList(ICollection<Resource<UiTabData>> tabList, Resource<UiTabData> tabItem)
        {
            if (tabItem == null) { return; }

            tabList.Add(tabItem);
        }
    }
}
