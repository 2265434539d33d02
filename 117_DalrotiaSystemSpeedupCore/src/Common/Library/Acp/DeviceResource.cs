/*
 * Reads the device record from the backend over ACP, keeps it in a static cache, and uses its id
 * and hardware id to post device events; it also posts app events to the launcher. Each public
 * method checks the connection first. It then dispatches a request with a callback and blocks the
 * calling thread on a ManualResetEvent for up to 30 seconds until the callback signals.
 * SendDeviceEvent calls GetDevice first, because the event payload embeds the device's id and
 * hardware id. The private Process methods check the status code and payload, then turn a raw
 * response into a bool or a device entry.
 */
namespace Dalrotia.SystemSpeedup.Core.Common.Library.Acp
{
    using Dalrotia.Acp.Extensions;
    using Dalrotia.Acp.Messages;
    using Dalrotia.Acp.Messages.JsonApi;
    using Newtonsoft.Json;
    using Optimizer.Common.Tools;
    using ServiceStack.Text;
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using JsonSerializer = ServiceStack.Text.JsonSerializer;

    /// <summary>
    /// Device ACP resource entry.
    /// </summary>
    public class DeviceResourceEntry
    {
        /// <summary>
        /// Backend resource id of the device, taken from the response's resource id and sent as the
        /// relationship id in device events.
        /// </summary>
        public string Id;
        /// <summary>
        /// Read from the hardware_id attribute; empty string when the attribute is absent.
        /// </summary>
        public string HardwareId;
    }

    /// <summary>
    /// ACP device resource.
    /// </summary>
    public static class DeviceResource
    {
        /// <summary>
        /// Static cache shared by every client and caller; written only by the GetDevice callback.
        /// While it is non-null, GetDevice returns it without sending a request. A failed lookup
        /// stores null, so the next call asks the backend again.
        /// </summary>
        private static DeviceResourceEntry _device = null;

        /// <summary>
        /// Process service response.
        /// </summary>
        /// <param name="response">ACP response.</param>
        /// <returns>Processing result.</returns>
        private static bool ProcessSendDeviceEventResponse(Response response)
        {
            Log.Spam(LogModule.Acp, response.ToString());

            // Both 200 and 201 count as success for the POST, since a created event may be
            // answered with Created.
            if (response.StatusCode != System.Net.HttpStatusCode.OK && response.StatusCode != System.Net.HttpStatusCode.Created)
            {
                Log.Error(LogModule.Acp, "POST Bad status: " + response.StatusCode);
                return false;
            }

            // Only a non-generic response is converted into a typed JSON object response here; a
            // response that already has a generic type is just logged.
            if (!response.GetType().IsGenericType)
            {
                var resp = Response<JsonObject>.ConvertFrom(response);

                if (resp.Payload == null)
                {
                    return false;
                }

                var result = resp.Payload.Data;

                Log.Verbose(LogModule.Acp, "Received valid device ACP response");

                if (result == null)
                {
                    Log.Warning(LogModule.Acp, "Cast unsuccessful");
                    return false;
                }

                try
                {
                    // The parsed relationships are not kept; any exception from this parse or from
                    // reading the attributes below lands in the catch and is logged.
                    JsonObject.Parse(result.Relationships.ToJson());

                    Log.Info(LogModule.Acp, "ProcessSendDeviceEventResponse: " + result.Id);
                    // Each attribute key/value pair of the created event is logged at info level.
                    foreach (var kv in result.Attributes)
                    {
                        Log.Info(LogModule.Acp, "ProcessSendDeviceEventResponse: " + kv);
                    }

                    return true;
                }
                catch (Exception err)
                {
                    Log.Error(LogModule.Acp, "/v2/licenses: Invalid JSON response: " + err.Message);
                }
            }
            else
            {
                Log.Error(LogModule.Acp, "response.GetType().IsGenericType"); ;
            }

            return true;
        }

        /// <summary>
        /// Process service response.
        /// </summary>
        /// <param name="response">ACP response.</param>
        /// <returns>Resource or null.</returns>
        private static DeviceResourceEntry ProcessGetDeviceResponse(Response response)
        {
            Log.Spam(LogModule.Acp, response.ToString());

            // Unlike the POST handler, the GET accepts only 200.
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Log.Error(LogModule.Acp, "GET Bad status: " + response.StatusCode);
                return null;
            }

            if (!response.GetType().IsGenericType)
            {
                var resp = Response<JsonObject>.ConvertFrom(response);

                if (resp.Payload == null)
                {
                    return null;
                }

                var result = resp.Payload.Data;

                Log.Verbose(LogModule.Acp, "Received valid device ACP response");

                if (result == null)
                {
                    Log.Warning(LogModule.Acp, "Cast unsuccessful");
                    return null;
                }

                try
                {
                    var device = new DeviceResourceEntry();
                    JsonObject.Parse(result.Relationships.ToJson());
                    
                    device.Id = result.Id;
                    // GetValue yields the empty-string default when hardware_id is missing, and
                    // null when the resource has no attributes at all.
                    device.HardwareId = result.GetValue("hardware_id", string.Empty);
                    Log.Info(LogModule.Acp, "device.Id = " + result.Id);
                    Log.Info(LogModule.Acp, $"evice.HardwareId = " + result.Attributes["hardware_id"]);

                    return device;
                }
                catch (Exception err)
                {
                    Log.Error(LogModule.Acp, "/v2/licenses: Invalid JSON response: " + err.Message);
                }
            }
            else
            {
                Log.Error(LogModule.Acp, "response.GetType().IsGenericType"); ;
            }

            return null;
        }

        /// <summary>
        /// Send an application event to the launcher.
        /// </summary>
        /// <param name="acpClient">ACP client.</param>
        /// <param name="eventType">Event type.</param>
        /// <param name="eventName">Event name.</param>
        /// <param name="parameters">Event parameters.</param>
        /// <returns>False on error, otherwise true.</returns>
        public static bool SendAppEvent(this IAcpClient acpClient, string eventType, string eventName = null, IDictionary<string, object> parameters = null)
        {
            Log.Info(LogModule.Acp, "SendAppEvent: " + eventType + " " + eventName);
            
            try
            {
                // When the connection check fails nothing is sent, but the method still returns
                // true; only an exception makes it return false.
                if (acpClient.CheckConnection())
                {
                    if (parameters == null)
                    {
                        // An empty dictionary is substituted so the serialized parameters become
                        // an empty JSON object.
                        parameters = new Dictionary<string, object> ();
                    }

                    ManualResetEvent requestEvent = new ManualResetEvent(false);

                    // Each app event gets a fresh GUID as its id. Service and token come from
                    // AppEventConfiguration, and the token travels in the resource meta rather
                    // than in the attributes.
                    var resource = new Resource<AppEvent>
                    {
                        Type = "app-events",
                        Id = Guid.NewGuid().ToString(),
                        Attributes = new AppEvent
                        {
                            EventType = eventType,
                            Name = eventName,
                            Service = AppEventConfiguration.Service,
                            Parameters = new Dalrotia.Acp.Common.JsonObjectWrapper(JsonConvert.SerializeObject(parameters)),
                        },
                        Meta = new Dalrotia.Acp.Common.JsonObjectWrapper(JsonConvert.SerializeObject(new AppEventMetaData { Token = AppEventConfiguration.Token })),
                    };

                    // Sent to the launcher service, not the backend used by the other methods.
                    Request request = Request.Create<AppEvent>("POST", "launcher", "/app-events", resource);

                    // Unlike the other methods here, the wait below does not depend on what
                    // DispatchRequest returns; the callback only logs the response and signals.
                    acpClient.ResourceHandler().DispatchRequest(
                        request,
                        (response) =>
                        {
                            Log.Verbose(LogModule.Acp, "Received response: " + JsonSerializer.SerializeToString(response));
                            requestEvent.Set();
                        });

                    // Waits at most 30 seconds; the response content does not affect the result,
                    // so a timeout still returns true.
                    requestEvent.WaitOne(30 * 1000);
                }
                else
                {
                    Log.Warning(LogModule.Acp, "SendAppEvent: CheckConnection failed");
                }
            }
            catch (Exception error)
            {
                Log.Error(LogModule.Acp, "Unknown error sending app event to launcher: " + error.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Send a device event to the backend.
        /// </summary>
        /// <param name="acpClient">ACP client.</param>
        /// <param name="eventType">Event type.</param>
        /// <param name="eventParameters">Event parameters.</param>
        /// <returns>Result of the request.</returns>
        public static bool SendDeviceEvent(this IAcpClient acpClient, string eventType, string eventParameters)
        {
            Log.Info(LogModule.Acp, "SendDeviceEvent: " + eventType + " -> " + eventParameters);

            // Get device
            var device = acpClient.GetDevice();
            // GetDevice may send its own request and wait up to 30 seconds before this method
            // continues. Without a device there is no hardware id or relationship id to send, so
            // the event is not sent.
            if(device == null)
            {
                Log.Warning(LogModule.Acp, "SendDeviceEvent: no device");
                return false;
            }

            // Stays false on a failed connection check, a failed dispatch, a timeout or an
            // exception; only the callback's processed response can set it to true.
            bool res = false;

            try
            {
                if (acpClient.CheckConnection())
                {
                    ManualResetEvent requestEvent = new ManualResetEvent(false);

                    var path = "/v2/device-events";

                    // eventParameters is inserted verbatim between braces, so it must be a list of
                    // JSON members. For example, "a": 1 gives "event_parameters": { "a": 1}. The
                    // event date is local time to the minute.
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

                    Log.Verbose(LogModule.Acp, "Sending device event ACP request " + path);

                    // The text is parsed into a JsonObject so the request carries structured JSON
                    // rather than a raw string.
                    var json = JsonSerializer.DeserializeFromString<JsonObject>(payload);

                    var request = Request.Create<JsonObject>("POST", "backend", path, json);

                    if (acpClient.ResourceHandler().DispatchRequest(
                        request,
                        (response) =>
                        {
                            Log.Verbose(LogModule.Acp, "Received response: " + JsonSerializer.SerializeToString(response));
                            // A signaled event means an earlier invocation of this callback
                            // already stored a result, so a repeated invocation changes nothing.
                            if (requestEvent.WaitOne(0))
                            {
                                return;
                            }

                            res = ProcessSendDeviceEventResponse(response);
                            requestEvent.Set();
                        }))
                    {
                        // Returns when the callback signals or after 30 seconds, whichever comes
                        // first; the log line does not tell the two apart.
                        requestEvent.WaitOne(30 * 1000);
                        Log.Info(LogModule.Acp, "SendDeviceEvent: Timeout or success");
                    }
                }
                else
                {
                    Log.Warning(LogModule.Acp, "SendDeviceEvent: CheckConnection failed");
                }
            }
            catch (Exception error)
            {
                Log.Error(LogModule.Acp, "Unknown error sending device event to backend: " + error.Message);
            }

            return res;
        }

        /// <summary>
        /// Get the device from the backend, cached after the first success.
        /// </summary>
        /// <param name="acpClient">ACP client.</param>
        /// <returns>Device entry or null.</returns>
        public static DeviceResourceEntry GetDevice(this IAcpClient acpClient)
        {
            Log.Info(LogModule.Acp, "GetDevice...");

            // A cached device skips the connection check and the request entirely.
            if(_device != null)
            {
                Log.Info(LogModule.Acp, "GetDevice: cached " + _device.Id + " " + _device.HardwareId);
                return _device;
            }

            try
            {
                if (acpClient.CheckConnection())
                {
                    ManualResetEvent requestEvent = new ManualResetEvent(false);

                    var path = "/v2/my-device";

                    Log.Verbose(LogModule.Acp, "Sending device ACP request " + path);

                    var request = Request.Create("GET", "backend", path);
                    if(acpClient.ResourceHandler().DispatchRequest(
                        request,
                        (response) =>
                        {
                            Log.Info(LogModule.Acp, "GetDevice: Dispatch");
                            Log.Verbose(LogModule.Acp, "Received response: " + JsonSerializer.SerializeToString(response));
                            // A repeated invocation after the event was set is ignored, so the
                            // first processed response decides the cached value.
                            if (requestEvent.WaitOne(0))
                            {
                                return;
                            }

                            // Overwrites the cache even with null, so an unusable response clears
                            // any earlier value.
                            _device = ProcessGetDeviceResponse(response);
                            if(_device != null)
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
                        // On timeout the method falls through and returns whatever _device holds
                        // at that moment.
                        if (!requestEvent.WaitOne(30 * 1000))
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
            catch (Exception error)
            {
                Log.Error(LogModule.Acp, "Unknown error getting device from backend: " + error.Message);
            }

            // Returns null when the connection check fails, the dispatch is not accepted, or no
            // valid response arrived in time.
            return _device;
        }
    }
}
