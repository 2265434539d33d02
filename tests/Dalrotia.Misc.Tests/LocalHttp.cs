/*
 * Local HTTP endpoint for tests: it claims a free loopback port, records each request's method,
 * path with query and body in a blocking queue a test can wait on, and answers with the text the
 * reply function returns for that path.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Dalrotia.Misc.Tests
{
    /// <summary>Local HTTP endpoint on 127.0.0.1: records each request and answers with the given body.</summary>
    sealed class LocalHttp : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        public readonly BlockingCollection<(string Method, string Url, string Body)> Requests = new BlockingCollection<(string, string, string)>();
        public string Url { get; }

        public LocalHttp(Func<string, string> reply)
        {
            // Binding port 0 lets the system choose a free port; the probe is stopped so the
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            _listener.BeginGetContext(OnContext, reply);
        }

        void OnContext(IAsyncResult ar)
        {
            HttpListenerContext ctx;
            // Once Dispose closes the listener, EndGetContext throws and the callback returns
            // without re-arming, which ends the loop.
            try { ctx = _listener.EndGetContext(ar); } catch { return; }
            // Re-armed before this request is handled, so the next request can be accepted
            // meanwhile; the reply function rides along as the async state.
            _listener.BeginGetContext(OnContext, ar.AsyncState);
            var body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
            Requests.Add((ctx.Request.HttpMethod, ctx.Request.Url.PathAndQuery, body));
            var bytes = Encoding.UTF8.GetBytes(((Func<string, string>)ar.AsyncState)(ctx.Request.Url.PathAndQuery));
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        public void Dispose() => _listener.Close();
    }
}
