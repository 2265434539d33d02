/*
 * Requests the logged-in user's profile from /v2/me and copies first name, last name, email and
 * language into a MeResourceUserInfo. The request is dispatched with a callback that reads the
 * first resource of a collection response, while the calling thread waits up to 30 seconds on a
 * ManualResetEvent. Every field stays null when the connection check fails, the request times out,
 * or the payload is empty. The text "null" in name or email is turned into an empty string.
 */
namespace Dalrotia.SystemSpeedup.Core.Common.Library.Acp
{
    using System;
    using System.Threading;
    using Dalrotia.Acp.Messages;
    using Dalrotia.Acp.Messages.JsonApi;
    using Dalrotia.Optimizer.Common.Tools;
    using Dalrotia.Acp.Extensions;
    using ServiceStack.Text;

    /// <summary>
    /// User information ACP resource entry.
    /// </summary>
    public class MeResourceUserInfo
    {
        public string FirstName;
        public string LastName;
        public string Email;
        public string Language;
    }

    /// <summary>
    /// ACP logged-in user resource.
    /// </summary>
    public static class MeResource
    {
        public static MeResourceUserInfo GetLoggedInUserInfo(this IAcpClient acpClient)
        {
            // Null means nothing was read; a successful read sets strings, possibly empty, through
            // GetValueTrimmed.
            var user = new MeResourceUserInfo
            {
                FirstName = null,
                LastName = null,
                Email = null,
                Language = null
            };

            try
            {
                if (acpClient.CheckConnection())
                {
                    ManualResetEvent requestEvent = new ManualResetEvent(false);

                    var request = Request.Create("GET", "backend", "/v2/me");
                    if (acpClient.ResourceHandler().DispatchRequest(
                        request,
                        (response) =>
                        {
                            Log.Verbose(LogModule.Acp, "Received response: " + JsonSerializer.SerializeToString(response));
                            // Ignores a repeated invocation once the first one has signaled.
                            if (requestEvent.WaitOne(0))
                            {
                                return;
                            }

                            var resp = CollectionResponse<JsonObject>.ConvertFrom(response);
                            // Only the first resource is used; an empty collection leaves every
                            // field null.
                            if (resp.Payload != null && resp.Payload.Data.Count > 0)
                            {
                                try
                                {
                                    var result = resp.Payload.Data[0];
                                    user.FirstName = result.GetValueTrimmed("first_name", string.Empty);
                                    user.LastName = result.GetValueTrimmed("last_name", string.Empty);
                                    user.Email = result.GetValueTrimmed("email", string.Empty);
                                    user.Language = result.GetValueTrimmed("language", string.Empty);

                                    // Name and email holding the literal text "null" become empty
                                    // strings; language is kept as read.
                                    if (user.FirstName != null && user.FirstName.Equals("null"))
                                        user.FirstName = string.Empty;
                                    if (user.LastName != null && user.LastName.Equals("null"))
                                        user.LastName = string.Empty;
                                    if (user.Email != null && user.Email.Equals("null"))
                                        user.Email = string.Empty;
                                }
                                catch (Exception err)
                                {
                                    Log.Error(LogModule.Acp, "/v2/me: Invalid JSON response: " + err.Message);
                                }
                            }

                            requestEvent.Set();
                        }))
                    {
                        // On timeout the user object is returned with whatever the callback had
                        // filled in by then.
                        if (!requestEvent.WaitOne(30 * 1000))
                        {
                            Log.Verbose(LogModule.Acp, "ACP request timed out");
                        }
                    }
                }
            }
            catch (Exception error)
            {
                Log.Error(LogModule.Acp, "Unknown error getting authenticated user from backend: " + error.Message);
            }

            return user;
        }
    }
}
