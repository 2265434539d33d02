/*
 * Builds the HTML for a service-status notification. GetServiceStatusText picks a resource text
 * from the current status, using the last handled status so that completion and error texts appear
 * only after the matching earlier stage; a null text means no notification.
 * PrepareHtmlTemplateForMessage then reads the notification template from the installation
 * directory and rewrites background image URLs as absolute file URLs. It also measures the
 * formatted message with WPF to size the text, container and body widths, and inserts the text
 * into the message span.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Dalrotia.OE.UiCore.Properties;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using static Dalrotia.OE.WinCore.Interface.ServiceModel;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.UiCore
{
    public class ServiceStatusHtmlMessageFactory : IServiceStatusHtmlMessageFactory
    {
        private readonly ISystemIOWrapper systemIoWrapper;
        private readonly Lazy<ILogger> logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        public ServiceStatusHtmlMessageFactory(ISystemIOWrapper systemIoWrapper)
        {
            this.systemIoWrapper = systemIoWrapper;
        }

        /// <summary>
        /// Returns null when the status change needs no message, before any template is read.
        /// </summary>
        public string GetHtmlMessage(string serviceIdentifier, string serviceName, Status serviceStatus, Status lastHandledStatus)
        {
            string serviceStatusText = GetServiceStatusText(serviceIdentifier, serviceStatus, lastHandledStatus);
            if (serviceStatusText == null)
            {
                return null;
            }

            return PrepareHtmlTemplateForMessage(serviceName, serviceStatus, serviceStatusText);
        }

        private string GetServiceStatusText(string serviceIdentifier, Status currentStatus, Status lastHandledStatus)
        {
            switch (currentStatus)
            {
                case Status.Downloading:
                    return ResourcesEvreBexUiCore.notifMessageServiceDownloading;
                case Status.Installing:
                    return ResourcesEvreBexUiCore.notifMessageServiceInstalling;
                case Status.Installed:
                    // Installed is announced only on a change into it. A repeated Installed
                    // returns null, and so does a first report, because the handler seeds unknown
                    // services as Installed. The antivirus service gets its own text.
                    if (lastHandledStatus != Status.Installed)
                    {
                        if (serviceIdentifier == "antivirus")
                        {
                            return ResourcesEvreBexUiCore.notifMessageServiceInstalledAndPcIsProtected;
                        }

                        return ResourcesEvreBexUiCore.notifMessageServiceInstalled;
                    }

                    return null;
                case Status.DownloadError:
                    // Errors and restart-required are reported only right after the stage they
                    // follow: DownloadError after Downloading, and InstallError or restart after
                    // Installing. Any other previous status, or any current status not listed,
                    // gives null.
                    if (lastHandledStatus != Status.Downloading)
                    {
                        return null;
                    }

                    return ResourcesEvreBexUiCore.notifMessageServiceDownloadError;
                case Status.InstallError:
                    if (lastHandledStatus != Status.Installing)
                    {
                        return null;
                    }

                    return ResourcesEvreBexUiCore.notifMessageServiceInstallationError;
                case Status.InstallationRestartRequired:
                    if (lastHandledStatus != Status.Installing)
                    {
                        return null;
                    }

                    return ResourcesEvreBexUiCore.notifMessageRestartRequired;
            }

            return null;
        }

        private string PrepareHtmlTemplateForMessage(string serviceName, Status serviceStatus, string messageText)
        {
            string htmlContent = LoadNotificationHtmlTemplate();
            int requiredWidth = 0;
            int messageFontSize = 12;

            string buttonBackgroundValue = null;
            string logoBackgroundValue = null;
            // The template's {0} is filled with an image file name. Backslashes in the
            // installation path become slashes in UpdateUrlInProperty.
            string baseUrlTemplate = "url(\"File:///" + OeProductInfo.Instance.InstallationPath + "\\pages\\notification\\images\\{0}\")";

            HtmlParser parser = new HtmlParser(htmlContent);
            List<CssStyle> cssStyles = parser.ReadStyles();
            // The total width is the logo width plus the close-button width plus the measured text
            // width. The font size stays 12 unless the link style supplies one.
            foreach (CssStyle cssStyle in cssStyles)
            {
                if (cssStyle.Name == ".dalrotia-logo")
                {
                    requiredWidth += ParsePixelValue(cssStyle.Values["width"]);
                    logoBackgroundValue = UpdateUrlInProperty(
                        cssStyle.Values["background"],
                        baseUrlTemplate,
                        GetImageFileNameFromStatus(serviceStatus));
                }
                else if (cssStyle.Name == ".advert-close span")
                {
                    buttonBackgroundValue = UpdateUrlInProperty(
                        cssStyle.Values["background"],
                        baseUrlTemplate,
                        "x-close2.png");
                }
                else if (cssStyle.Name == ".advert-close")
                {
                    requiredWidth += ParsePixelValue(cssStyle.Values["width"]);
                }
                else if (cssStyle.Name == ".advert-text a")
                {
                    messageFontSize = ParsePixelValue(cssStyle.Values["font-size"]);
                }
            }

            // The resource text is a format string whose {0} receives the service name.
            string notificationMessage = string.Format(messageText, serviceName);
            // Adds 20 pixels of slack. For example, with a 40px logo, a 20px close button and
            // 200px of measured text, the message width is 220, the container 280px and the body
            // 282px.
            int messageWidth = GetMessageWidthFromText(notificationMessage, messageFontSize) + 20;
            requiredWidth += messageWidth;

            parser.UpdateStyle(".advert-text", "width", messageWidth + "px");
            parser.UpdateStyle(".advert-text a", "width", messageWidth + "px");
            parser.UpdateStyle(".advert-container", "width", requiredWidth + "px");
            parser.UpdateStyle(".body", "width", (requiredWidth + 2) + "px");

            // Background rules are rewritten only when the matching selector was found in the
            // template.
            if (buttonBackgroundValue != null)
            {
                parser.UpdateStyle(".advert-close span",
                    "background",
                    buttonBackgroundValue);
            }

            if (logoBackgroundValue != null)
            {
                parser.UpdateStyle(".dalrotia-logo",
                    "background",
                    logoBackgroundValue);
            }

            parser.SetTagContent("<span id=\"message_text\">", notificationMessage);
            return parser.Html;
        }

        private int GetMessageWidthFromText(string message, int fontsize)
        {
            // This message requires a new widht to prevent the text overflow
            FontFamily fontFamily = new FontFamily("Kievit Light");
            Typeface typeface = new Typeface(fontFamily, FontStyles.Normal,
                FontWeights.Medium, FontStretches.Normal);

            // The width is measured in device-independent units using the product culture, then
            // truncated to an int.
            FormattedText noMessageTextPixelSize = new FormattedText(
                                                                    message,
                                                                    OeProductInfo.Instance.Culture,
                                                                    FlowDirection.LeftToRight,
                                                                    typeface,
                                                                    fontsize,
                                                                    Brushes.White);
            return (int)noMessageTextPixelSize.Width;
        }

        private int ParsePixelValue(string value)
        {
            // Strips "px" and parses the rest. Anything unparsable, such as "auto" or "1.5em",
            // gives 0, so that style adds no width.
            int result = 0;
            value = value.Replace("px", string.Empty);
            int.TryParse(value, out result);
            return result;
        }

        private string UpdateUrlInProperty(string property, string urlTemplate, params object[] value)
        {
            // Keeps whatever follows the first closing parenthesis. For example, "url(a.png)
            // no-repeat" becomes the new url(...) followed by " no-repeat". Without a ')', the
            // whole old value is appended after the new url.
            string propertyValueWithoutUrl = property.Substring(property.IndexOf(')') + 1);
            urlTemplate = string.Format(urlTemplate, value);

            // Make css file compatable with windows.
            urlTemplate = urlTemplate.Replace("\\", "/");

            // attach url for images in the style propert again with the remaining value.
            return urlTemplate + propertyValueWithoutUrl;
        }

        private string LoadNotificationHtmlTemplate()
        {
            // The template path is relative to the installation directory, the same folder tree
            // the image URLs point into.
            string pathToHtmlTemplate = OeProductInfo.Instance.MakeFullPathInInstallationDirectory(@"pages\notification\notification.html");
            return systemIoWrapper.ReadAllText(pathToHtmlTemplate);
        }

        private string GetImageFileNameFromStatus(Status status)
        {
            // Installed shows a checkmark, the error and restart statuses show an alert, and
            // Downloading, Installing or any other status shows the logo.
            switch (status)
            {
                case Status.Installed:
                    return "checkmark.png";
                case Status.DownloadError:
                case Status.InstallError:
                case Status.InstallationRestartRequired:
                    return "alert.png";
                default:
                    return "logo.png";
            }
        }
    }
}
