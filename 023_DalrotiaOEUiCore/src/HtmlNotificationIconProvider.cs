/*
 * Resolves a notification icon id to an icon location and delivers it through a callback. Ids in a
 * small fixed table map to image files under the installation directory and are answered at once.
 * Any other id is treated as an app id and looked up by asking the launcher for the logged-on
 * user's apps, and the callback runs later from the broker's response. When that lookup fails, the
 * callback is never invoked and only a warning is logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.Acp.Resources.ConnectClient;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.UiCore
{
    public class HtmlNotificationIconProvider : IHtmlNotificationIconProvider
    {
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        private readonly IAcpMessageBroker acpMessageBroker;
        private readonly IDictionary<string, string> predefinedIcons;

        public HtmlNotificationIconProvider(IAcpMessageBroker acpMessageBroker)
        {
            this.acpMessageBroker = acpMessageBroker;
            // Built once per instance. The double-underscore keys are the reserved ids that pick a
            // bundled image instead of an app icon.
            predefinedIcons = new Dictionary<string, string>
            {
                {"__checkmark", OeProductInfo.Instance.MakeFullPathInInstallationDirectory(@"pages\notification\images\checkmark.png")},
                {"__alert", OeProductInfo.Instance.MakeFullPathInInstallationDirectory(@"pages\notification\images\alert.png")},
                {"__launcherLogo", OeProductInfo.Instance.MakeFullPathInInstallationDirectory(@"pages\notification\images\logo.png")}
            };
        }

        /// <summary>
        /// Callers must not rely on the callback running before this returns, or running at all.
        /// Predefined ids call back inline, and app ids call back only on a successful lookup.
        /// </summary>
        public void GetIconPathAsync(string iconId, Action<string> resultCallback)
        {
            var predefinedIcon = GetPredefinedIcon(iconId);
            if (predefinedIcon != null)
            {
                resultCallback(predefinedIcon);
                return;
            }
            GetAppIconAsync(iconId, resultCallback);
        }

        private string GetPredefinedIcon(string iconId)
        {
            string path;
            // Keys use the dictionary's default case-sensitive comparison, so "__Alert" falls
            // through to the app lookup.
            if (!predefinedIcons.TryGetValue(iconId, out path))
            {
                return null;
            }
            return path;
        }

        private void GetAppIconAsync(string appId, Action<string> resultCallback)
        {
            // The request lists every app for the current user's SID, and the handler below picks
            // out the wanted app.
            var request = Request.Create(httpMethod: "GET", application: "launcher", path: "/apps?filter[usersid]=" + SessionUtils.GetLoggedOnUserSid());
            acpMessageBroker.DispatchRequest<AppInformation>(request, (CollectionResponse<AppInformation> response) =>
            {
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    logger.Value.Warn("Cannot get icon for {0}. Querying the apps failed with code {1}", appId, response.StatusCode);
                    return;
                }
                // Takes the active icon of the first app whose Id equals appId exactly. A missing
                // app and an app with no active icon both yield null.
                var iconPath = response.Payload.Data.Where(d => d.Id.Equals(appId)).Select(d => d.Attributes.Icon.Active).FirstOrDefault();
                if (iconPath == null)
                {
                    logger.Value.Warn("Cannot get icon for {0}. There is no corresponding app available.", appId);
                    return;
                }
                resultCallback(iconPath);
            });
        }
    }
}
