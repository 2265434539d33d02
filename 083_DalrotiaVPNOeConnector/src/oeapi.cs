/*
 * Builds OE API URLs from a base URL, a resource, an optional filter and an access token, and
 * returns the "data" member of each JSON response. GetDeviceId finds the device whose hardware_id
 * equals the container's DeviceId and caches it in a static field shared by all instances.
 */
namespace Dalrotia.VPN.OeConnector
{
	using System;
	using System.Linq;
	using System.Threading.Tasks;
	using Dalrotia.VPN.Core.Win;
    using Newtonsoft.Json.Linq;
    using Serilog;

	/// <summary>
	/// Implements a subset of the OE API for direct communication with the OE.
	/// </summary>
	public class OeApi
	{
		private readonly string apiUrl;

		private static long appInstanceDeviceId;

		public OeApi() : this(DiContainer.GetValue<string>("OeApiUrl"))
		{
		}

		public OeApi(string apiUrl)
		{
			this.apiUrl = apiUrl;
		}

		private string GetAccessToken()
		{
			var launcherTokenArg = DiContainer.GetValue<string>("LauncherToken");
			// The token uses the LauncherToken value when one is set and falls back to the
			// generated device id otherwise.
			return string.IsNullOrEmpty(launcherTokenArg) ? "wa-launcher-dalrotia-" + GeneratedDeviceInfo.GetDeviceId() : "lt-launcher-" + launcherTokenArg;
		}

		public async Task<JToken> Get(string resource, string? filter = null)
		{
			// No slash is added, so apiUrl must end with the separator; a filter is joined to the
			// token with "&".
			return JObject.Parse(await HttpAsyncHelper.Get(apiUrl + resource + "?" +
				(filter == null ? string.Empty : filter + "&") + "access_token=" + GetAccessToken()))["data"];
		}

		public async Task<JToken> Put(string resource, IResource data)
		{
			var request = apiUrl + resource + "/" + data.Id + "?access_token=" + GetAccessToken();

			// The request body wraps the resource JSON as {"data": ...}.
			var jObject = new JObject {["data"] = data.JsonObject};
			return JObject.Parse(await HttpAsyncHelper.Put(request, jObject.ToString()))["data"];
		}

		public async Task<long> GetDeviceId()
		{
			// Zero means not yet known, and failures also return 0, so a failed lookup is retried
			// on the next call.
			if (appInstanceDeviceId == 0)
			{
				appInstanceDeviceId = await TryGetDeviceId();
			}

			return appInstanceDeviceId;
		}

        private async Task<long> TryGetDeviceId()
        {
            try
            {
				if (!(await Get("devices") is JArray instances))
				{
					return 0;
				}
				var response = instances
					.Where(d => d.SelectToken("attributes.hardware_id").ToString() == DiContainer.GetValue<string>("DeviceId"))
					.Select(d => (long)d["id"]);
				// FirstOrDefault yields 0 when no device matches.
				return response.FirstOrDefault();

			}
			catch (Exception ex)
			{
                Log.Warning(ex, "Failed to get device id.");
			}

			return 0;
		}
	}
}
