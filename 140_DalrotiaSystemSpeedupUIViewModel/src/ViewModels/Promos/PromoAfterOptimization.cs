/*
 * Decides whether to show a promotional popup after an optimization and handles the user's answer.
 * The popup is offered only when the ShowPromoAfterOptimization setting is "1" (also its default),
 * the local time falls inside a fixed campaign window, the license is not a valid pro license, and
 * the UI language is one of five listed cultures. When the popup is not skipped, the promo page
 * opens in the browser and the setting is changed to "0", so the first check fails from then on.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using System;
using System.Linq;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Promos
{
    public static class PromoAfterOptimization
    {
        public static bool ShowPromoAfterOptimizationPopup(IUnityContainer container)
        {
            var value = container.Resolve<ISettingsServiceClient>().GetValue(new SettingsGetArgs { Section = "General", Key = "ShowPromoAfterOptimization", Default = "1" }).Value;
            Optimizer.Common.Tools.Log.Verbose(Optimizer.Common.Tools.LogModule.UIViewModel, "ShowPromoAfterOptimization = " + value);

            if (value == "1")
            {
                var start = new DateTime(2017, 12, 08);
                var end = new DateTime(2017, 12, 18);
                Optimizer.Common.Tools.Log.Verbose(Optimizer.Common.Tools.LogModule.UIViewModel, "Campaign = " + start.ToString() + " - " + end.ToString() + "; now=" + DateTime.Now.ToString());

                // The start is inclusive and the end exclusive. DateTime.Now is local time and is
                // read once for each bound.
                if (DateTime.Now >= start && DateTime.Now < end)
                {
                    var license = container.Resolve<ILicenseServiceClient>().GetLicense();
                    Optimizer.Common.Tools.Log.Verbose(Optimizer.Common.Tools.LogModule.UIViewModel, "License = " + license.Product.ToString());

                    if (!Utilities.License.ValidPro(license))
                    {
                        var lang = container.Resolve<ISettingsServiceClient>().GetValue(new SettingsGetArgs { Section = "General", Key = "UILanguage", Default = "en-US" });
                        Optimizer.Common.Tools.Log.Verbose(Optimizer.Common.Tools.LogModule.UIViewModel, "Language = " + lang);

                        var languages = new String[] { "en-us", "de-de", "fr-fr", "es-es", "it-it" };
                        // The setting is lower-cased before comparison, so "EN-US" matches
                        // "en-us".
                        if (languages.Contains(lang.Value.ToLower()))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public static void HandlePromoAfterOptimizationPopupResult(IUnityContainer container, bool skipped)
        {
            if (!skipped)
            {
                // The browser launch and the settings write run inside ThreadSleepBusy along with
                // the value 2000. The setting is cleared only after the launch call returns.
                new ThreadSleepBusy(() =>
                {
                    ProcessLauncher.ShowInBrowser(Localization.PromoPopupURL);
                    container.Resolve<ISettingsServiceClient>().SetValue(new SettingsSetArgs { Section = "General", Key = "ShowPromoAfterOptimization", Value = "0" });
                }, 2000);
            }
        }
    }
}
