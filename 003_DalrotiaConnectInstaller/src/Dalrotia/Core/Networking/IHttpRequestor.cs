/*
 * Abstracts HTTP access for a URI: the response as text, the raw WebResponse, or the proxy to use.
 */
using System;
using System.Net;

namespace Dalrotia.Core.Networking {
	public interface IHttpRequestor {
		string GetResponse(Uri requestUri);
	    WebResponse GetWebResponse(Uri requestUri);
	    IWebProxy GetProxy(Uri requestUri);
	}
}
