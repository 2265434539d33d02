/*
 * Wraps an HTTP resource API at a configured base URL. Get and Put request JSON, send an
 * authorization header built from the stored password (or the generated device id when none is
 * stored), and return the "Resource" member of the parsed reply. GetDeviceId looks up the id of
 * the device category named by configuration and caches it in a static field shared by all
 * instances.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Dalrotia.Core;
using Dalrotia.VPN.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dalrotia.VpnService
{
    public class OeApi
    {
        private static readonly string BaseUrl = Properties.Settings.Default.OeApi;

        #region -- Helpers & co --
        private string GetAuthorizationHeader()
        {
            var msmPassword = DiContainer.GetValue<string>(Constants.MSM_PASSWORD_KEY);
            //In case user info is not yet available use device id by default
            if (string.IsNullOrEmpty(msmPassword))
            {
                return "GuestAdministrator" + GeneratedDeviceInfo.GetId();
            }
            return "GuestAdministrator" + msmPassword;
        }

        public async Task<JToken> Get(
            string resource,
            string filter = null)
        {
            // The filter is inserted as given and followed by "&", so filter "a eq 1" gives
            // "...?$format=json&a eq 1&$top=1000"; at most 1000 items are requested.
            var result = await HttpAsyncHelper.Get(
                BaseUrl +
                resource + "?" +
                "$format=json&" +
                (filter == null ? String.Empty : filter + "&")
                + "$top=1000",
                GetAuthorizationHeader());

            var resultObject = JObject.Parse(result);

            // Yields null when the reply has no "Resource" member.
            return resultObject["Resource"];
        }

        public async Task<JToken> Put(string resource, IResource data)
        {
            var result =
                await
                    HttpAsyncHelper.Put(
                        BaseUrl + resource + "(" + data.Id + ")" + "?$format=json",
                        new JObject { { "Resource", data.JsonObject } }.ToString(),
                        GetAuthorizationHeader());

            var resultObject = JObject.Parse(result);
            return resultObject["Resource"];
        }
        #endregion

        #region -- Business --

        public async Task<int> GetDeviceId()
        {
            // Zero means not yet found, so a failed or unmatched lookup is tried again on the next
            // call.
            if (_deviceId != 0)
                return _deviceId;

            _deviceId = await GetDeviceIdByCategory();
            return _deviceId;
        }

        private async Task<int> GetDeviceIdByCategory()
        {
            try
            {
                var deviceCategories = await Get("DeviceCategory") as JArray;

                if (deviceCategories == null)
                    return 0;

                // FirstOrDefault gives 0 when no category name matches.
                return deviceCategories
                    .Where(dc => dc.SelectToken("Name").ToString() == DiContainer.GetValue<string>(Constants.DEVICE_CATEGORY_KEY))
                    .Select(dc => (int) dc["Id"])
                    .FirstOrDefault();

            }
            catch (Exception e)
            {
                // Network, parse or cast errors are logged and turn into 0.
                Log.Warning(e);
            }

            return 0;
        }

        private static int _deviceId = 0;

        #endregion
    }
}
