/*
 * Contract for fetching a URI as a string or as a WebResponse, and for finding its proxy.
 */
using System.Net;

namespace Dalrotia.OE.WinCore.Interface
{
    public interface IHttpRequestor
    {
        string GetResponse(System.Uri requestUri);

        WebResponse GetWebResponse(System.Uri requestUri);

        IWebProxy GetProxy(System.Uri requestUri);
    }
}
