/*
 * Builds a feedback-form URI from the device identifier, current language name and current
 * version, then passes it to the injected URI handler. A debug line is logged only when the
 * handler reports success.
 */
namespace Dalrotia.OE.UiCore
{
    using System;
    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Interface;
    using Dalrotia.OE.WinCore.Utility;

    public class FeedbackReporter : IFeedbackReporter
    {
        private readonly IUriHandler uriHandler;
        private readonly Dalrotia.OE.WinCore.Lazy<Dalrotia.OE.WinCore.Interface.ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        private const string FeedbackUrlTemplate = "https://www.vendor.example/feedbackForm?id={0}&lang={1}&ver={2}";

        public FeedbackReporter(IUriHandler uriHandler)
        {
            this.uriHandler = uriHandler;
        }

        public void OpenFeedbackPage()
        {
            // Argument order must match the template placeholders: device id, then language, then
            // version.
            var url = String.Format(FeedbackUrlTemplate, DeviceInformation.Instance.DeviceId
                    , OeProductInfo.Instance.CurrentLanguageName, OeProductInfo.Instance.CurrentVersion);

            // A false result is ignored without logging; new Uri throws if the formatted string is
            // not a valid absolute URI.
            if (this.uriHandler.Handle(new Uri(url)))
            {
                this.logger.Value.Debug(String.Format("Feedback uri was opened: {0}", url));
            }
        }
    }
}
