/*
 * Sends GET and PUT requests through one shared HttpClient and returns the response body as a
 * string. The response is disposed in every case, and a non-2xx status throws HttpRequestException
 * from EnsureSuccessStatusCode.
 */
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Dalrotia.VPN.OeConnector
{
    /// <summary>HTTP calls of the OE API; a non-success status throws.</summary>
    internal static class HttpAsyncHelper
    {
        /// <summary>
        /// A single client for the process reuses its connections, and its default timeout and
        /// headers apply to every call.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();

        public static async Task<string> Get(string url)
        {
            using (var response = await Client.GetAsync(url))
            {
                return await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();
            }
        }

        public static async Task<string> Put(string url, string json)
        {
            using (var response = await Client.PutAsync(url, new StringContent(json, Encoding.UTF8, "application/json")))
            {
                return await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();
            }
        }
    }
}
