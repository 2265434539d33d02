/*
 * Serves the "/ui-tabs" resource on host "launcher". The constructor registers this repository
 * with the global resource provider. ReadAll answers a read by parsing the filter, requiring a
 * usersid parameter, and assembling the tab data. Tabs are added in a fixed order: My Devices
 * first, then This Computer only when an isbigui parameter is present, then a renewal tab if the
 * user's services include expiring ones, or the left tab if they do not. Null results from the
 * creator are skipped, so the list holds at most three entries and may hold fewer.
 */
using Dalrotia.Acp.Messages.JsonApi;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    [Export(typeof(IResourceRepository<UiTabData>))]
    public class UiTabsRepository : BaseResourceRepository<UiTabData>
    {
        internal const string UiTabsResourcePath = "/ui-tabs";
        private readonly IGlobalResourceProvider globalResourceProvider;
        private readonly IServiceModelListStorage serviceModelListStorage;
        private readonly IUiTabDataCreator uiTabDataCreator;
        private readonly IRenewalLogic renewalLogic;

        [ImportingConstructor]
        public UiTabsRepository(IGlobalResourceProvider globalResourceProvider, IUiTabDataCreator uiTabDataCreator,
                                IServiceModelListStorage serviceModelListStorage, IRenewalLogic renewalLogic)
        {
            this.uiTabDataCreator = uiTabDataCreator;
            this.serviceModelListStorage = serviceModelListStorage;
            this.renewalLogic = renewalLogic;
            this.globalResourceProvider = globalResourceProvider;
            // Registering in the constructor means each instance that is built registers itself.
            this.RegisterResource();
        }

        private void RegisterResource()
        {
            var resourceLocation = new ResourceLocation {Host = "launcher", Path = UiTabsResourcePath};
            this.globalResourceProvider.RegisterResourceRepository(this, resourceLocation);
        }

        #region IResourceRepository implementation

        public override List<Resource<UiTabData>> ReadAll(string filter)
        {
            List<AcpRequestParameter> filterParameters = AcpRequestParameterParser.Parse(filter);
            // Validating first turns a missing usersid into a BadRequest ResourceReadException
            // instead of an exception from First in AssembleTabs.
            this.CheckFilter(filterParameters);

            var tabs = this.AssembleTabs(filterParameters);

            // The generic argument upcasts each AcpMessageData item to Resource<UiTabData>.
            return tabs.ToList<Resource<UiTabData>>();
        }

        private List<AcpMessageData<UiTabData>> AssembleTabs(List<AcpRequestParameter> filterParameters)
        {
            var tabs = new List<AcpMessageData<UiTabData>>();

            this.AddItemToTabList(tabs, this.uiTabDataCreator.CreateMyDevicesTab());

            // Property names are matched with ordinal, case-sensitive Equals, while the value
            // below is compared ignoring case.
            var isBigUiParameter =
                filterParameters.FirstOrDefault(f => f.Property.Equals("isbigui"));

            if (isBigUiParameter != null)
            {
                // Any value other than "true" in some casing, for example "1" or "yes", gives
                // false, and the tab is still added.
                var isBigUi = isBigUiParameter.Value.Equals("true", System.StringComparison.InvariantCultureIgnoreCase);
                this.AddItemToTabList(tabs, this.uiTabDataCreator.CreateThisComputerTab(isBigUi));
            }


            // If several usersid parameters are present, only the first is used.
            var userSid = filterParameters.First(f => f.Property.Equals("usersid"))
                                          .Value;
            var services = this.serviceModelListStorage.GetServiceModelDictionary(userSid);

            var expiringServiceModels = this.renewalLogic.GetExpiringServiceModels(services);
            // Exactly one of the renewal tab or the left tab is requested, depending on whether
            // any service model is expiring.
            this.AddItemToTabList(tabs,
                                  expiringServiceModels.Any() ? this.GetRenewalTab(expiringServiceModels) : this.GetLeftTab());

            return tabs;
        }

        private AcpMessageData<UiTabData> GetRenewalTab(List<ServiceModel> expiringServiceModels)
        {
            // The attention style is used when at least one expiring model will expire soon.
            // Otherwise the warning style is used; for example, two expiring models with neither
            // expiring soon give the warning style.
            var style = expiringServiceModels.Any(m => this.renewalLogic.WillExpireSoon(m.LicenseExpirationDate))
                            ? "style.ui.buttons.attention"
                            : "style.ui.buttons.warning";

            return this.uiTabDataCreator.GetRenewalTab(style);
        }

        private AcpMessageData<UiTabData> GetLeftTab()
        {
            return this.uiTabDataCreator.GetLeftTab();
        }

        #endregion

        #region Helpers

        private void CheckFilter(List<AcpRequestParameter> filterParameter)
        {
            // Only the presence of the parameter is checked; an empty value passes.
            if (!filterParameter.Any(f => f.Property.Equals("usersid")))
            {
                throw new ResourceReadException(HttpStatusCode.BadRequest,
                                                new Error
                                                    {
                                                        Title = "Filter has wrong format.",
                                                        Detail =
                                                            "Required filter is missing: 'usersid' (filter[usersid]=<userid>)."
                                                    });
            }
        }

        private void AddItemToTabList(ICollection<AcpMessageData<UiTabData>> tabList, AcpMessageData<UiTabData> tabItem)
        {
            // A null tab item is dropped without notice.
            if (tabItem == null)
            {
                return;
            }

            tabList.Add(tabItem);
        }

        #endregion
    }
}
