/*
 * Reports each OAuth state change to Mixpanel. A success sends an event carrying the token's
 * anonymous flag. A failure sends an event with the combined error text, the error payload and the
 * status code.
 */
using IEventTracker = Dalrotia.Mixpanel.IEventTracker;
using Dalrotia.Mixpanel;
using Dalrotia.Acp;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Utility;
using System.Collections.Generic;
using System.Linq;

namespace Dalrotia.OE.ServiceHost
{
    [System.ComponentModel.Composition.Export(typeof(IOauthFlowInterceptor))]
    public class OAuthEventTracker : IOauthFlowInterceptor
    {
        private readonly IEventTracker eventTracker;

        /// <summary>
        /// The public constructor uses the shared Mixpanel tracker, and the internal one lets
        /// another tracker be supplied.
        /// </summary>
        public OAuthEventTracker()
            : this(OeMixpanelEventTracker.Instance)
        {
        }

        internal OAuthEventTracker(IEventTracker eventTracker)
        {
            this.eventTracker = eventTracker;
        }

        public void AuthenticationChanging(AcpOAuthEventArgs acpOAuthEventArgs)
        {
            if (acpOAuthEventArgs.IsAuthenticated)
            {
                var token = new JsonWebToken<JwtPayloadData>(acpOAuthEventArgs.AcpOAuthToken.AccessToken);
                eventTracker.TrackEventAsync("Launcher Login Success", new Dictionary<string, object> { { "Anonymous", token.Payload.Anonymous } });
            }
            else
            {
                // Each error adds a leading space and a trailing period; for example, errors "A:
                // x" and "B: y" give " A: x. B: y.". A null status code becomes an empty string.
                var properties = new Dictionary<string, object>
                {
                    { "LoginResult", acpOAuthEventArgs.Errors.Aggregate(string.Empty, (current, error) => current + " " + error.Title + ": " + error.Detail + ".") },
                    { "Payload", acpOAuthEventArgs.ErrorMessagePayload },
                    { "StatusCode", (acpOAuthEventArgs.StatusCode != null ? acpOAuthEventArgs.StatusCode.ToString() : null) ?? string.Empty }
                };
                eventTracker.TrackEventAsync("Launcher Login Error", properties);
            }
        }
    }
}
