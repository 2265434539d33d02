/*
 * Turns a notification command into display parameters whose HTML content may only be available
 * asynchronously. CreateAsync first produces the HTML through one of three paths, then copies
 * timing, priority and tracking fields into a HtmlNotificationParameter and hands it to the
 * caller's callback. A plain notification with message, icon and action is rewritten onto the
 * bundled template once the icon provider resolves its icon. A command with a template URI goes to
 * the template resolver, and anything else has placeholders replaced in its inline HTML.
 * Validation failures on the template path are logged and end the chain without calling back.
 */
using System;
using System.Collections.Generic;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.UiCore
{
    public class HtmlNotificationParameterFactory : IHtmlNotificationParameterFactory
    {
        public delegate void OnCreated(HtmlNotificationParameter htmlNotificationParameter);

        private readonly IHtmlTemplateResolver htmlTemplateResolver;
        private readonly IHtmlNotificationIconProvider htmlNotificationIconProvider;
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        public HtmlNotificationParameterFactory(IHtmlTemplateResolver htmlTemplateResolver, IHtmlNotificationIconProvider htmlNotificationIconProvider)
        {
            this.htmlTemplateResolver = htmlTemplateResolver;
            this.htmlNotificationIconProvider = htmlNotificationIconProvider;
        }

        /// <summary>
        /// Durations are whole seconds in the command, so AgeInSeconds 30 gives a DisplayDuration
        /// of 00:00:30. onCreated runs only if every asynchronous step upstream calls back.
        /// </summary>
        public void CreateAsync(NotifMessageCommand notifMessageCommand, OnCreated onCreated)
        {
            CreateHtmlContentAsync(notifMessageCommand, (htmlContent) =>
            {
                var notifParams = new HtmlNotificationParameter()
                {
                    Display = notifMessageCommand.Display,
                    DisplayDuration = TimeSpan.FromSeconds(notifMessageCommand.AgeInSeconds),
                    DisplayDelay = TimeSpan.FromSeconds(notifMessageCommand.DelayInSeconds),
                    DisplayPriority = notifMessageCommand.DisplayPriority,
                    TrackingId = notifMessageCommand.TrackingId,
                    HtmlContent = htmlContent
                };
                onCreated(notifParams);
            });
        }

        private void CreateHtmlContentAsync(NotifMessageCommand notifMessage, Action<string> asyncCallback)
        {
            // This check comes before the template check. A qualifying plain notification
            // therefore always uses the bundled template, and the conversion overwrites any
            // TemplateUri it already named.
            if (IsNonTemplatedNotification(notifMessage))
            {
                ConvertToTemplatedNotificationAsync(notifMessage, (converted) =>
                {
                    htmlTemplateResolver.CreateHtmlContentFromTemplateAsync(converted.TemplateUri, converted.Parameters, asyncCallback);
                });
                return;
            }
            if (IsTemplatedNotification(notifMessage))
            {
                htmlTemplateResolver.CreateHtmlContentFromTemplateAsync(notifMessage.TemplateUri, notifMessage.Parameters, asyncCallback);
                return;
            }
            // Fallback for commands that are neither, such as a display other than "notification"
            // with no template URI.
            var htmlContent = MessageHtmlHelper.ReplacePlaceholders(notifMessage.HtmlMessage, notifMessage.Parameters);
            asyncCallback(htmlContent);
        }

        private bool IsTemplatedNotification(NotifMessageCommand notifMessage)
        {
            return !string.IsNullOrEmpty(notifMessage.TemplateUri);
        }

        private void ConvertToTemplatedNotificationAsync(NotifMessageCommand notifMessage,
            Action<NotifMessageCommand> resultCallback)
        {
            // Changes the passed command in place (TemplateUri and Parameters) and returns that
            // same instance through resultCallback.
            htmlNotificationIconProvider.GetIconPathAsync(notifMessage.Icon, (iconPath) =>
            {
                notifMessage.TemplateUri = OeProductInfo.Instance.MakeFullPathInInstallationDirectory(@"pages\notification\notification_template.html");
                Uri action;
                // Action must be an absolute URI. A relative one such as "apps/store" is rejected
                // and the notification is dropped.
                if (!Uri.TryCreate(notifMessage.Action, UriKind.Absolute, out action))
                {
                    logger.Value.Warn("Cannot create HTML notification: '{0}' is not a valid action.", notifMessage.Action);
                    return;
                }
                Uri icon;
                if (!Uri.TryCreate(iconPath, UriKind.Absolute, out icon))
                {
                    logger.Value.Warn("Cannot create HTML notification: '{0}' is not a valid icon.", iconPath);
                    return;
                }
                if (notifMessage.Parameters == null)
                {
                    notifMessage.Parameters = new Dictionary<string, string>();
                }
                // These keys overwrite any same-named values the sender supplied, so the template
                // always receives the message, action and icon taken from the command itself.
                notifMessage.Parameters["message_text"] = notifMessage.HtmlMessage;
                notifMessage.Parameters["action_link"] = action.AbsoluteUri;
                notifMessage.Parameters["logo_uri"] = icon.AbsoluteUri;
                resultCallback(notifMessage);
            });
        }

        private bool IsNonTemplatedNotification(NotifMessageCommand notifMessage)
        {
            // All four conditions are required, and the display comparison is exact and
            // case-sensitive.
            return notifMessage.Display == "notification"
                    && !string.IsNullOrEmpty(notifMessage.HtmlMessage)
                    && !string.IsNullOrEmpty(notifMessage.Icon)
                    && !string.IsNullOrEmpty(notifMessage.Action);
        }
    }
}
