using System.Net;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Decides if a call to the url with the mtehod is allowed
    /// </summary>
    public interface IHttpResolver
    {
        /// <summary>
        /// Resolves if the httpMethod callWe can call the uri
        /// </summary>
        /// <param name="uri">Requested uri</param>
        /// <param name="method">request method</param>
        /// <returns>The statuscode indicating how to continue</returns>
        HttpStatusCode Resolve(string uri, string method);

        /// <summary>
        /// Tries to resolve if the httpMethod can call the uri
        /// </summary>
        /// <param name="uri">Requested uri</param>
        /// <param name="method">request method</param>
        /// <param name="httpStatusCode">The statuscode indicating how to continue</param>
        /// <returns>Success indicator</returns>
        bool TryResolve(string uri, string method, out HttpStatusCode httpStatusCode);
    }
}
