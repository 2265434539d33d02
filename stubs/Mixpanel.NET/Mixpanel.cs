// Replacement for the Mixpanel.NET library: only the members the first commit calls.
// Events and profile updates are sent as base64 JSON to {ProxyUrl or https://api.mixpanel.com}/track and /engage.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using ServiceStack.Text;

namespace Mixpanel.NET
{
    public interface IMixpanelHttp
    {
        string Get(string uri, string query);
        string Post(string uri, string body);
    }

    /// <summary>Plain HTTP transport for the Mixpanel endpoints.</summary>
    public class MixpanelHttp : IMixpanelHttp
    {
        public string Get(string uri, string query)
        {
            var request = WebRequest.Create(uri + "?" + query);
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }

        public string Post(string uri, string body)
        {
            var request = WebRequest.Create(uri);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            var bytes = Encoding.UTF8.GetBytes(body);
            using (var stream = request.GetRequestStream())
                stream.Write(bytes, 0, bytes.Length);
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }
    }

    public class MixpanelClientOptions
    {
        public bool UseGet { get; set; }
        public bool UseIpFromRequest { get; set; }
        /// <summary>Base URL used instead of https://api.mixpanel.com.</summary>
        public string ProxyUrl { get; set; }
    }

    public abstract class MixpanelClientBase
    {
        protected MixpanelClientBase(string token, IMixpanelHttp http, MixpanelClientOptions options)
        {
            Token = token;
            Http = http ?? new MixpanelHttp();
            Options = options ?? new MixpanelClientOptions();
        }

        protected string Token { get; }
        protected IMixpanelHttp Http { get; }
        protected MixpanelClientOptions Options { get; }

        /// <summary>Sends one data object to an endpoint; true when Mixpanel answers "1".</summary>
        protected bool Send(string endpoint, object data)
        {
            var json = JsonSerializer.SerializeToString(data);
            var query = "data=" + Uri.EscapeDataString(Convert.ToBase64String(Encoding.UTF8.GetBytes(json)));
            if (Options.UseIpFromRequest) query += "&ip=1";
            var uri = (string.IsNullOrEmpty(Options.ProxyUrl) ? "https://api.mixpanel.com" : Options.ProxyUrl.TrimEnd('/')) + "/" + endpoint;
            var result = Options.UseGet ? Http.Get(uri, query) : Http.Post(uri, query);
            return result != null && result.Trim() == "1";
        }
    }
}

namespace Mixpanel.NET.Events
{
    public class TrackerOptions : MixpanelClientOptions
    {
    }

    public class MixpanelEvent
    {
        public MixpanelEvent(string eventName, IDictionary<string, object> properties)
        {
            Event = eventName;
            Properties = properties ?? new Dictionary<string, object>();
        }

        public string Event { get; set; }
        public IDictionary<string, object> Properties { get; set; }
    }

    public interface IEventTracker
    {
        bool Track(string @event, IDictionary<string, object> properties);
        bool Track(MixpanelEvent @event);
        bool Track(IEnumerable<MixpanelEvent> events);
    }

    public class MixpanelTracker : MixpanelClientBase, IEventTracker
    {
        public MixpanelTracker(string token, IMixpanelHttp http = null, MixpanelClientOptions options = null)
            : base(token, http, options)
        {
        }

        public bool Track(string @event, IDictionary<string, object> properties)
        {
            return Track(new MixpanelEvent(@event, properties));
        }

        public bool Track(MixpanelEvent @event)
        {
            return Send("track", ToData(@event));
        }

        /// <summary>Sends the events one request each; true when all were accepted.</summary>
        public bool Track(IEnumerable<MixpanelEvent> events)
        {
            return events.Select(Track).ToList().All(ok => ok);
        }

        private Dictionary<string, object> ToData(MixpanelEvent @event)
        {
            var properties = new Dictionary<string, object>(@event.Properties);
            properties["token"] = Token;
            return new Dictionary<string, object> { { "event", @event.Event }, { "properties", properties } };
        }
    }
}

namespace Mixpanel.NET.Engage
{
    public class EngageOptions : MixpanelClientOptions
    {
    }

    public interface IEngage
    {
        bool Set(string distinctId, IDictionary<string, object> setProperties);
        bool SetOnce(string distinctId, IDictionary<string, object> setOnceProperties);
        bool Unset(string distinctId, IEnumerable<string> propertiesToUnset);
    }

    public class MixpanelEngage : MixpanelClientBase, IEngage
    {
        public MixpanelEngage(string token, IMixpanelHttp http = null, MixpanelClientOptions options = null)
            : base(token, http, options)
        {
        }

        public bool Set(string distinctId, IDictionary<string, object> setProperties)
        {
            return Engage(distinctId, "$set", setProperties);
        }

        public bool SetOnce(string distinctId, IDictionary<string, object> setOnceProperties)
        {
            return Engage(distinctId, "$set_once", setOnceProperties);
        }

        public bool Unset(string distinctId, IEnumerable<string> propertiesToUnset)
        {
            return Engage(distinctId, "$unset", propertiesToUnset.ToList());
        }

        private bool Engage(string distinctId, string operation, object value)
        {
            return Send("engage", new Dictionary<string, object> { { "$token", Token }, { "$distinct_id", distinctId }, { operation, value } });
        }
    }
}
