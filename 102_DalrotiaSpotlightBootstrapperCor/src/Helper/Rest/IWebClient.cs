/*
 * Downloads and uploads strings, adds request headers, and reads response headers, while the
 * factory creates a client on each call.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper.Rest
{
    using System;
    using System.Collections.Generic;
    using System.Net;

    /// <summary>
    ///   Interface to abstract from WebClient.
    /// </summary>
    public interface IWebClient : IDisposable
    {
        string DownloadString(string url);

        string UploadString(string url, string data);

        void AddHeaders(Dictionary<string, string> headerValues);

        Dictionary<string, string> GetResponseHeaders();
    }

    /// <summary>
    /// Each client that Create returns is IDisposable, so the caller owns it and must dispose it.
    /// </summary>
    public interface IWebClientFactory
    {
        IWebClient Create();
    }
}
