/*
 * Gets the HTTP status code for a request to a URI: Resolve throws on failure, while TryResolve
 * returns a flag and still reports error statuses.
 */
namespace Dalrotia.OE.WinCore
{
    using System;

    using System.ComponentModel.Composition;

    using System.Net;

    [Export(typeof(IHttpResolver))]
    public class HttpResolver : IHttpResolver
    {
        public HttpStatusCode Resolve(string uri, string method)
        {
            var request = WebRequest.Create(uri);
            // A null or empty method keeps WebRequest's default, GET for HTTP.
            if (!string.IsNullOrEmpty(method))
            {
                request.Method = method;
            }

            using (var response = request.GetResponse())
            {
                return ((HttpWebResponse)response).StatusCode;
            }
        }

        public bool TryResolve(string uri, string method, out HttpStatusCode httpStatusCode)
        {
            httpStatusCode = 0;

            try
            {
                httpStatusCode = this.Resolve(uri, method);
                return true;
            }
            catch (WebException exception)
            {
                // Statuses such as 404 surface as a WebException; if it carries an HTTP response,
                // that status still counts as resolved.
                var webResponse = exception.Response as HttpWebResponse;
                if (webResponse != null)
                {
                    httpStatusCode = webResponse.StatusCode;
                    return true;
                }
            }
            catch (Exception)
            {
                // don't want another exception at this stage...
            }

            // Here no status was obtained, and httpStatusCode stays 0.
            return false;
        }
    }
}
