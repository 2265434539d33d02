/*
 * Holds the shared flow for putting identifier cookies into one browser. SetCookies first checks
 * that the browser is installed. It then fetches the device id asynchronously and, in the success
 * callback, writes DEVICE_ID and then USER_ID through the abstract WriteCookie that each browser
 * subclass implements. A failure while fetching the device id is logged as a warning and not
 * thrown, and in that case no cookie is written.
 */
using Dalrotia.OE.WinCore;
namespace Dalrotia.OE.ServiceHost
{
    using System.Linq;

    using Dalrotia.Acp.Messages.JsonApi;
    using Dalrotia.OE.WinCore.Interface;
    using Dalrotia.OE.WinCore.RemoteResources;
    using Dalrotia.OE.WinCore.Utility;

    public abstract class CookieAccessorBase : ICookieAccessor
    {
        private readonly IBrowserInfo browserInfo;
        private readonly Browser browser;
        private readonly IBackendDeviceIdProvider backendDeviceIdProvider;
        private readonly IRemoteResource<ProfileInfoData> usersRemoteResource;

        /// <summary>
        /// The leading dot matters: the Firefox subclass strips the first character to get its base
        /// domain.
        /// </summary>
        protected string HostName { get; } = ".dalrotia.com";

        protected CookieAccessorBase(IBrowserInfo browserInfo, Browser browser, IBackendDeviceIdProvider backendDeviceIdProvider, IRemoteResource<ProfileInfoData> usersRemoteResource)
        {
            this.browserInfo = browserInfo;
            this.browser = browser;
            this.backendDeviceIdProvider = backendDeviceIdProvider;
            this.usersRemoteResource = usersRemoteResource;
        }

        public void SetCookies()
        {
            // When the browser is missing, the method returns silently, with no callback and no
            // log entry.
            if (!this.browserInfo.BrowserIsInstalled(this.browser))
            {
                return;
            }

            this.backendDeviceIdProvider.GetDeviceIdAsync(
                deviceId =>
                {
                    // The device cookie is written before the user id is looked up, so DEVICE_ID
                    // is still stored when USER_ID is skipped below.
                    this.SetDeviceIdCookie(deviceId);
                    this.SetUserIdCookie();
                },
                exception =>
                    {
                        LoggerFacade.GetCurrentClassLogger()
                            .Warn(string.Format("Writing the cookies failed. Exception: {0}", exception));
                    });
        }

        protected abstract void WriteCookie(string name, string value);

        private void SetDeviceIdCookie(string deviceId)
        {
            this.WriteCookie("DEVICE_ID", deviceId);
        }

        private void SetUserIdCookie()
        {
            // A null result, null Data, an empty list or a null Id all turn into null through the
            // null-conditional chain. The check below then catches it.
            string userId = this.usersRemoteResource.GetAll()?.Data?.FirstOrDefault()?.Id;

            if (string.IsNullOrEmpty(userId))
            {
                LoggerFacade.GetCurrentClassLogger()
                    .Warn("Writing the userId to a cookie failed. Exception: Could not get userId.");
                return;
            }

            this.WriteCookie("USER_ID", userId);
        }
    }
}
