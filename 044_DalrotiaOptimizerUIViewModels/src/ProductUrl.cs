/*
 * Builds and opens the product's web pages for purchase, support and feedback surveys. The buy
 * page and the feedback values depend on whether the cached license is a valid paid one. The
 * feedback address is a survey base, chosen by feedback type and UI language, followed by a query
 * string of device, version, language, platform, license and bundle values. Opening the buy page
 * first asks the license service, and the browser is used only when that call does not succeed.
 */
namespace Dalrotia.Optimizer.UI.ViewModels
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Threading;

    using Dalrotia.Optimizer.Common.Tools;
    using Dalrotia.Optimizer.Core.Common.Library;
    using Dalrotia.Optimizer.Core.Services.Interface;
    using Dalrotia.Optimizer.UI.ViewModels.Utilities;

    using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
    using Microsoft.Practices.Unity;
    using System.Globalization;

    public static class ProductUrl
    {
        /// <summary>
        /// Maps a culture code to the language code sent to the web. Codes containing pt-br, zh-tw
        /// or zh-cn go out lowercased in full, so "pt-BR" becomes "pt-br". A code naming a specific
        /// culture is cut to its two-letter language, so "de-DE" becomes "de". Anything else, such
        /// as the neutral "de", is returned unchanged.
        /// </summary>
        private static string CultureCodeToSpeedupCode(string cultureCode)
        {
            // some languages need to be sent as is
            if (cultureCode.ToLowerInvariant().Contains("pt-br")
                ||
                cultureCode.ToLowerInvariant().Contains("zh-tw")
                ||
                cultureCode.ToLowerInvariant().Contains("zh-cn"))
            {
                return cultureCode.ToLowerInvariant();
            }

            CultureInfo[] cinfo = CultureInfo.GetCultures(CultureTypes.SpecificCultures);
            foreach (CultureInfo cul in cinfo)
            {
                if (cul.Name.ToLowerInvariant().Equals(cultureCode.ToLowerInvariant()))
                {
                    return cul.TwoLetterISOLanguageName;
                }
            }

            return cultureCode;
        }

        public static string GetBuyUrl(LicenseCache licenseCache, ISettingsServiceClient settingsService)
        {
            // Paid licenses get the upgrade page; all other licenses get the purchase landing
            // page.
            if (License.ValidPaid(licenseCache.GetLicense()))
            {
                return "https://www.vendor.example/en/optimizer-upgrade-lp";
            }
            else
            {
                return "https://www.vendor.example/de/optimizer-lp";
            }
        }

        public static string GetFeedbackParams(IUnityContainer container)
        {
            var licenseCache = container.Resolve<LicenseCache>();
            var utilsServices = container.Resolve<Dalrotia.Optimizer.Core.Services.Interface.IUtilsServiceClient>();

            // Each parameter starts as "error" and is replaced only when its read succeeds, so a
            // failure is logged and the query string is still built with that marker.
            string productId = "error";
            try
            {
                productId = License.ValidPaid(licenseCache.GetLicense()) ? "2217" : "2218";
            }
            catch (Exception e)
            {
                Dalrotia.Optimizer.Common.Tools.Log.Error(Dalrotia.Optimizer.Common.Tools.LogModule.ALL, "Unable to read feedback URL parameter productId: " + e.Message);
            }

            string platformType = "Windows";
            string deviceId = DeviceId.Get();
            // The OS version as major.minor.build, for example 10.0.19045.
            string platformVersion = string.Format("{0}.{1}.{2}", Environment.OSVersion.Version.Major, Environment.OSVersion.Version.Minor, Environment.OSVersion.Version.Build);
            // The upper-cased two-letter language of the current thread's culture, for example
            // "EN".
            string productLanguage = Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToUpper();

            string productVersion = "error";
            try
            {
                // Get this assembly's location, which should be where the executable is.
                string location = Assembly.GetExecutingAssembly().Location;

                FileVersionInfo viVersion = FileVersionInfo.GetVersionInfo(location);

                productVersion = viVersion.FileVersion;
            }
            catch (Exception e)
            {
                Dalrotia.Optimizer.Common.Tools.Log.Error(Dalrotia.Optimizer.Common.Tools.LogModule.ALL, "Unable to read feedback URL parameter productVersion: " + e.Message);
            }

            string licenseState = "error";
            try
            {
                licenseState = License.ValidPaid(licenseCache.GetLicense()) ? "Paid" : "Free";
            }
            catch (Exception e)
            {
                Dalrotia.Optimizer.Common.Tools.Log.Error(Dalrotia.Optimizer.Common.Tools.LogModule.ALL, "Unable to read feedback URL parameter licenseState: " + e.Message);
            }

            string bundle = "error";
            try
            {
                // Read from the General subkey of the optimizer registry key, with "std" passed as
                // the fallback value; the two listed bundle codes, compared case-insensitively,
                // are also reported as "std".
                bundle = RegistryHelper.ReadString(Path.Combine(GlobalDefinitions.OptimizerRegKey, "General"), "Bundle", "std");
                if (0 == string.Compare(bundle, "AO002", true) || 0 == string.Compare(bundle, "AO001", true))
                {
                    bundle = "std";
                }
            }
            catch (Exception e)
            {
                Dalrotia.Optimizer.Common.Tools.Log.Error(Dalrotia.Optimizer.Common.Tools.LogModule.ALL, "Unable to read feedback URL parameter bundle: " + e.Message);
            }

            // The license state travels in the Custom parameter and the bundle in BundleID.
            return string.Format( "?DeviceID={0}&ProductID={1}&ProductVersion={2}&ProductLanguage={3}&PlatformType={4}&PlatformVersion={5}&Custom={6}&BundleID={7}", deviceId, productId, productVersion, productLanguage, platformType, platformVersion, licenseState, bundle);
        }

        public static string GetFeedbackUrl(IUnityContainer container, FeedbackType feedbackType)
        {
            var productLanguage = Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToUpper();
            string baseUrl = string.Empty;

            // A German UI culture picks the German survey of each type; any other feedback type
            // throws ArgumentOutOfRangeException.
            switch (feedbackType)
            {
                case FeedbackType.OnGoing:
                    baseUrl = "DE".Equals(productLanguage) ? "https://de.research.net/r/NSCVYHB" : "https://www.research.net/r/F8SSDWJ";
                    break;
                case FeedbackType.Triggered:
                    baseUrl = "DE".Equals(productLanguage) ? "https://de.research.net/r/FV8PT6M" : "https://www.research.net/r/F7DGPZR";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("feedbackType", feedbackType, null);
            }

            return baseUrl + GetFeedbackParams(container);
        }

        public static string GetSupportUrl()
        {
            return @"https://www.vendor.example/support";
        }

        public static void OpenBuyUrl(IUnityContainer container)
        {
            var licenseService = container.Resolve<ILicenseServiceClient>();
            // The license service is tried first; only a non-success response is logged and falls
            // back to opening the buy page in the browser, chosen from the cached license.
            DefaultResponse resp = licenseService.OpenConnect(new ConnectSectionArgs { Section = ConnectSection.NONE });
            if (resp.Response != EResponse.SUCCESS)
            {
                Log.Error(LogModule.SETTINGS_SERVICE_CLIENT, "OpenBuyUrl unsuccessful: " + resp.Response);
                ProcessLauncher.ShowInBrowser(ProductUrl.GetBuyUrl(container.Resolve<LicenseCache>(), container.Resolve<ISettingsServiceClient>()));
            }
        }

        public static void OpenFeedbackUrl(IUnityContainer container, FeedbackType feedbackType)
        {
            ProcessLauncher.ShowInBrowser(GetFeedbackUrl(container, feedbackType));
        }

        public static void OpenSupportUrl()
        {
            ProcessLauncher.ShowInBrowser(GetSupportUrl());
        }
    }
}
