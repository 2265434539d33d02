/*
 * Adds a license lookup to both IRemoteResource contracts: it asks the backend for a service
 * prototype's licenses filtered by best expiration and returns the first one, or null when none
 * come back.
 */
using Dalrotia.Acp.Resources.ConnectServices;
using System.Linq;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;

namespace Dalrotia.OE.ServiceHost.RemoteResources.Extensions
{
    public static class RemoteResourceExtensions
    {
        public static Acp.Messages.JsonApi.Resource<License> GetBestLicense(this IRemoteResource<License> licenses, string prototype)
        {
            // The filter starts with '?' because GetAll(filter) appends it straight after the
            // path, and the call also replaces the cached collection.
            return licenses.GetAll($"?filter[app.service]={prototype}&filter[best_expiration]=1").Data.FirstOrDefault();
        }

        public static Acp.Messages.JsonApi.Resource<License> GetBestLicense(this WinCore.RemoteResources.IRemoteResource<License> licenses, string prototype)
        {
            return licenses.GetAll($"?filter[app.service]={prototype}&filter[best_expiration]=1").Data.FirstOrDefault();
        }
    }
}
