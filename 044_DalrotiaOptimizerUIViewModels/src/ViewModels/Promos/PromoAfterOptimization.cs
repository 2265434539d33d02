/*
 * Decides whether to offer a promotion popup after an optimization and handles the user's answer.
 * The popup is offered only when all four conditions hold: the General/ShowPromoAfterOptimization
 * setting is "1", the local time falls inside a fixed campaign window, the license is not a valid
 * pro license, and the UI language is one of five listed cultures. Accepting opens the localized
 * promotion address and stores "0" in that setting, which stops later offers. Skipping changes
 * nothing.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.UI.ViewModels.Utilities;
using Microsoft.Practices.Unity;
using System;
using System.Linq;
using TaskFactory = Dalrotia.Optimizer.Core.Common.Library.TaskFactory;

namespace Dalrotia.Optimizer.UI.ViewModels.ViewModels.Promos
{
    public static class PromoAfterOptimization
    {
        public static bool ShowPromoAfterOptimizationPopup(IUnityContainer container)
        {
            string enabled = container.Resolve<ISettingsServiceClient>().GetValue(
                new SettingsGetArgs()
                {
                    Section = "General",
                    Key = "ShowPromoAfterOptimization",
                    Default = "1"
                }).Value;

            Log.Verbose(LogModule.Core, "ShowPromoAfterOptimization = " + enabled);

            // A missing setting falls back to "1", so the promo is on by default. Any value other
            // than exactly "1" turns it off.
            if (enabled == "1")
            {
                DateTime start = new DateTime(2017, 12, 8);
                DateTime end = new DateTime(2017, 12, 18);
                Log.Verbose(LogModule.Core, $"Campaign = {start} - {end}; now={DateTime.Now}");

                // The start date is included and the end date excluded, and both are compared
                // against local time.
                if (DateTime.Now >= start && DateTime.Now < end)
                {
                    var license = container.Resolve<ILicenseServiceClient>().GetLicense();
                    Log.Verbose(LogModule.Core, "License = " + license.Product);

                    if (!Utilities.License.ValidPro(license))
                    {
                        var language = container.Resolve<ISettingsServiceClient>().GetValue(
                            new SettingsGetArgs()
                            {
                                Section = "General",
                                Key = "UILanguage",
                                Default = "en-US"
                            });
                        Log.Verbose(LogModule.Core, "Language = " + language);

                        string[] languages = new string[] { "en-us", "de-de", "fr-fr", "es-es", "it-it" };
                        // Lower-casing lets a stored "de-DE" match "de-de". A language outside the
                        // list, such as "nl-nl", means no promo.
                        if (languages.Contains(language.Value.ToLower()))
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
                // The browser launch and the setting write are passed as one action, so the
                // setting is cleared in the same step that shows the promotion page.
                new ThreadSleepBusy(() =>
                {
                    ProcessLauncher.ShowInBrowser(Resources.Text.Localization.PromoPopupURL);
                    (container.Resolve<ISettingsServiceClient>() as ISettingsServiceClient).SetValue(
                        new SettingsSetArgs()
                        {
                            Section = "General",
                            Key = "ShowPromoAfterOptimization",
                            Value = "0"
                        });
                }, 2000);
            }
        }
    }
}
