/*
 * Reports status of the "abs" browser extension for Chrome and Firefox and adds each browser's
 * stored serial value to the status data. When extension monitors are created for a session, it
 * also caches one AbsProductInfo per user SID, built from that user's Chrome and Firefox product
 * info and a SQLite reader from the DI container; RemoveExtensionInfo drops that entry.
 * GetBrowserInfo takes the base result and fills RandomSerialNumber from the active session's
 * cached entry.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.BrowserExtensionConnector
{
    [Export(typeof(IServiceStatusProvider))]
    [Export(typeof(DalrotiaBrowserSafetyStatusConnector))]
    public partial class DalrotiaBrowserSafetyStatusConnector : BrowserExtensionConnector, IServiceStatusProvider
    {
        [ImportingConstructor]
        public DalrotiaBrowserSafetyStatusConnector(
            IProductInfoFactory productInfoFactory,
            IDesktopApplications desktopApplications,
            ISessionManager sessionManager, IManifestReader manifestReader)
            :
            base(
                desktopApplications,
                "abs",
                sessionManager,
                productInfoFactory,
                manifestReader)
        {
            // Stored before OnLogOn is called for the active session, so the field is already set
            // for whatever that handling runs; absProductInfos is a field initializer and also
            // exists by then.
            this.sessionManager = sessionManager;
            OnLogOn(this, new SessionChangedEventArgs(this.sessionManager.GetActiveSession()));
        }

        public string ServiceName => null;

        private readonly ISessionManager sessionManager;
        /// <summary>
        /// Cache keyed by user SID; an entry is made once per SID and kept until
        /// RemoveExtensionInfo removes it.
        /// </summary>
        private readonly Dictionary<string, IAbsProductInfo> absProductInfos = new Dictionary<string, IAbsProductInfo>();

        public string GetInstallLocation() => null;

        public override List<ExtensionData> GetBrowserInfo()
        {
            var browserInfos = base.GetBrowserInfo();

            UpdateRandomSerialNumber(browserInfos, sessionManager.GetActiveSession().UserSid);

            return browserInfos;
        }

        protected override Dictionary<Browser, IExtensionStatusMonitor> CreateExtensionMonitors(ServiceModel serviceModel, Session userSession)
        {
            var firefoxProductInfo = GetFirefoxProductInfo(userSession.UserSid);
            var chromeProductInfo = GetChromeProductInfo(userSession.UserSid);

            // An existing entry is kept, so a repeated call for the same SID reuses the first
            // AbsProductInfo and the product info objects it was built with.
            if (!absProductInfos.ContainsKey(userSession.UserSid))
            {
                absProductInfos[userSession.UserSid] = new AbsProductInfo(firefoxProductInfo, chromeProductInfo,
                    DiContainer.CompositionContainer.GetExportedValue<ISqLiteReader>());
            }

            return new Dictionary<Browser, IExtensionStatusMonitor>
            {
                {Browser.Chrome, CreateExtensionMonitor( serviceModel.InstallChecks, "chromeExtension", chromeProductInfo, userSession) },                                
                { Browser.Firefox, CreateExtensionMonitor( serviceModel.InstallChecks, "firefoxExtension", firefoxProductInfo, userSession) },
            };
        }

        protected override void RemoveExtensionInfo(string userSid)
        {
            absProductInfos.Remove(userSid);
        }

        public void UpdateRandomSerialNumber(List<ExtensionData> browsersData, string userSid)
        {
            foreach (var browserData in browsersData)
            {
                // Ids are looked up for each browser, though AbsProductInfo uses them only for
                // Chrome.
                var extensionIds = GetExtensionIds(browserData.Browser.ToOeBrowser());

                IAbsProductInfo absProductInfo;
                // If the user has no cached entry, RandomSerialNumber is left unchanged for that
                // browser.
                if (absProductInfos.TryGetValue(userSid, out absProductInfo))
                {
                    browserData.RandomSerialNumber = absProductInfo.GetRandomSerialNumber(browserData.Browser.ToOeBrowser(), extensionIds);
                }
            }
        }
    }
}
