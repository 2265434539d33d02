// Plain HTTP GET requests through the system proxy (first commit lacks the class).
using System;
using System.IO;
using System.Net;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore
{
    public class HttpRequestor : IHttpRequestor
    {
        private readonly bool useSystemProxy;

        public HttpRequestor(bool useSystemProxy)
        {
            this.useSystemProxy = useSystemProxy;
        }

        /// <summary>Whether redirects are followed; off, the redirect response itself is returned.</summary>
        public bool AllowAutoRedirect { get; set; } = true;

        public string GetResponse(Uri requestUri)
        {
            using (var response = GetWebResponse(requestUri))
            using (var reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }

        public WebResponse GetWebResponse(Uri requestUri)
        {
            var request = (HttpWebRequest)WebRequest.Create(requestUri);
            request.AllowAutoRedirect = AllowAutoRedirect;
            request.Proxy = GetProxy(requestUri);
            try
            {
                return request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                // A redirect or error status still carries the headers the caller reads.
                return e.Response;
            }
        }

        public IWebProxy GetProxy(Uri requestUri)
        {
            return useSystemProxy ? WebRequest.GetSystemWebProxy() : null;
        }
    }
}
