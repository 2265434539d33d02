/*
 * Supplies the localized purchase, feedback and support addresses and opens them in the browser. A
 * purchase first asks the license service to open its connect section. Only a reply other than
 * success logs the code and opens the localized fallback address instead.
 */
namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    using System;

    using Dalrotia.Optimizer.Common.Tools;
    using Dalrotia.PrivacyPal.Core.CommonUtils;
    using Dalrotia.PrivacyPal.Core.Contracts;
    using Dalrotia.PrivacyPal.UI.Resources.Text;

    using Microsoft.Practices.Unity;
    using ProcessLauncher = Dalrotia.Optimizer.Core.Common.Library.ProcessLauncher; // Optimizer's, in 043

    public static class ProductUrl
    {
        public static string GetBuyUrl()
        {
            return Localization.UrlConnectFallback;
        }

        public static string GetFeedbackUrl(FeedbackType feedbackType)
        {
            switch (feedbackType)
            {
                case FeedbackType.OnGoing:
                    return Localization.UrlOnGoingFeedback;
                case FeedbackType.Triggered:
                    return Localization.UrlTriggeredFeedback;
                default:
                    // Any FeedbackType other than OnGoing or Triggered throws
                    // ArgumentOutOfRangeException, before anything is launched.
                    throw new ArgumentOutOfRangeException("feedbackType", feedbackType, null);
            }
        }

        public static string GetSupportUrl()
        {
            return Localization.UrlSupport;
        }

        public static void OpenBuyUrl(IUnityContainer container)
        {
            // The license client is resolved from the given container on every call.
            var response = container.Resolve<ILicenseServiceClient>().OpenConnect(new ConnectSectionArgs
                                                                                      {
                                                                                          Section = ConnectSection.ValueSelection
                                                                                      });
            // A successful reply opens nothing here. Any other code is logged, for example
            // Pending, and then the purchase address is opened in the browser.
            if (response.Response != EResponse.DoneSuccessfully)
            {
                Log.Error(LogModule.License, "OpenBuyUrl unsuccessful: " + response.Response);
                ProcessLauncher.ShowInBrowser(GetBuyUrl());
            }
        }

        public static void OpenFeedbackUrl(IUnityContainer container, FeedbackType feedbackType)
        {
            // Only the feedback type selects the address that is opened.
            ProcessLauncher.ShowInBrowser(GetFeedbackUrl(feedbackType));
        }

        public static void OpenSupportUrl()
        {
            ProcessLauncher.ShowInBrowser(GetSupportUrl());
        }
    }
}
