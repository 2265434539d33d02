/*
 * Builds the HTML for a service status notification. GetHtmlMessage maps the current and
 * previously handled status to a resource key. PrepareHtmlTemplateForMessage then reads the
 * notification template from the installation folder and scans its CSS rules for widths, font size
 * and image backgrounds. It measures the localized message to size the text, container and body,
 * points the logo and close images at installed files, and inserts the message. An empty string
 * means no notification is due.
 */
using System.Collections.Generic;
using System.Resources;
using System.Windows;
using System.Windows.Media;

using Dalrotia.OE.MiniGui.Properties;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using static Dalrotia.OE.WinCore.Interface.ServiceModel;
using Dalrotia.OE.WinCore.Utility;

using FlowDirection = System.Windows.FlowDirection;

namespace Dalrotia.OE.MiniGui
{
    public class GetServiceStatusHtmlMessage : IGetServiceStatusHtmlMessage
    {
        public GetServiceStatusHtmlMessage(ISystemIOWrapper systemIoWrapper)
        {
            this.systemIoWrapper = systemIoWrapper;
        }

        /// <summary>
        /// Downloading and Installing produce a message on every call, while the other cases need a
        /// transition from the previous status. The dictionary is only read, but it must hold
        /// serviceIdentifier for any other status, since its indexer throws KeyNotFoundException
        /// otherwise.
        /// </summary>
        public string GetHtmlMessage(string serviceIdentifier, Status currentStatus,
            Dictionary<string, Status> lastHandeledtServiceNotificationStatus)
        {
            if (currentStatus == Status.Downloading)
            {
                return PrepareHtmlTemplateForMessage(serviceIdentifier, "notifMessageServiceDownloading");
            }

            if (currentStatus == Status.Installing)
            {
                return PrepareHtmlTemplateForMessage(serviceIdentifier, "notifMessageServiceInstalling");
            }

            // Successful is announced only when the last handled status differed, so repeated
            // Successful reports give an empty string.
            if (lastHandeledtServiceNotificationStatus[serviceIdentifier] != Status.Successful
                && currentStatus == Status.Successful)
            {
                return PrepareHtmlTemplateForMessage(serviceIdentifier, "notifMessageServiceInstalled");
            }

            // Errors are reported only when they follow the matching phase; for example, Error
            // after Downloading yields no message.
            if (currentStatus == Status.DownloadError && lastHandeledtServiceNotificationStatus[serviceIdentifier] == Status.Downloading)
            {
                return PrepareHtmlTemplateForMessage(serviceIdentifier, "notifMessageServiceDownloadError");
            }

            if (currentStatus == Status.Error && lastHandeledtServiceNotificationStatus[serviceIdentifier] == Status.Installing)
            {
                return PrepareHtmlTemplateForMessage(serviceIdentifier, "notifMessageServiceInstallationError");
            }

            return string.Empty;
        }

        /// <summary>
        ///     Template fields:   Dalrotia logo, service name, close icon
        /// </summary>
        private string PrepareHtmlTemplateForMessage(string serviceModelIdentifier, string status)
        {
            // The template is read from disk again on every call.
            var notificationHtmlTemplate = LoadNotificationHtmlTemplate();
            // Width starts at zero and adds the logo and close widths, then the measured message
            // width. Font size stays 12 if the template has no ".advert-text a" rule.
            var width = 0;
            var fontSize = 12;
            string closeImageBackground = null, logoImageBackground = null;

            // {0} receives an image file name in UpdateUrlInProperty.
            var imagePathBase = "url(\"File:///" + OeProductInfo.Instance.InstallationPath +
                                "\\pages\\notification\\images\\{0}\")";
            var parser = new HtmlParser(notificationHtmlTemplate);
            var cssList = parser.ReadStyles();

            foreach (var cssStyle in cssList)
            {
                switch (cssStyle.Name)
                {
                    case ".dalrotia-logo":
                        {
                            width += ParsePixelValue(cssStyle.Values["width"]);
                            logoImageBackground = UpdateUrlInProperty(cssStyle.Values["background"], imagePathBase,
                                GetImageFileNameFromStatus(status));
                            break;
                        }
                    case ".advert-close span":
                        {
                            closeImageBackground = UpdateUrlInProperty(cssStyle.Values["background"], imagePathBase,
                                "x-close2.png");
                            break;
                        }
                    case ".advert-close":
                        {
                            width += ParsePixelValue(cssStyle.Values["width"]);
                            break;
                        }
                    case ".advert-text a":
                        {
                            fontSize = ParsePixelValue(cssStyle.Values["font-size"]);
                            break;
                        }
                }
            }

            var message = RetriveMessageString(serviceModelIdentifier, status);

            // Adds 20 px to the measured text. For example, logo 40, close 30 and text 200 give a
            // message width of 220, a container of 290 and a body of 292.
            var messageWidth = GetMessageWidthFromText(message, fontSize) + 20;
            width += messageWidth; 
            parser.UpdateStyle(".advert-text", "width", messageWidth + "px");
            parser.UpdateStyle(".advert-text a", "width", messageWidth + "px");
            parser.UpdateStyle(".advert-container", "width", width + "px");
            parser.UpdateStyle(".body", "width", (width+2) + "px");

            // The background stays null when no matching rule was found, so the template's own
            // value is kept.
            if (closeImageBackground != null)
            {
                parser.UpdateStyle(".advert-close span", "background", closeImageBackground);
            }

            if (logoImageBackground != null)
            {
                parser.UpdateStyle(".dalrotia-logo", "background", logoImageBackground);
            }

            parser.SetTagContent("<span id=\"message_text\">", message);

            return parser.Html;
        }

        private int GetMessageWidthFromText(string message, int fontsize)
        {
            var font = new FontFamily("Kievit Light");
            var typeface = new Typeface(font, FontStyles.Normal, FontWeights.Medium, FontStretches.Normal);
            // The measured width uses the product culture and a Medium "Kievit Light" typeface at
            // the template's font size.
            var text = new FormattedText(message, OeProductInfo.Instance.Culture, FlowDirection.LeftToRight, typeface,
                fontsize, Brushes.White);

            // The width is truncated to whole pixels.
            return (int)text.Width;
        }

        /// <summary>
        /// "48px" yields 48, while a value such as "1.5em" fails to parse and yields 0.
        /// </summary>
        private int ParsePixelValue(string value)
        {
            var width = 0;

            value = value.Replace("px", string.Empty);
            int.TryParse(value, out width);

            return width;
        }

        private string UpdateUrlInProperty(string property, string urlTemplate, params object[] value)
        {
            // Keeps everything after the first ')', such as " no-repeat center", and appends it to
            // the new url. Without a ')', IndexOf gives -1, so the whole old value becomes the
            // suffix.
            var valueSuffix = property.Substring(property.IndexOf(')') + 1);
            urlTemplate = string.Format(urlTemplate, value);
            // Backslashes in the installation path and the template are both turned into forward
            // slashes.
            urlTemplate = urlTemplate.Replace("\\", "/");
            return urlTemplate + valueSuffix;
        }

        private string RetriveMessageString(string serviceModelIdentifier, string status)
        {
            var manager = ResourcesEvreBexMiniGui.ResourceManager;
            // The status key's string is a format pattern whose {0} is the service name, looked up
            // under identifier + "ServiceName".
            return string.Format(manager.GetString(status), manager.GetString(serviceModelIdentifier + "ServiceName"));
        }

        private string LoadNotificationHtmlTemplate()
        {
            var notifMessageHtmlFullPath =
                OeProductInfo.Instance.MakeFullPathInInstallationDirectory("pages\\notification\\notification.html");

            return systemIoWrapper.ReadAllText(notifMessageHtmlFullPath);
        }

        private string GetImageFileNameFromStatus(string status)
        {
            // Both error keys contain "Error" and get the alert icon. Downloading and Installing
            // fall through to the logo.
            if (status == "notifMessageServiceInstalled")
            {
                return "checkmark.png";
            }

            if (status.Contains("Error"))
            {
                return "alert.png";
            } 

            return "logo.png";
            
        }

        private readonly ISystemIOWrapper systemIoWrapper;
    }
}
