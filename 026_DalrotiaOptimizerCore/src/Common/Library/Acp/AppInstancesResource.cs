/*
 * Updates the backend app instance of an app in two blocking request and response steps over the
 * client's resource handler. A GET filtered by the app's service id returns a collection, and its
 * first element gives the numeric instance id. A PUT then sends the payload to that instance. Each
 * step waits up to 10 seconds on one ManualResetEvent that the response callback sets. A missing
 * id, a timeout, a failure status or an exception all give false.
 */
using System;
using System.Collections;
using System.Threading;
using Dalrotia.Acp.Extensions;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.Optimizer.Common.Tools;
using ServiceStack.Text;

namespace Dalrotia.Optimizer.Core.Common.Library.Acp
{
    /// <summary>
    /// ACP app instances resource.
    /// </summary>
    public static class AppInstancesResource
    {
        #region Private Methods

        /// <summary>
        /// Process the response of getting app instances data resource calls.
        /// </summary>
        /// <param name="response">ACP response.</param>
        private static long ProcessGetAppInstancesResponse(Response response)
        {
            try
            {
                // Assume that the app instance ID is obtained by first app instance in response
                CollectionResponse<JsonObject> jsonResponse = CollectionResponse<JsonObject>.ConvertFrom(response);
                // Data is cast to ICollection to count it and to IList to index it; an empty or
                // missing collection falls through to -1.
                if (jsonResponse.Payload != null && jsonResponse.Payload.Data != null && ((ICollection)jsonResponse.Payload.Data).Count > 0)
                {
                    var appInstance = ((IList)jsonResponse.Payload.Data)[0] as Resource<JsonObject>;
                    if (appInstance != null)
                    {
                        // The resource id is a string, for example "42" becomes 42. A non-numeric
                        // id throws, is logged below and also gives -1.
                        return Convert.ToInt64(appInstance.Id);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Acp, "Unable to extract app instances id: " + e.Message);
            }

            // -1 is the "no instance" value that UpdateAppInstances checks with appInstanceId < 0.
            return -1;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Update an ACP app instance
        /// </summary>
        public static bool UpdateAppInstances(this IAcpClient acpClient, string appId, object payload)
        {
            try
            {
                // When not connected, no request is sent and the method returns false.
                if (acpClient.CheckConnection())
                {
                    // Get the app instance id of app
                    ManualResetEvent requestEvent = new ManualResetEvent(false);
                    // Stays -1 if the dispatch is refused or no response arrives within the wait,
                    // which makes the method return false.
                    var appInstanceId = -1L;

                    Request request = Request.Create("GET", "backend", "/v2/app-instances?filter[app.service]=" + appId);
                    // The callback runs when the handler delivers the response. The WaitOne(0)
                    // check drops any response that arrives after the event is already set, so
                    // only the first response sets the id.
                    if (acpClient.ResourceHandler().DispatchRequest(request, delegate(Response response) { Log.Verbose(LogModule.Acp, "Received response: " + JsonSerializer.SerializeToString(response)); if (requestEvent.WaitOne(0)) { return; } appInstanceId = ProcessGetAppInstancesResponse(response); requestEvent.Set(); }))
                    {
                        requestEvent.WaitOne(10000);
                    }

                    if (appInstanceId < 0)
                    {
                        Log.Verbose(LogModule.Acp, "No valid app instance id received");
                        return false;
                    }

                    // Update the app instance
                    Log.Verbose(LogModule.Acp, "Updating app instance...");
                    // The event is still set from the GET. Without Reset, the wait for the PUT
                    // response would return at once.
                    requestEvent.Reset();

                    // A string payload is parsed into a JsonObject before sending; any other
                    // object is passed to the request unchanged.
                    request = Request.Create("PUT", "backend", "/v2/app-instances/" + appInstanceId, (payload as string) != null ? JsonSerializer.DeserializeFromString<JsonObject>((string)payload) : payload);
                    var updated = false;
                    if (acpClient.ResourceHandler().DispatchRequest(request, delegate(Response response) { Log.Verbose(LogModule.Acp, "Received response: " + JsonSerializer.SerializeToString(response)); updated = response.StatusCode.IsSuccess(); requestEvent.Set(); }))
                    {
                        // Only a success status received within 10 s counts as updated.
                        if (requestEvent.WaitOne(10000) && updated)
                        {
                            Log.Verbose(LogModule.Acp, "App instance successfully updated");
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Acp, "Unknown error updating app instance in backend: " + e.Message);
            }

            return false;
        }

        #endregion
    }
}
