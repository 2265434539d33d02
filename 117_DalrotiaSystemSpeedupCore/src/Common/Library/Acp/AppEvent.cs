// The app-event resource DeviceResource.SendAppEvent posts to the broker's "/app-events" and no SystemSpeedup
// file declares; attributes and JSON names as the OE client's app events (024 AppEvents/AppEventMetaData).
using System.Runtime.Serialization;
using Dalrotia.Acp.Common;

namespace Dalrotia.SystemSpeedup.Core.Common.Library.Acp
{
    [DataContract]
    public class AppEvent
    {
        [DataMember(Name = "event_type")] public string EventType { get; set; }
        [DataMember(Name = "name")] public string Name { get; set; }
        [DataMember(Name = "service")] public string Service { get; set; }
        [DataMember(Name = "parameters")] public JsonObjectWrapper Parameters { get; set; }
    }

    [DataContract]
    public class AppEventMetaData
    {
        [DataMember(Name = "token")] public string Token { get; set; }
    }

    /// <summary>The service name the product's app events carry, and the app token the ACP service issues (none in the first commit: set by the host).</summary>
    public static class AppEventConfiguration
    {
        public static string Service { get; set; } = "SystemSpeedup";
        public static string Token { get; set; } = string.Empty;
    }
}

namespace Dalrotia.SystemSpeedup.Core.Common.Library.Acp
{
    using System;
    using System.Collections;
    using System.Threading;
    using Dalrotia.Acp.Extensions;
    using Dalrotia.Acp.Messages;
    using Dalrotia.Acp.Messages.JsonApi;
    using Dalrotia.Optimizer.Common.Tools;
    using ServiceStack.Text;

    /// <summary>
    /// Updates the app instance of an app in the backend: its id from GET /v2/app-instances (the first one listed),
    /// then PUT of the payload (as the Optimizer's AppInstancesResource, 026); each call waits at most 10 s, and only a
    /// success answer to the PUT counts as updated.
    /// </summary>
    public static class AppInstancesResource
    {
        private static long FirstInstanceId(Response response)
        {
            try
            {
                var data = CollectionResponse<JsonObject>.ConvertFrom(response).Payload?.Data as IList;
                if (data != null && data.Count > 0 && data[0] is Resource<JsonObject> instance)
                    return Convert.ToInt64(instance.Id);
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Acp, "Unable to extract app instances id: " + e.Message);
            }
            return -1;
        }

        public static bool UpdateAppInstances(this IAcpClient acpClient, string appId, object payload)
        {
            try
            {
                if (!acpClient.CheckConnection())
                    return false;
                var done = new ManualResetEvent(false);
                var id = -1L;
                var request = Request.Create("GET", "backend", "/v2/app-instances?filter[app.service]=" + appId);
                if (acpClient.ResourceHandler().DispatchRequest(request, r => { if (done.WaitOne(0)) return; id = FirstInstanceId(r); done.Set(); }))
                    done.WaitOne(10000);
                if (id < 0)
                {
                    Log.Verbose(LogModule.Acp, "No valid app instance id received");
                    return false;
                }
                done.Reset();
                request = Request.Create("PUT", "backend", "/v2/app-instances/" + id, payload is string text ? JsonSerializer.DeserializeFromString<JsonObject>(text) : payload);
                var updated = false;
                if (acpClient.ResourceHandler().DispatchRequest(request, r => { updated = r.StatusCode.IsSuccess(); done.Set(); }))
                    return done.WaitOne(10000) && updated;
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Acp, "Unknown error updating app instance in backend: " + e.Message);
            }
            return false;
        }
    }
}
