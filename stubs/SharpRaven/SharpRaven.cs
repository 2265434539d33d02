// Replacement for the SharpRaven library (Sentry client): the members the error reporter calls.
// Capture builds the Sentry JSON packet, passes it through the scrubber and posts it to
// <scheme>://<host>[:port]/api/<project>/store/ of the DSN; it returns the event id, or null when the post fails.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SharpRaven.Data;
using SharpRaven.Logging;

namespace SharpRaven.Logging
{
    public interface IFilter
    {
        string Filter(string input);
    }

    public interface IScrubber
    {
        string Scrub(string input);
    }

    public class LogScrubber : IScrubber
    {
        public List<IFilter> Filters { get; } = new List<IFilter>();

        public string Scrub(string input) => Filters.Aggregate(input, (text, filter) => filter.Filter(text));
    }
}

namespace SharpRaven.Data
{
    public enum ErrorLevel { Fatal, Error, Warning, Info, Debug }

    public class SentryEvent
    {
        public SentryEvent(string message) { Message = message; }

        public string Message { get; set; }
        public ErrorLevel Level { get; set; } = ErrorLevel.Error;
        public IDictionary<string, string> Tags { get; set; } = new Dictionary<string, string>();
        public object Extra { get; set; }
    }
}

namespace SharpRaven
{
    public class Dsn
    {
        public Dsn(string dsn)
        {
            var uri = new Uri(dsn);
            var user = uri.UserInfo.Split(':');
            PublicKey = user[0];
            PrivateKey = user.Length > 1 ? user[1] : null;
            ProjectId = uri.AbsolutePath.Trim('/').Split('/').Last();
            var path = uri.AbsolutePath.TrimEnd('/');
            path = path.Substring(0, path.Length - ProjectId.Length);
            SentryUri = new Uri(uri.GetLeftPart(UriPartial.Authority) + path.TrimEnd('/') + "/api/" + ProjectId + "/store/");
        }

        public string PublicKey { get; }
        public string PrivateKey { get; }
        public string ProjectId { get; }
        public Uri SentryUri { get; }
    }

    public interface IRavenClient
    {
        IScrubber LogScrubber { get; set; }
        string Capture(SentryEvent @event);
    }

    public class RavenClient : IRavenClient
    {
        private readonly Dsn _dsn;

        public RavenClient(string dsn) { _dsn = new Dsn(dsn); }

        public string Logger { get; set; } = "root";
        public string Release { get; set; }
        public IScrubber LogScrubber { get; set; }

        public string Capture(SentryEvent @event)
        {
            var id = Guid.NewGuid().ToString("N");
            // The packet holds only these fields, while SharpRaven's packet also carries details
            // such as the client SDK, loaded modules and exception data.
            var packet = new JObject
            {
                ["event_id"] = id,
                ["timestamp"] = DateTime.UtcNow.ToString("s"),
                ["platform"] = "csharp",
                ["logger"] = Logger,
                ["level"] = @event.Level.ToString().ToLowerInvariant(),
                ["message"] = @event.Message,
                ["release"] = Release,
                ["server_name"] = Environment.MachineName,
                ["user"] = new JObject { ["username"] = Environment.UserName },
                ["contexts"] = new JObject { ["device"] = new JObject { ["name"] = Environment.MachineName } },
                ["tags"] = JObject.FromObject(@event.Tags ?? new Dictionary<string, string>()),
                ["extra"] = @event.Extra == null ? new JObject() : JToken.FromObject(@event.Extra)
            };
            var body = packet.ToString(Formatting.None);
            if (LogScrubber != null) body = LogScrubber.Scrub(body);

            try
            {
                var request = (HttpWebRequest)WebRequest.Create(_dsn.SentryUri);
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Headers["X-Sentry-Auth"] = "Sentry sentry_version=7, sentry_client=SharpRaven/2.4.0, sentry_timestamp=" +
                    (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds + ", sentry_key=" + _dsn.PublicKey +
                    (_dsn.PrivateKey == null ? "" : ", sentry_secret=" + _dsn.PrivateKey);
                var bytes = Encoding.UTF8.GetBytes(body);
                using (var stream = request.GetRequestStream()) stream.Write(bytes, 0, bytes.Length);
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    var answer = reader.ReadToEnd();
                    try { return (string)JObject.Parse(answer)["id"] ?? id; } catch (JsonException) { return id; }
                }
            }
            catch (WebException)
            {
                return null;
            }
        }
    }
}
