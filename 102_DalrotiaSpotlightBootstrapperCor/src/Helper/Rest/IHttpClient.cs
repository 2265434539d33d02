/*
 * Sends GET and POST requests to a URL, where POST takes a body and optional headers that default
 * to null.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper.Rest
{
    using System.Collections.Generic;

    public interface IHttpClient
    {
        HttpResponse Get(string url);

        HttpResponse Post(string url, string data, Dictionary<string, string> headers = null);
    }
}
