/*
 * Fetches license records from the backend over ACP and maps each JSON:API resource into a
 * LicensesResourceEntry, using defaults for missing attributes. GetLicenses builds the path and
 * calls DispatchGetLicensesRequest up to 30 times, one second apart. Each call sends a GET and
 * blocks up to 30 seconds on a ManualResetEvent, while its callback appends parsed entries to the
 * shared result list. A 404 causes a retry, a dispatch failure ends everything with null, and any
 * other outcome ends the loop. The JsonResourceExtension helpers read string attributes with
 * defaults and are shared with the other ACP resource classes in this namespace.
 */
namespace Dalrotia.SystemSpeedup.Core.Common.Library.Acp
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Threading;
    using Dalrotia.Acp.Extensions;
    using Dalrotia.Acp.Messages;
    using Dalrotia.Acp.Messages.JsonApi;
    using Optimizer.Common.Tools;
    using ServiceStack.Text;

    /// <summary>
    /// License ACP resource entry.
    /// </summary>
    public class LicensesResourceEntry
    {
        public string Id;
        public string AppId;
        public string Key;
        public string Type;
        /// <summary>
        /// From devices_limit, defaulting to 1.
        /// </summary>
        public int DeviceLimit;
        /// <summary>
        /// -1 when the runtime attribute is missing or holds the text "null"; otherwise its integer
        /// value.
        /// </summary>
        public int Runtime;
        public string RuntimeUnit;
        /// <summary>
        /// Falls back to the parsed value of 1986-01-01T00:00:00Z when expiration_date is missing
        /// or unparseable.
        /// </summary>
        public DateTime ExpirationDate;
        public int Subscription;
        public string SubscriptionType;
        public bool IsBetaOtc;
        public bool Expired;
    }

    /// <summary>
    /// JSON resource extension.
    /// </summary>
    internal static class JsonResourceExtension
    {
        /// <summary>
        /// Returns the attribute's string when the key exists and defaultValue when it does not. It
        /// returns null, not the default, when the resource has no attributes.
        /// </summary>
        public static string GetValue(this Resource<JsonObject> resource, string key, string defaultValue)
        {
            if (resource.Attributes == null)
            {
                Log.Warning(LogModule.Acp, "Json resource attributes are null");
                return null;
            }

            if (!resource.Attributes.ContainsKey(key))
            {
                return defaultValue;
            }

            return resource.Attributes[key];
        }

        public static DateTime GetDateTime(this Resource<JsonObject> resource, string key, string defaultValue)
        {
            DateTime result;
            // If the value is missing or fails to parse, defaultValue is parsed instead, so the
            // default must be a valid date string or DateTime.Parse throws. With null attributes,
            // GetValue gives null, TryParse fails, and the default is used.
            return DateTime.TryParse(GetValue(resource, key, defaultValue), out result) ? result : DateTime.Parse(defaultValue);
        }

        public static string GetValueTrimmed(this Resource<JsonObject> resource, string key, string defaultValue)
        {
            string value = GetValue(resource, key, defaultValue);
            // Null and empty values pass through unchanged; any other value loses leading and
            // trailing whitespace, e.g. " Ann " becomes "Ann".
            return string.IsNullOrEmpty(value) ? value : value.Trim();
        }
    }

    /// <summary>
    /// ACP license resource.
    /// </summary>
    public static class LicensesResource
    {
        /// <summary>
        /// Process service response.
        /// </summary>
        /// <param name="response">ACP response.</param>
        /// <returns>Licenses list.</returns>
        private static List<LicensesResourceEntry> ProcessGetLicensesResponse(Response response)
        {
            // Never returns null: a non-200 status, a generic response or a missing payload all
            // yield this empty list.
            var licenses = new List<LicensesResourceEntry>();

            if (response.StatusCode != HttpStatusCode.OK)
            {
                return licenses;
            }

            var isCollection = response.GetType().IsGenericType;
            // Only a non-generic response is converted into a collection of JSON resources.
            if (!isCollection)
            {
                var resp = CollectionResponse<JsonObject>.ConvertFrom(response);
                if (resp.Payload != null)
                {
                    System.Collections.IEnumerable result = resp.Payload.Data;

                    if (result != null)
                    {
                        Log.Verbose(LogModule.Acp, "Received valid license ACP response");

                        // Each item has its own try block, so one bad license is logged and
                        // skipped while the rest are still added.
                        foreach (var item in (System.Collections.IList)result)
                        {
                            // Records the last stage reached, so the error log says where the item
                            // failed.
                            string parseState = "parsing";
                            try
                            {
                                LicensesResourceEntry license = new LicensesResourceEntry();

                                var licenseData = item as Resource<JsonObject>;
                                // Items that are not JSON resources are skipped without logging.
                                if (licenseData == null)
                                {
                                    continue;
                                }

                                var licenseRelationship = JsonObject.Parse(licenseData.Relationships.ToJson());

                                parseState = "reading";

                                license.Id = licenseData.Id;
                                // The app id is read from relationships.app.data.id; when that
                                // chain yields null, "speedup" is used.
                                license.AppId = JsonObject.Parse(JsonObject.Parse(licenseRelationship.Child("app"))?.Child("data"))?.Child("id") ?? "speedup";
                                license.Key = licenseData.GetValue("key", string.Empty);
                                license.Type = licenseData.GetValue("type", "Free");
                                license.DeviceLimit = Convert.ToInt32(licenseData.GetValue("devices_limit", "1"));
                                // A missing key returns "null" and gives -1; a present value such
                                // as "12" is converted, giving 12.
                                license.Runtime = licenseData.GetValue("runtime", "null") == "null" ? -1 : Convert.ToInt32(licenseData.GetValue("runtime", "0"));
                                license.RuntimeUnit = licenseData.GetValue("runtime_unit", "months");
                                license.ExpirationDate = licenseData.GetDateTime("expiration_date", "1986-01-01T00:00:00Z");
                                license.Subscription = Convert.ToInt32(licenseData.GetValue("subscription", "0"));
                                license.SubscriptionType = licenseData.GetValue("subscription_type", "monthly");
                                license.IsBetaOtc = (licenseData.GetValue("IsBetaOtc", "0") != "0") && (licenseData.GetValue("expired", "false") != "IsBetaOtc");
                                // True only when the value is neither "0" nor "false", e.g.
                                // "true"; a missing key yields "0" and therefore false.
                                license.Expired = (licenseData.GetValue("expired", "0") != "0") && (licenseData.GetValue("expired", "false") != "false");

                                parseState = "logging";
                                Log.Verbose(LogModule.Acp, $"Received ACP license data: {license.Id}, {license.AppId}, {license.Type}, {license.ExpirationDate}");

                                parseState = "adding";
                                licenses.Add(license);
                            }
                            catch (Exception err)
                            {
                                Log.Error(LogModule.Acp, "/v2/licenses: Invalid JSON response while " + parseState + " (1): " + err.Message);
                                Log.Error(LogModule.Acp, "/v2/licenses: Invalid JSON response (2): " + JsonSerializer.SerializeToString(response));
                            }
                        }
                    }
                }
            }

            return licenses;
        }

        /// <summary>
        /// Outcome of one dispatch. ResourceNotFound makes GetLicenses retry, Failed makes it
        /// return null, and Success covers every other case, including a timeout.
        /// </summary>
        enum DispatchRequestResult
        {
            Success,
            ResourceNotFound,
            Failed,
        }

        private static DispatchRequestResult DispatchGetLicensesRequest(IAcpClient acpClient, string path, List<LicensesResourceEntry> licenses)
        {
            ManualResetEvent requestEvent = new ManualResetEvent(false);
            DispatchRequestResult dispatchResult = DispatchRequestResult.Success;

            Log.Verbose(LogModule.Acp, "Sending license ACP request " + path);

            var request = Request.Create("GET", "backend", path);
            if (acpClient.ResourceHandler().DispatchRequest(
                request,
                (response) =>
                {
                    Log.Verbose(LogModule.Acp, "Received response: " + JsonSerializer.SerializeToString(response));
                    // Ignores a repeated invocation after the first one has already signaled.
                    if (requestEvent.WaitOne(0))
                    {
                        return;
                    }

                    // A 404 adds nothing to the list, so a retry starts from the same contents.
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        Log.Verbose(LogModule.Acp, "ACP request resource not found");
                        dispatchResult = DispatchRequestResult.ResourceNotFound;
                    }
                    else
                    {
                        licenses.AddRange(ProcessGetLicensesResponse(response));
                    }

                    requestEvent.Set();
                }))
            {
                if (!requestEvent.WaitOne(30 * 1000))
                {
                    Log.Verbose(LogModule.Acp, "ACP request timed out");
                }
            }
            else
            {
                Log.Verbose(LogModule.Acp, "ACP request failed");
                // Returned when DispatchRequest reports it could not send the request; no wait
                // takes place.
                return DispatchRequestResult.Failed;
            }

            return dispatchResult;
        }

        /// <summary>
        /// Get licenses from the backend.
        /// </summary>
        /// <param name="acpClient">ACP client.</param>
        /// <param name="appId">Application service filter, or empty for all licenses.</param>
        /// <returns>Licenses list, or null if the request could not be dispatched.</returns>
        public static List<LicensesResourceEntry> GetLicenses(this IAcpClient acpClient, string appId)
        {
            Log.Verbose(LogModule.Acp, "Getting licenses from from backend");
            List<LicensesResourceEntry> result = new List<LicensesResourceEntry>();

            try
            {
                if (acpClient.CheckConnection())
                {
                    // With an app id such as speedup, the path becomes
                    // /v2/licenses?filter[app.service]=speedup&filter[best_expiration]=1; a blank
                    // id fetches all licenses unfiltered.
                    var path = string.IsNullOrWhiteSpace(appId) ? "/v2/licenses" : "/v2/licenses?filter[app.service]=" + appId + "&filter[best_expiration]=1";

                    // At most 30 attempts; only a 404 leads to another one, after a one-second
                    // sleep.
                    for (int retryCount = 1; retryCount <= 30; retryCount++)
                    {
                        bool break_ = false;

                        // result is filled by the callback inside the call, so entries from an
                        // attempt go straight into the list returned below.
                        switch (DispatchGetLicensesRequest(acpClient, path, result))
                        {
                            case DispatchRequestResult.Success:
                                break_ = true;
                                break;
                            case DispatchRequestResult.Failed:
                                return null;
                        }

                        if (break_)
                        {
                            break;
                        }

                        Log.Warning(LogModule.Acp, "Getting licenses from from backend failed, trying again after some time");
                        Thread.Sleep(1000);
                    }
                }
            }
            catch (Exception error)
            {
                // After an exception, the licenses collected so far are returned rather than null;
                // a failed connection check returns the empty list.
                Log.Error(LogModule.Acp, "Unknown error getting licenses from backend: " + error.Message);
            }

            return result;
        }
    }
}
