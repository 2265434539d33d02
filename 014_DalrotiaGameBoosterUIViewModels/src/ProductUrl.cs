/*
 * Builds and opens the purchase, feedback and support web addresses. The feedback address carries
 * the device id, assembly file version, UI language, OS version and paid or free status as query
 * values, and falls back to the bare survey address if collecting any of them throws. `OpenBuyUrl`
 * first asks the license service to open its connect section with the web launch target, and opens
 * the fixed shop address in the browser only when that call does not report success. The support
 * address picks a German or English page from the current culture.
 */
using Dalrotia.GameBooster.Core.CommonUtils;
using Dalrotia.GameBooster.Core.Contracts;
using Microsoft.Practices.Unity;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace Dalrotia.GameBooster.UI.ViewModels
{
    public static class ProductUrl
    {
        public static string GetBuyUrl()
        {
            return "https://eshop.productvendor.example/checkout?product=1119&runtime=12&users=1";
        }

        public static string GetFeedbackUrl(LicenseResponse license)
        {
            try
            {
                // Any exception from these lookups, device id included, leads to the catch block
                // and the parameterless address.
                String deviceId = Core.CommonUtils.DeviceId.Get();
                String protVer = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
                // Uppercased two-letter code: an English culture yields "EN".
                String lang = Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToUpper();
                String platformType = "Windows";
                // Example: Major 10, Minor 0, Build 123 gives "10.0.123"; the revision number is
                // left out.
                String platformVer = String.Format("{0}.{1}.{2}", Environment.OSVersion.Version.Major, Environment.OSVersion.Version.Minor, Environment.OSVersion.Version.Build);
                // Only a valid paid license reports "Paid"; expired paid licenses report "Free".
                String license_status = Dalrotia.GameBooster.UI.ViewModels.Utilities.License.ValidPaid(license) ? "Paid" : "Free";

                return String.Format("https://www.research.net/r/V3NLSFH?DeviceID={0}&ProductVersion={1}&ProductLanguage={2}&PlatformType={3}&PlatformVersion={4}&Custom={5}",
                    deviceId, protVer, lang, platformType, platformVer, license_status);
            }
            catch (Exception e)
            {
                // The failure is logged with its message, and the caller still gets a usable
                // address.
                Log.Error(LogModule.Server, "Unable to assemble feedback URL: " + e.Message);
                return "https://www.research.net/r/V3NLSFH";
            }
        }


        public static string GetSupportUrl()
        {
            // Case-insensitive check: a German culture selects "de", and every other language
            // falls back to "en".
            string countryCode = "de".Equals(Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName, StringComparison.OrdinalIgnoreCase) ? "de" : "en";
            return String.Format("http://www.productvendor.example/{0}/support", countryCode);
        }

        public static void OpenBuyUrl(IUnityContainer container)
        {
            // The license service is resolved from the passed container on each call, not cached.
            ILicenseServiceHost licenseSvc = container.Resolve<ILicenseServiceHost>();
            // first open the connect page (to get in session the status of licensing buy window )
            DefaultResponse response = licenseSvc.OpenConnect(new ConnectSectionArgs { Section = ConnectSection.LaunchWeb });

            // On success the service handles the purchase page itself, so no browser is opened
            // here.
            if (response.Response != EResponse.Success)
            {
                Log.Error(LogModule.ServiceHost, "OpenBuyUrl unsuccessful: " + response.Response);
                ProcessLauncher.ShowInBrowser(GetBuyUrl());
            }
        }

        public static void OpenFeedbackUrl(LicenseResponse license)
        {
            ProcessLauncher.ShowInBrowser(GetFeedbackUrl(license));
        }

        public static void OpenSupportUrl()
        {
            ProcessLauncher.ShowInBrowser(GetSupportUrl());
        }
    }
}
