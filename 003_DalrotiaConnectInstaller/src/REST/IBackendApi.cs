/*
 * Async client for the backend's JSON:API resources, offering typed lookups of an app instance and
 * the current device id plus generic get, update, create and delete addressed by path and resource
 * id.
 */
using System.Threading.Tasks;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.Connect.Installer.REST.Models;
using RestSharp;

namespace Dalrotia.Connect.Installer.REST
{
    public interface IBackendApi
    {
		Task<Resource<AppInstance>> GetAppInstanceByServiceIdAsync(string serviceId);
        
		Task<string> GetCurrentDeviceIdAsync();
        
		Task UpdateDeviceAsync(SingleResourceDocument<Models.Device> device);

		Task UpdateAsync<T>(SingleResourceDocument<T> resource, string path);

		Task<Resource<T>> GetAsync<T>(string path, string resourceId);

		Task DeleteAsync(string path, string resourceId);

		/// <summary>
		/// CreateAsync sends a T and returns the response as a separate type T2, so request and
		/// response shapes can differ.
		/// </summary>
		Task<T2> CreateAsync<T, T2>(T resource, string path);
	}
}
