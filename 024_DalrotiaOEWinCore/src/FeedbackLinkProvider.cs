/*
 * Builds feedback survey links by filling one query-string template with a base survey address and
 * device, product, platform and bundle details. GetFeedbackLink picks the base address from the
 * shared bundle id, while GetContextMenuFeedbackLink uses a fixed one; both go through
 * CreateFeedbackLink.
 */
using System;
using System.ComponentModel.Composition;

namespace Dalrotia.OE.WinCore
{
    [Export(typeof(IFeedbackLinkProvider))]
    public class FeedbackLinkProvider : IFeedbackLinkProvider
    {
        /// <summary>
        /// Placeholder 0 is the base address and 1 to 7 are filled in argument order by
        /// CreateFeedbackLink, so the two must change together; values are inserted without URL
        /// encoding.
        /// </summary>
        private const string FeedbackUriTemplate =
            "{0}?DeviceId={1}&ProductVersion={2}&ProductLanguage={3}&PlatformType={4}&PlatformVersion={5}&BundleId={6}&Custom={7}";

        private const string FassFeedbackLink = "https://www.research.net/r/P8PQZ9W";

        private const string PrimeFeedbackLink = "https://www.research.net/r/Q89J23J";

        private const string DefaultFeedbackLink = "https://www.research.net/r/BJ6JCWV";


        private const string ContextMenuFeedbackLink = "https://www.research.net/r/XD583RZ";

        public string GetFeedbackLink()
        {
            // Any unmatched id, including null, falls to the default address.
            switch(OeSharedSettings.BundleId)
            {
                case "fass0":
                    return CreateFeedbackLink(FassFeedbackLink);
                case "aps10":
                case "aps20":
                    return CreateFeedbackLink(PrimeFeedbackLink);
                default:
                    return CreateFeedbackLink(DefaultFeedbackLink);
            }                                    
        }
        
        public string GetContextMenuFeedbackLink()
        {
            return CreateFeedbackLink(ContextMenuFeedbackLink);
        }

        private string CreateFeedbackLink(string feedbackUrl)
        {
            // ToString(3) keeps major, minor and build, e.g. 10.0.19045.
            return string.Format(FeedbackUriTemplate, feedbackUrl, DeviceInformation.Instance.DeviceId,
                                OeProductInfo.Instance.CurrentVersion,
                                OeProductInfo.Instance.CurrentLanguageName, "Windows",
                                Environment.OSVersion.Version.ToString(3), OeSharedSettings.BundleId,
                                OeSharedSettings.DownloadSource);
        }
    }
}
