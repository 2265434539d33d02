/*
 * Opens the context-menu feedback link by asking the link provider for a URI string, wrapping it
 * in a Uri and passing it to the URI handler. A debug message is logged only when the handler
 * reports success.
 */
using System;

using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.UiCore
{
    /// <summary>
    ///     Provides a basic implementation for contextmenu feedback reporting
    /// </summary>
    public class ContextMenuFeedbackReporter : IContextMenuFeedbackReporter
    {
        private readonly IUriHandler uriHandler;
        private readonly IFeedbackLinkProvider feedbackLinkProvider;
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        public ContextMenuFeedbackReporter(IUriHandler uriHandler, IFeedbackLinkProvider feedbackLinkProvider)
        {
            this.uriHandler = uriHandler;
            this.feedbackLinkProvider = feedbackLinkProvider;
        }

        /// <summary>
        ///     Opens the web browser or an mail client to send/report feedback
        /// </summary>
        public void OpenFeedbackPage()
        {
            var uriString = feedbackLinkProvider.GetContextMenuFeedbackLink();
            // The Uri constructor throws for a null or malformed string before the handler is
            // called. When Handle returns false, nothing is logged and no error is raised.
            if (uriHandler.Handle(new Uri(uriString)))
            {
                logger.Value.Debug(string.Format("Feedback uri was opened: {0}", uriString));
            }
        }
    }
}
