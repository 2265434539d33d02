/*
 * Fetches the licenses of an app from the backend and turns each JSON:API license resource into a
 * LicensesResourceEntry. When an app id is given, GetLicenses builds a path filtered by the app's
 * service id and by best expiration. It calls DispatchGetLicensesRequest up to 30 times, one
 * second apart. Each dispatch sends a GET, waits up to 30 seconds for the callback and appends the
 * parsed entries to the caller's list. It then reports success, not found or failure, and only not
 * found leads to another attempt. ProcessGetLicensesResponse fills in defaults for missing
 * attributes and skips items that fail to parse.
 */
using System;
using System.Collections.Generic;
using System.Collections;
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
    /// ACP licenses resource entry
    /// </summary>
    public class LicensesResourceEntry
    {
        /// <summary>
        /// ACP license resource ID
        /// </summary>
        public string Id;

        /// <summary>
        /// Optimizer app ID
        /// </summary>
        public string AppId;

        /// <summary>
        /// Key of license
        /// </summary>
        public string Key;

        /// <summary>
        /// Type of license
        /// </summary>
        public string Type;

        /// <summary>
        /// Number of allowed devices
        /// </summary>
        public int DeviceLimit;

        /// <summary>
        /// License runtime. -1: unlimited
        /// </summary>
        public int Runtime;

        /// <summary>
        /// Runtime unit
        /// </summary>
        public string RuntimeUnit;

        /// <summary>
        /// License expiration date
        /// </summary>
        public DateTime ExpirationDate;

        /// <summary>
        /// License is a subscription
        /// </summary>
        public int Subscription;

        /// <summary>
        /// Subscription Type
        /// </summary>
        public string SubscriptionType;

        /// <summary>
        /// OTC beta license
        /// </summary>
        public bool IsBetaOtc;

        /// <summary>
        /// License has expired
        /// </summary>
        public bool Expired;

    }

    #endregion

    /// <summary>
    /// ACP licenses resource.
    /// </summary>
    public static class LicensesResource
    {
        #region Private Types

        /// <summary>
        /// Outcome of one dispatch, which the switch in GetLicenses maps to stop, retry or return
        /// null.
        /// </summary>
        private enum DispatchRequestResult
        {
            Success = 0,
            ResourceNotFound = 1,
            Failed = 2
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Process the response of application license resource calls.
        /// </summary>
        /// <param name="response">ACP response.</param>
        private static List<LicensesResourceEntry> ProcessGetLicensesResponse(Response response)
        {
            // Create empty initially to distinguish between no results and error
            var ret = new List<LicensesResourceEntry>();
            // Any status other than 200, including 404, gives an empty list, so a retried
            // not-found attempt adds no entries.
            if ((int)response.StatusCode != (int)HttpStatusCode.OK)
            {
                return ret;
            }

            if (response.GetType().IsGenericType)
            {
                return ret;
            }

            var jsonResponse = CollectionResponse<JsonObject>.ConvertFrom(response);
            if (jsonResponse.Payload == null)
            {
                return ret;
            }

            IEnumerable data = jsonResponse.Payload.Data;
            if (data == null)
            {
                return ret;
            }

            Log.Verbose(LogModule.Acp, "Received valid license ACP response");
            // Each item is parsed in its own try block, so one malformed license is logged and
            // skipped while the others are kept.
            foreach (var item in (IList)data)
            {
                try
                {
                    LicensesResourceEntry license = new LicensesResourceEntry();

                    var license_resource = item as Resource<JsonObject>;
                    if (license_resource == null)
                    {
                        continue;
                    }
                    var relationships = JsonObject.Parse(license_resource.Relationships.ToJson());
                    license.Id = license_resource.Id;
                    // Reads relationships.app.data.id. If any level is missing, this throws and
                    // the item is skipped.
                    license.AppId = JsonObject.Parse(JsonObject.Parse(relationships.Child("app")).Child("data")).Child("id");
                    license.Key = license_resource.GetValue("key", string.Empty);
                    license.Type = license_resource.GetValue("type", "Free");
                    // A missing limit defaults to 1 device; a non-numeric value throws and skips
                    // the item.
                    license.DeviceLimit = Convert.ToInt32(license_resource.GetValue("devices_limit", "1"));
                    // A missing or JSON-null runtime gives -1 (unlimited). A value of "12" fails
                    // the "null" test and converts to 12.
                    license.Runtime = license_resource.GetValue("runtime", "null") == "null" ? -1 : Convert.ToInt32(license_resource.GetValue("runtime", "0"));
                    license.RuntimeUnit = license_resource.GetValue("runtime_unit", "months");
                    // A missing expiration date falls back to a fixed date far in the past, so the
                    // license reads as long expired.
                    license.ExpirationDate = DateTime.Parse(license_resource.GetValue("expiration_date", "1986-01-01T00:00:00Z"));
                    license.Subscription = Convert.ToInt32(license_resource.GetValue("subscription", "0"));
                    license.SubscriptionType = license_resource.GetValue("subscription_type", "monthly");
                    // True only if the value is neither "0" nor "false". Missing gives "0" and
                    // false; "false" gives false; "true" and "1" both give true.
                    license.IsBetaOtc = license_resource.GetValue("IsBetaOtc", "0") != "0" && license_resource.GetValue("IsBetaOtc", "false") != "false";
                    // Same two-test rule as IsBetaOtc: only a value other than "0" and "false"
                    // marks the license expired.
                    license.Expired = license_resource.GetValue("expired", "0") != "0" && license_resource.GetValue("expired", "false") != "false";

                    Log.Verbose(LogModule.Acp, "Received ACP license data: " + license.Id + ", " + license.AppId + ", " + license.Type + ", " + license.ExpirationDate);
                    
                    ret.Add(license);
                }
                catch (Exception e)
                {
                    Log.Error(LogModule.Acp, "/v2/licenses: Invalid JSON response: " + e.Message);
                }
            }
            return ret;
        }

        private static DispatchRequestResult DispatchGetLicensesRequest(IAcpClient acpClient, string path, List<LicensesResourceEntry> licenses)
        {
            ManualResetEvent requestEvent = new ManualResetEvent(false);
            // Starts as Success and only a 404 response changes it, so a timed-out wait also
            // reports Success.
            DispatchRequestResult dispatchResult = DispatchRequestResult.Success;

            Log.Verbose(LogModule.Acp, "Sending license ACP request " + path);
            Request request = Request.Create("GET", "backend", path);

            if (acpClient.ResourceHandler().DispatchRequest(request, delegate(Response response)
            {
                Log.Verbose(LogModule.Acp, "Received response: " + JsonSerializer.SerializeToString(response));

                // Ignores any response after the event is set, so only the first response is
                // processed.
                if (requestEvent.WaitOne(0))
                {
                    return;
                }

                if ((int)response.StatusCode == (int)HttpStatusCode.NotFound)
                {
                    Log.Verbose(LogModule.Acp, "ACP request resource not found");
                    dispatchResult = DispatchRequestResult.ResourceNotFound;
                }

                // The response is processed even after a 404, but since its status is not 200,
                // nothing is added.
                licenses.AddRange(ProcessGetLicensesResponse(response));
                requestEvent.Set();
            }))
            {
                // Waits up to 30 s; a timeout is only logged.
                if (!requestEvent.WaitOne(30000))
                {
                    Log.Verbose(LogModule.Acp, "ACP request timed out");
                }
            }
            else
            {
                Log.Verbose(LogModule.Acp, "ACP request failed");
                // DispatchRequest refused the request, so no callback will come; GetLicenses turns
                // this into a null result.
                return DispatchRequestResult.Failed;
            }

            return dispatchResult;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Get ACP license of an application.
        /// </summary>
        public static List<LicensesResourceEntry> GetLicenses(this IAcpClient acpClient, string appId)
        {
            Log.Verbose(LogModule.Acp, "Getting licenses from from backend");
            List<LicensesResourceEntry> licenses = new List<LicensesResourceEntry>();

            try
            {
                if (acpClient.CheckConnection())
                {
                    // With appId "app1", the path is
                    // /v2/licenses?filter[app.service]=app1&filter[best_expiration]=1. An empty or
                    // whitespace appId requests every license without filters.
                    var urlToUse = string.IsNullOrWhiteSpace(appId) ? "/v2/licenses" : ("/v2/licenses" + "?filter[app.service]=" + appId + "&filter[best_expiration]=1");

                    // Try to query the backend.
                    for (int i = 0; i < 30; i++)
                    {
                        bool bSucceeded = false;
                        // All attempts append to the same list; entries are added only from 200
                        // responses.
                        switch (DispatchGetLicensesRequest(acpClient, urlToUse, licenses))
                        {
                            case DispatchRequestResult.Success:
                                bSucceeded = true;
                                break;
                            case DispatchRequestResult.ResourceNotFound: // Expected, when this app doesn't have a license.
                                break;
                            case DispatchRequestResult.Failed:
                                // Null tells the caller the request could not be dispatched, which
                                // differs from an empty list meaning no licenses.
                                return null;
                        }

                        if (bSucceeded)
                        {
                            break;
                        }

                        Log.Warning(LogModule.Acp, "Getting licenses from from backend failed, trying again after some time");
                        // With repeated 404s, the loop runs all 30 attempts, taking about 30
                        // seconds plus the response times.
                        Thread.Sleep(1000);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Acp, "Unknown error getting licenses from backend: " + e.Message);
            }

            // Empty when not connected, when every attempt was not found, or when an exception was
            // caught.
            return licenses;
        }

        #endregion
    }
}
