/*
 * Reports a backend connection error as the analytics event "Launcher Connection Error", sent
 * asynchronously through OeMixpanelEventTracker. The event carries the error text, the message
 * command and whether DNS resolves google.com. It also carries the status code of an HTTPS OPTIONS
 * request to the backend API as an int, when that request yields one.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.Communicator
{
    [Export(typeof(IBackendConnectionEventTracker))]
    public class BackendConnectionEventTracker : IBackendConnectionEventTracker
    {
        private readonly IDnsResolver dnsResolver;
        private readonly IHttpResolver httpResolver;

        [ImportingConstructor]
        public BackendConnectionEventTracker(IDnsResolver dnsResolver, IHttpResolver httpResolver)
        {
            this.dnsResolver = dnsResolver;
            this.httpResolver = httpResolver;
        }

        public void TrackError(string errorMessage, string messageCommand)
        {
            var properties = new Dictionary<string, object>
                                  {
                                      {"Error Message", errorMessage},
                                      {"Message Command", messageCommand},
                                      {"Google Reachable", dnsResolver.CanBeResolved("google.com")}
                                  };
            
            System.Net.HttpStatusCode statusCode;
            // The status-code property is added only when TryResolve returns true, so the event
            // can lack it.
            if (httpResolver.TryResolve("https://api.backend.example/v2/apps", "OPTIONS", out statusCode))
            {
                properties["HTTPS API Status Code"] = (int)statusCode;
            }            

            OeMixpanelEventTracker.Instance.TrackEventAsync("Launcher Connection Error", properties);
        }
    }
}
