/*
 * Writes a device id cookie and a user id cookie into one browser, leaving the storage format to
 * the subclass's WriteCookie. SetCookies does nothing if the browser is not installed. Otherwise
 * it asks for the device id asynchronously, and the success callback writes the device id cookie
 * and then a user id cookie taken from the first profile of the remote users resource. Each write
 * catches and logs its own failure, so one failing write does not stop the other.
 */
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.Acp.Resources.ConnectClient;
using Dalrotia.Acp.Resources.ConnectServices;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.RemoteResources;
using Dalrotia.OE.WinCore.Utility;
using System;
using System.Linq;

using Browser = Dalrotia.Acp.Resources.ConnectServices.Browser;
namespace Dalrotia.OE.BrowserExtension
{
    public abstract class CookieAccessorBase : ICookieAccessor
    {
        private readonly IBrowserInfo browserInfo;
        private readonly Browser browser;
        private readonly IBackendDeviceIdProvider backendDeviceIdProvider;
        private readonly IRemoteResource<ProfileInfoData> usersRemoteResource;

        protected CookieAccessorBase(IBrowserInfo browserInfo, Browser browser, IBackendDeviceIdProvider backendDeviceIdProvider, IRemoteResource<ProfileInfoData> usersRemoteResource)
        {
            this.browserInfo = browserInfo;
            this.browser = browser;
            this.backendDeviceIdProvider = backendDeviceIdProvider;
            this.usersRemoteResource = usersRemoteResource;
        }

        /// <summary>
        /// Host that subclasses store with each cookie; it is set once and cannot be changed.
        /// </summary>
        protected string HostName { get; } = ".dalrotia.com";

        public void SetCookies()
        {
            if (!browserInfo.IsBrowserInstalled(browser))
            {
                return;
            }
            // Both cookies are written only inside the success callback; if the device id cannot
            // be obtained, neither is written and the failure is logged as a warning.
            backendDeviceIdProvider.GetDeviceIdAsync(deviceId =>
            {
                SetDeviceIdCookie(deviceId);
                SetUserIdCookie();
            }, exception => LoggerFacade.GetCurrentClassLogger().Warn($"Writing the cookies failed. Exception: {exception}"));
        }

        private void SetDeviceIdCookie(string deviceId)
        {
            try
            {
                WriteCookie("DEVICE_ID", deviceId);
            }
            catch (Exception exception)
            {
                LoggerFacade.GetCurrentClassLogger().Warn("Writing the deviceId to a cookie failed. Exception: " + exception.Message);
            }
        }

        private void SetUserIdCookie()
        {
            try
            {
                var profileInfos = usersRemoteResource.GetAll();
                // Only the first profile is used. A null response or Data gives null here, while
                // an empty Data list makes First throw, which the catch below logs.
                var userId = profileInfos?.Data?.First()?.Id;
                // Null and empty ids are both skipped with a warning rather than written as an
                // empty cookie.
                if (string.IsNullOrEmpty(userId))
                {
                    LoggerFacade.GetCurrentClassLogger().Warn("Writing the userId to a cookie failed. Exception: Could not get userId.");
                    return;
                }
                WriteCookie("USER_ID", userId);
            }
            catch (Exception exception)
            {
                LoggerFacade.GetCurrentClassLogger().Warn("Writing the userId to a cookie failed. Exception: " + exception.Message);
            }
        }

        /// <summary>
        /// Subclasses store one name/value pair for HostName; anything they throw is caught and
        /// logged by the callers above.
        /// </summary>
        protected abstract void WriteCookie(string name, string value);
    }
}
