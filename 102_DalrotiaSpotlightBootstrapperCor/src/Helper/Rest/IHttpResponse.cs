/*
 * The status code of an HTTP response, together with whether the response counts as successful.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper.Rest
{
    using System.Net;

    /// <summary>
    /// Basic HttpResponse interface.
    /// </summary>
    public interface IHttpResponse
    {
        HttpStatusCode StatusCode { get; }

        bool IsSuccessful { get; }
    }
}
