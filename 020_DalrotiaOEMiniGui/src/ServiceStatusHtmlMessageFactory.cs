/*
 * Turns a service status change into a sized HTML notification, or into null when that change
 * needs no notification. A switch picks a resource text; for Installed and for the error and
 * restart states the choice depends on the last handled status. Then notification.html is read
 * from the installation directory, its CSS widths, font size and image URLs are parsed and
 * rewritten, and the service name is inserted into the text. The measured width of the final text
 * sets the widths written back into the styles.
 */
using System.Windows;
using System.Windows.Media;
using Dalrotia.OE.UiCore;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.ServiceModel;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.MiniGui
{
    public class ServiceStatusHtmlMessageFactory : IServiceStatusHtmlMessageFactory
    {
        private readonly ISystemIOWrapper systemIoWrapper;

        public ServiceStatusHtmlMessageFactory(ISystemIOWrapper systemIoWrapper)
        {
            this.systemIoWrapper = systemIoWrapper;
        }

        public string GetHtmlMessage(string serviceIdentifier, string serviceName, Status serviceStatus, Status lastHandledStatus)
        {
            var messageText = GetServiceStatusText(serviceIdentifier, serviceStatus, lastHandledStatus);
            // A null text skips loading the template, so the caller receives null and has nothing
            // to show.
            return messageText == null ? null : PrepareHtmlTemplateForMessage(serviceName, serviceStatus, messageText);
        }

        private string GetServiceStatusText(string serviceIdentifier, Status currentStatus, Status lastHandledStatus)
        {
            string message;
            // Null means the change is not announced. Installed is announced only when the
            // previous handled status was something else. Each error state, and RestartRequired,
            // is announced only when it follows the matching step. For example, DownloadError
            // after Downloading gives a text, while DownloadError after Installed gives null.
            // Statuses the switch does not list also give null.
            switch (currentStatus)
            {
                case Status.Downloading:
                    message = Properties.ResourcesEvreBexMiniGui.notifMessageServiceDownloading;
                    break;
                case Status.Installing:
                    message = Properties.ResourcesEvreBexMiniGui.notifMessageServiceInstalling;
                    break;
                case Status.Installed:
                    if (lastHandledStatus != Status.Installed)
                    {
                        // The "antivirus" service gets its own installed text; every other service
                        // gets the generic one.
                        message = (serviceIdentifier == "antivirus") ? Properties.ResourcesEvreBexMiniGui.notifMessageServiceInstalledAndPcIsProtected : Properties.ResourcesEvreBexMiniGui.notifMessageServiceInstalled;
                    }
                    else
                    {
                        message = null;
                    }
                    break;
                case Status.DownloadError:
                    message = lastHandledStatus == Status.Downloading ? Properties.ResourcesEvreBexMiniGui.notifMessageServiceDownloadError : null;
                    break;
                case Status.InstallationError:
                    message = lastHandledStatus == Status.Installing ? Properties.ResourcesEvreBexMiniGui.notifMessageServiceInstallationError : null;
                    break;
                case Status.RestartRequired:
                    message = lastHandledStatus == Status.Installing ? Properties.ResourcesEvreBexMiniGui.notifMessageRestartRequired : null;
                    break;
                default:
                    message = null;
                    break;
            }
            return message;
        }

        private string PrepareHtmlTemplateForMessage(string serviceName, Status serviceStatus, string messageText)
        {
            string htmlForMessage = LoadNotificationHtmlTemplate();

            // messageWidth adds up the logo and close-button widths taken from the CSS, plus the
            // measured text width added later. The font size of 12 is used only when no
            // ".advert-text a" rule is found.
            int messageWidth = 0;
            int fontsize = 12;
            string closeImage = null;
            string dalrotiaLogo = null;
            // UpdateUrlInProperty fills "{0}" with an image file name. The result is a file URL
            // into pages\notification\images under the installation path.
            string backgroundUrlTemplate = "url(\"File:///" + OeProductInfo.Instance.InstallationPath + "\\pages\\notification\\images\\{0}\")";

            HtmlParser htmlParser = new HtmlParser(htmlForMessage);

            var cSsStyles = htmlParser.ReadStyles();

            foreach (var cssStyle in cSsStyles)
            {
                if (cssStyle.Name == ".dalrotia-logo")
                {
                    messageWidth += this.ParsePixelValue(cssStyle.Values["width"]);
                    dalrotiaLogo = this.UpdateUrlInProperty(cssStyle.Values["background"], backgroundUrlTemplate, GetImageFileNameFromStatus(serviceStatus));
                }

                else if (cssStyle.Name == ".advert-close span")
                {
                    closeImage = this.UpdateUrlInProperty(cssStyle.Values["background"], backgroundUrlTemplate, "x-close2.png");
                }

                else if (cssStyle.Name == ".advert-close")
                {
                    messageWidth += this.ParsePixelValue(cssStyle.Values["width"]);
                }

                else if (cssStyle.Name == ".advert-text a")
                {
                    // ParsePixelValue returns 0 when parsing fails, so an unreadable font-size
                    // gives 0 rather than keeping the default of 12.
                    fontsize = this.ParsePixelValue(cssStyle.Values["font-size"]);
                }
            }

            // The resource text is a format string with {0} for the service name. It is formatted
            // before measuring so that the width fits the final text.
            messageText = string.Format(messageText, serviceName);
            const int extraSpaceWidth = 20;
            // For example, text measured at 230 px becomes 250 px. With a 40 px logo and a 30 px
            // close button, the container is 320 px and the body is 322 px.
            var textWidht = GetMessageWidthFromText(messageText, fontsize) + extraSpaceWidth;

            messageWidth += textWidht;
            htmlParser.UpdateStyle(".advert-text", "width", textWidht + "px");
            htmlParser.UpdateStyle(".advert-text a", "width", textWidht + "px");
            htmlParser.UpdateStyle(".advert-container", "width", messageWidth + "px");

            //ui core window resource width widtness +2.
            htmlParser.UpdateStyle(".body", "width", (messageWidth + 2) + "px");

            if (closeImage != null)
            {
                htmlParser.UpdateStyle(".advert-close span", "background", closeImage);
            }

            if (dalrotiaLogo != null)
            {
                htmlParser.UpdateStyle(".dalrotia-logo", "background", dalrotiaLogo);
            }

            // The formatted text becomes the content of the message_text span. The returned Html
            // includes every style update made above.
            htmlParser.SetTagContent("<span id=\"message_text\">", messageText);
            return htmlParser.Html;
        }

        private int GetMessageWidthFromText(string message, int fontsize)
        {
            // Width is measured with WPF FormattedText in Kievit Light at medium weight, the given
            // size and the product culture. The int cast drops the fraction, so 231.7 becomes 231.
            var fontFamily = new FontFamily("Kievit Light");
            var typeface = new Typeface(fontFamily, FontStyles.Normal, FontWeights.Medium, FontStretches.Normal);
            var ft = new FormattedText(message, OeProductInfo.Instance.Culture, FlowDirection.LeftToRight, typeface, fontsize, Brushes.White);
            return (int)ft.Width;
        }

        private int ParsePixelValue(string value)
        {
            var result = 0;
            // Removes every "px" and parses the rest. "14px" gives 14, while values such as
            // "1.5em" or "auto" fail to parse and give 0.
            value = value.Replace("px", string.Empty);
            int.TryParse(value, out result);
            return result;
        }

        private string UpdateUrlInProperty(string property, string urlTemplate, params object[] value)
        {
            // Keeps everything after the first ')' of the old value. So "url(a.png) no-repeat"
            // keeps " no-repeat", and only the url(...) part is replaced. With no ')', IndexOf
            // returns -1, and the whole old value is appended after the new URL.
            string partAfter = property.Substring(property.IndexOf(')') + 1);
            urlTemplate = string.Format(urlTemplate, value);
            urlTemplate = urlTemplate.Replace(@"\", "/");
            return urlTemplate + partAfter;
        }

        private string LoadNotificationHtmlTemplate()
        {
            string notificationPath = OeProductInfo.Instance.MakeFullPathInInstallationDirectory(@"pages\notification\notification.html");
            // The template is read from disk on every call, so nothing is cached between
            // notifications.
            return systemIoWrapper.ReadAllText(notificationPath);
        }

        private string GetImageFileNameFromStatus(Status status)
        {
            // Installed gets a checkmark, the two error states and RestartRequired get an alert
            // icon, and any other status gets the logo.
            switch (status)
            {
                case Status.Installed:
                    return "checkmark.png";

                case Status.DownloadError:
                case Status.InstallationError:
                case Status.RestartRequired:
                    return "alert.png";
                default:
                    return "logo.png";
            }
        }
    }
}
