/*
 * Finds this machine's device record in the backend and posts device events against it. GetDevice
 * queries /v2/my-device once and caches the id and hardware id in a static field shared by every
 * client. Later calls return that cached entry without contacting the backend. SendDeviceEvent
 * needs that entry: it builds a JSON:API device-events document by string concatenation, posts it
 * and waits up to 30 seconds for the response. Both methods wait on a ManualResetEvent that the
 * response callback sets. Both return a failure value instead of throwing when the connection is
 * down or an exception occurs.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Threading;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.Optimizer.Common.Tools;
using ServiceStack.Text;

namespace Dalrotia.Optimizer.Core.Common.Library.Acp
{
    #region Types

    /// <summary>
    /// ACP device resource entry
    /// </summary>
    public class DeviceResourceEntry
    {
        /// <summary>
        /// ACP resource ID
        /// </summary>
        public string Id;

        /// <summary>
        /// Hardware ID
        /// </summary>
        public string HardwareId;

    }

    #endregion

    /// <summary>
    /// ACP device resource.
    /// </summary>
    public static class DeviceResource
    {
        #region Static variables

        /// <summary>
        /// Written only by the GetDevice response callback and never cleared here. Once a device is
        /// found, it is reused for the rest of the process, whichever client asks.
        /// </summary>
        private static DeviceResourceEntry _device;

        #endregion

        #region Private Methods

        /// <summary>
        /// Processing send device event response.
        /// </summary>
        /// <param name="response">ACP response.</param>
        private static bool ProcessSendDeviceEventResponse(Response response)
        {
            Log.Spam(LogModule.Acp, response.ToString());

            // A device event counts as accepted on 200 or 201; any other status makes
            // SendDeviceEvent return false.
            if ((int)response.StatusCode != (int)HttpStatusCode.OK && (int)response.StatusCode != (int)HttpStatusCode.Created)
            {
                Log.Error(LogModule.Acp, "POST Bad status: " + (HttpStatusCode)response.StatusCode);
                return false; // Bad status
            }

            // A response whose runtime type is generic is reported as success without being
            // converted or parsed.
            if (response.GetType().IsGenericType)
            {
                Log.Error(LogModule.Acp, "response.GetType().IsGenericType");
                return true;
            }

            // Reads the body as a single resource; a missing payload or missing data gives false.
            var jsonResponse = Response<JsonObject>.ConvertFrom(response);
            if (jsonResponse.Payload == null)
            {
                return false;
            }

            Resource<JsonObject> device = jsonResponse.Payload.Data;
            Log.Verbose(LogModule.Acp, "Received valid device ACP response");

            if (device == null)
            {
                Log.Warning(LogModule.Acp, "Cast unsuccessful");
                return false;
            }

            try
            {
                // The parsed relationships are not kept. If parsing or logging throws, the catch
                // logs it and the method still returns true below.
                JsonObject.Parse(device.Relationships.ToJson());
                Log.Info(LogModule.Acp, "ProcessSendDeviceEventResponse: " + device.Id);
                foreach (var attribute in device.Attributes)
                    Log.Info(LogModule.Acp, "ProcessSendDeviceEventResponse: " + attribute);
                return true;
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Acp, "/v2/licenses: Invalid JSON response: " + e.Message);
            }
            return true;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Send an ACP device event
        /// </summary>
        public static bool SendDeviceEvent(this IAcpClient acpClient, 
            string eventType, string eventParameters)
        {
            Log.Info(LogModule.Acp, "SendDeviceEvent: " + eventType + " -> " + eventParameters);
            // Uses the cached device or fetches it. With no device, nothing is posted and the
            // result is false.
            var device = GetDevice(acpClient);
            if (device == null)
            {
                Log.Warning(LogModule.Acp, "SendDeviceEvent: no device");
                return false;
            }
            // Stays false unless the response callback sets it, so a timeout also returns false.
            var ret = false;

            try
            {
                if (acpClient.CheckConnection())
                {
                    ManualResetEvent requestEvent = new ManualResetEvent(false);

                    var resource = "/v2/device-events";

                    // eventParameters is inserted raw between braces, so the caller passes JSON
                    // members without the outer braces: "\"level\": 3" becomes {"level": 3}.
                    // event_date is local time formatted to the minute, with no seconds or offset.
                    var payload =
                        @"{
                        ""data"": {
                        ""type"": ""device-events"",
                            ""attributes"": {
                            ""hardware_id"": """ + device.HardwareId + @""",
                                ""event_type"": """ + eventType + @""",
                                ""event_date"": """ + DateTime.Now.ToString("yyyy-MM-ddTHH:mm") + @""",
                                ""event_parameters"": { " + eventParameters + @"}
                        },
                            ""relationships"": {
                            ""device"": {
                                ""data"": {
                                    ""type"": ""devices"",
                                        ""id"": """ + device.Id + @"""
                                    }
                            }
                        }
                    }
                }
                ";
                    
                    Log.Verbose(LogModule.Acp, "Sending device event ACP request " + resource);
                    
                    // The assembled text is parsed into a JsonObject before dispatch, so malformed
                    // event parameters throw here and end in the catch below with false.
                    Request request = Request.Create("POST", "backend", resource, JsonSerializer.DeserializeFromString<JsonObject>(payload));

                    // The WaitOne(0) guard ignores responses that arrive after the event has been
                    // set, so ret reflects the first response only.
                    if (acpClient.ResourceHandler().DispatchRequest(request, delegate(Response response) { Log.Verbose(LogModule.Acp, "Received response: " + JsonSerializer.SerializeToString(response)); if (requestEvent.WaitOne(0)) { return; } ret = ProcessSendDeviceEventResponse(response); requestEvent.Set(); }))
                    {
                        // Waits up to 30 s; the log line is the same whether the response arrived
                        // or the wait timed out.
                        requestEvent.WaitOne(30000);
                        Log.Info(LogModule.Acp, "SendDeviceEvent: Timeout or success");
                    }
                }
                else
                {
                    Log.Warning(LogModule.Acp, "SendDeviceEvent: CheckConnection failed");
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Acp, "Unknown error sending device event to backend: " + e.Message);
            }

            return ret;
        }

        /// <summary>
        /// Method to get ACP device 
        /// </summary>
        /// <param name="acpClient">ACP client.</param>
        public static DeviceResourceEntry GetDevice(this IAcpClient acpClient)
        {
            Log.Info(LogModule.Acp, "GetDevice...");
            // A cached device short-circuits the request; note that a failed lookup leaves the
            // cache null, so the next call tries again.
            if (_device != null)
            {
                Log.Info(LogModule.Acp, "GetDevice: cached " + _device.Id + " " + _device.HardwareId);
                return _device;
            }
            try
            {
                if (acpClient.CheckConnection())
                {
                    ManualResetEvent requestEvent = new ManualResetEvent(false);
                    var resource = "/v2/my-device";
                    Log.Verbose(LogModule.Acp, "Sending device ACP request " + resource);

                    Request request = Request.Create("GET", "backend", resource);
                    if (acpClient.ResourceHandler().DispatchRequest(request, delegate(Response response) 
                    {
                        Log.Info(LogModule.Acp, "GetDevice: Dispatch");
                        Log.Verbose(LogModule.Acp, "Received response: " + JsonSerializer.SerializeToString(response)); 
                        if (requestEvent.WaitOne(0)) 
                        { 
                            return; 
                        }
                        // The callback writes the shared static field directly, so the parsed
                        // entry is returned to this caller and cached for all later callers.
                        _device = ProcessGetDeviceResponse(response);
                        if (_device != null)
                        {
                            Log.Info(LogModule.Acp, "GetDevice: updated " + _device.Id + " " + _device.HardwareId);
                        }
                        else
                        {
                            Log.Warning(LogModule.Acp, "GetDevice: no device");
                        }
                        requestEvent.Set(); 
                    }))
                    {
                        // On a timeout _device is usually still null, so the method returns null.
                        if (!requestEvent.WaitOne(30000))
                        {
                            Log.Verbose(LogModule.Acp, "ACP request timed out");
                        }
                    }
                }
                else
                {
                    Log.Warning(LogModule.Acp, "GetDevice: CheckConnection failed");
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Acp, "Unknown error getting device from backend: " + e.Message);
            }
            // Returns whatever the callback stored; this is null after a refused dispatch, a
            // timeout, a bad response or an exception.
            return _device;
        }

        /// <summary>
        /// Process the response of a devices ACP call
        /// </summary>
        /// <param name="response">Message response</param>
        private static DeviceResourceEntry ProcessGetDeviceResponse(Response response)
        {
            Log.Spam(LogModule.Acp, response.ToString());

            // Only 200 is accepted here, unlike the 200 or 201 accepted for posted events.
            if ((int)response.StatusCode != (int)HttpStatusCode.OK)
            {
                Log.Error(LogModule.Acp, "GET Bad status: " + (HttpStatusCode)response.StatusCode);
                return null; // Bad status
            }

            if (response.GetType().IsGenericType)
            {
                Log.Error(LogModule.Acp, "response.GetType().IsGenericType");
                return null;
            }

            var jsonResponse = Response<JsonObject>.ConvertFrom(response);
            if (jsonResponse.Payload == null)
            {
                return null;
            }

            // The body is read as a single resource; a missing payload or missing data returns
            // null.
            Resource<JsonObject> device = jsonResponse.Payload.Data;
            Log.Verbose(LogModule.Acp, "Received valid device ACP response");

            if (device == null)
            {
                Log.Warning(LogModule.Acp, "Cast unsuccessful");
                return null;
            }

            try
            {
                var ret = new DeviceResourceEntry();
                JsonObject.Parse(device.Relationships.ToJson());
                ret.Id = device.Id;
                // A missing hardware_id attribute gives an empty string rather than null.
                ret.HardwareId = device.GetValue("hardware_id", string.Empty);
                Log.Info(LogModule.Acp, "device.Id = " + device.Id);
                Log.Info(LogModule.Acp, "evice.HardwareId = " + device.Attributes["hardware_id"]);
                return ret;
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Acp, "/v2/licenses: Invalid JSON response: " + e.Message);
            }
            // Reached only when building the entry throws; the caller then caches nothing.
            return null;
        }

        #endregion
    }
}
