/*
 * Gives each instance a random Free2Paid group at construction and uses it to decide how an
 * upgrade click is handled: an in-app upsell message, the shop URL or the buy URL. Each click
 * sends an event to MixpanelService, tagged with the page kind and whether banner mode is on.
 * Banner groups also make the main window taller while the license is not a valid paid one.
 * Container and MixpanelService are injected properties, so they must be set before ShowPage,
 * ShowUpsellPage, ShowWebsitePage or AdjustMainWindowSize is called.
 */
using System;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;
using Dalrotia.Optimizer.Common.Tools;
using System.Windows;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.Utilities
{
    public class Free2PaidHelper
    {
        /// <summary>
        /// Records whether the extra 40 units of height are currently applied, so repeated calls
        /// add or remove them at most once.
        /// </summary>
        private bool _windowsSizeAdjusted = false;

        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public IMixpanelServiceClient MixpanelService { get; set; }

        public Free2PaidGroup Group { get; private set; }

        public Free2PaidHelper()
        {
            var values = Enum.GetValues(typeof(Free2PaidGroup));
            // Each enum value has an equal chance, and the group stays fixed for the life of this
            // instance.
            Group = (Free2PaidGroup)values.GetValue(new Random().Next(values.Length));
            Log.Info(LogModule.ProcessSpeedup, $"Free2Paid group: {Group}");
        }

        private string ToSource(string source)
        {
            // For example, "shop" becomes "shop banner" in a banner group and "shop ads" in any
            // other group.
            if (IsBannerMode())
            {
                return $"{source} banner";
            }
            return $"{source} ads";
        }

        public void ShowPage(string section, ShowUpgradeNowMessageOrigin origin)
        {
            // Only the two upsell groups stay in the app; every other group goes to a website
            // page.
            if (Group == Free2PaidGroup.BannerUpsellPages || Group == Free2PaidGroup.NoBannerUpsellPages)
            {
                ShowUpsellPage(section, origin);
            }
            else
            {
                ShowWebsitePage(section);
            }
        }

        public void ShowUpsellPage(string section, ShowUpgradeNowMessageOrigin origin)
        {
            MixpanelHelper.SendClickEvent(MixpanelService, section, ToSource("upsell"));
            Messenger.Default.Send(new ShowUpgradeNowMessage { Origin = origin });
        }

        public void ShowWebsitePage(string section)
        {
            if (Group == Free2PaidGroup.BannerShopPages || Group == Free2PaidGroup.NoBannerShopPages)
            {
                MixpanelHelper.SendClickEvent(MixpanelService, section, ToSource("shop"));
                TaskFactory.Start("ShowShopUrl", ProductUrl.OpenShopUrl);
            }
            else
            {
                // Any group that is not a shop group, including BannerBuyNowPages, opens the buy
                // URL.
                MixpanelHelper.SendClickEvent(MixpanelService, section, ToSource("buynow"));
                TaskFactory.Start("ShowBuyNowUrl", () => ProductUrl.OpenBuyUrl(Container));
            }
        }

        public bool IsBannerMode()
        {
            return Group == Free2PaidGroup.BannerBuyNowPages || Group == Free2PaidGroup.BannerUpsellPages ||
                   Group == Free2PaidGroup.BannerShopPages;
        }

        public void AdjustMainWindowSize()
        {
            if (!IsBannerMode())
                return;

            var window = Container.Resolve<Window>("MainWindow");
            var license = Container.Resolve<LicenseCache>();
            // A valid paid license removes the added height, and any other license adds it. Each
            // change happens only when the flag shows the opposite state.
            if (License.ValidPaid(license.GetLicense()))
            {
                if (_windowsSizeAdjusted)
                {
                    window.Height -= 40;
                    _windowsSizeAdjusted = false;
                }
            }
            else
            {
                if (!_windowsSizeAdjusted)
                {
                    window.Height += 40;
                    _windowsSizeAdjusted = true;
                }
            }
        }
    }
}
