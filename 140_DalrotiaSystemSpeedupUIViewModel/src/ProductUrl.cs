/*
 * Builds and opens the product's buy, shop, feedback and support links in the browser. The
 * feedback link is a survey address chosen by feedback type and locale, followed by a query string
 * of device, license, version, language, platform and bundle values. Buy requests first go through
 * the license service, and fall back to a browser link picked by license state. Each Open method
 * logs the address it opens before launching it.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public static class ProductUrl
    {
        #region Speedup specific

        /// <summary>
        /// Restrict browser language versions to the following ones: pt-br, zh-tw, zh-cn
        /// </summary>
        /// <param name="cultureCode">Requested culture</param>
        /// <returns>Culture code string</returns>
        private static string CultureCodeToSpeedupCode(string cultureCode)
        {
            // Comparisons are lowercased, so "PT-BR" and "pt-br" both match. The lowercased input
            // comes back unchanged. A null code throws here.
            if ((cultureCode.ToLowerInvariant().Contains("pt-br")) ||
                (cultureCode.ToLowerInvariant().Contains("zh-tw")) ||
                (cultureCode.ToLowerInvariant().Contains("zh-cn")))
            {
                return cultureCode.ToLowerInvariant();
            }

            // Any other code is matched against the specific cultures by exact name and reduced to
            // its language. For example, "de-DE" gives "de". A code that matches nothing comes
            // back as it was.
            foreach (var currentCulture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                if (currentCulture.Name.ToLowerInvariant().Equals(cultureCode.ToLowerInvariant()))
                {
                    return currentCulture.TwoLetterISOLanguageName;
                }
            }

            return cultureCode;
        }

        #endregion

        public static string GetBuyUrl(LicenseCache licenseCache, ISettingsServiceClient settingsService)
        {
            // A valid paid license gets the renewal page, and any other license gets the purchase
            // page.
            if (Dalrotia.SystemSpeedup.UI.ViewModels.Utilities.License.ValidPaid(licenseCache.GetLicense()))
            {
                return "https://www.vendor.example/en/renewal-system-speedup?x-a-source=product";
            }
            else
            {
                return "https://www.vendor.example/en/system-speedup?x-a-source=product";
            }
        }

        public static string GetFeedbackParams(IUnityContainer container)
        {
            var license = container.Resolve<LicenseCache>();
            container.Resolve<IUtilsServiceClient>();

            // Each value below starts as "error" and is replaced inside its own try. A failure
            // there logs and leaves that one marker in the query, while the other values are still
            // filled.
            var licenseState = "error";
            try
            {
                // The product id and the Custom value both come from the same paid-license check,
                // in two different forms.
                licenseState = Dalrotia.SystemSpeedup.UI.ViewModels.Utilities.License.ValidPaid(license.GetLicense())
                                   ? "1119"
                                   : "1930";
            }
            catch (Exception e)
            {
                Log.Error(LogModule.ALL, "Unable to read feedback URL parameter productId: " + e.Message);
            }

            const string platform = "Windows";
            // The device id and the OS version are read outside any try, so a throw from them
            // reaches the caller.
            var uuid = DeviceId.Get();

            // Gives major.minor.build; for example, version 10.0.19045 gives "10.0.19045".
            var platformVersion = string.Format("{0}.{1}.{2}",
                Environment.OSVersion.Version.Major,
                Environment.OSVersion.Version.Minor,
                Environment.OSVersion.Version.Build);

            var locale = Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToUpper();

            var version = "error";
            try
            {
                version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            }
            catch (Exception e)
            {
                Log.Error(LogModule.ALL, "Unable to read feedback URL parameter productVersion: " + e.Message);
            }

            var custom = "error";
            try
            {
                custom = Dalrotia.SystemSpeedup.UI.ViewModels.Utilities.License.ValidPaid(license.GetLicense())
                             ? "Paid"
                             : "Free";
            }
            catch (Exception e)
            {
                Log.Error(LogModule.ALL, "Unable to read feedback URL parameter licenseState: " + e.Message);
            }

            var bundle = "error";
            try
            {
                // Reads the General key's Bundle value, with "std" when it is absent.
                bundle = RegistryHelper.ReadString(
                    Path.Combine(GlobalDefinitions.RegKey, "General"),
                    "Bundle",
                    "std");
                // The two listed bundle names are matched without regard to case and reported as
                // "std".
                if ((string.Compare(bundle, "asu80", StringComparison.CurrentCultureIgnoreCase) == 0) ||
                    (string.Compare(bundle, "aus60", StringComparison.CurrentCultureIgnoreCase) == 0))
                {
                    bundle = "std";
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.ALL, "Unable to read feedback URL parameter bundle: " + e.Message);
            }

            // The string begins with "?", so callers append it directly to a base address that has
            // no query.
            return string.Format("?DeviceID={0}&ProductID={1}&ProductVersion={2}&ProductLanguage={3}&PlatformType={4}&PlatformVersion={5}&Custom={6}&BundleID={7}",
                uuid, licenseState, version, locale, platform, platformVersion, custom, bundle);
        }

        /// <summary>
        /// Creates feedback URL with parameters
        /// </summary>
        /// <returns>feedback url</returns>
        public static string GetFeedbackUrl(IUnityContainer container, FeedbackType feedbackType)
        {
            var locale = Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToUpper();

            var url = "";

            // An unknown type throws before any parameters are built. For OnGoing feedback, the
            // locale "DE" selects a separate survey.
            switch (feedbackType)
            {
                case FeedbackType.OnGoing:
                    url = "DE".Equals(locale) ? "https://de.research.net/r/L7RMVZP" : "https://www.research.net/r/MVKYVW2";
                    break;
                case FeedbackType.Triggered:
                    url = "DE".Equals(locale) ? "https://www.research.net/r/3XJ6MYR" : "https://www.research.net/r/3XJ6MYR";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("feedbackType", feedbackType, null);
            }
            
            return url + GetFeedbackParams(container);
        }

        /// <summary>
        /// Creates support URL
        /// </summary>
        /// <returns>support url</returns>
        public static string GetSupportUrl()
        {
            return "https://www.vendor.example/support";
        }

        public static void OpenBuyUrl(IUnityContainer container)
        {
            // The license service is asked to open the buy-license section first.
            var response = container.Resolve<ILicenseServiceClient>().OpenConnect(new ConnectSectionArgs
            {
                Section = ConnectSection.BuyLicense
            });
            // Any response other than Success logs an error and falls back to the browser link
            // chosen by license state.
            if (response.Response != EResponse.Success)
            {
                Log.Error(LogModule.UserInterface, "OpenBuyUrl unsuccessful: " + response.Response.ToString());

                // fallback in case something went wrong
                var buyUrl = GetBuyUrl(container.Resolve<LicenseCache>() , container.Resolve<ISettingsServiceClient>());
                ProcessLauncher.ShowInBrowser(buyUrl);
            }
        }

        /// <summary>
        /// Open shop web link, base on the local and language
        /// </summary>
        public static void OpenShopUrl()
        {
            // Only the language is filled in, as the current culture's two-letter code in upper
            // case; every other query value is fixed.
            string url = String.Format("https://eshop.vendor.example/checkout?" +
                                       "product=1119" +
                                       "&language={0}" +
                                       "&runtime=12" +
                                       "&users=1" +
                                       "&x-subscription-type=annual" +
                                       "&x-a-source=product" +
                                       "&x-a-medium=crm-1119" +
                                       "&x-a-version=paid" +
                                       "&x-a-item=85" +
                                       "&x-a-item=buy",
                Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToUpper());
            Log.Verbose(LogModule.Optimizer, "Opening shop url: " + url);
            ProcessLauncher.ShowInBrowser(url);
        }

        public static void OpenFeedbackUrl(IUnityContainer container, FeedbackType feedbackType)
        {
            // Builds the full address with its query, logs it, then opens it.
            var url = GetFeedbackUrl(container, feedbackType);
            Log.Verbose(LogModule.Optimizer, "Opening feedback url: " + url);
            ProcessLauncher.ShowInBrowser(url);
        }

        public static void OpenSupportUrl()
        {
            var url = GetSupportUrl();
            Log.Verbose(LogModule.Optimizer, "Opening support url: " + url);
            ProcessLauncher.ShowInBrowser(url);
        }
    }
}
