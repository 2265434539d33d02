namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper.Rest
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Typed REST calls. GET returns a plain RestResponse, and POST sends a body of any class type,
    /// returning the body either as TResponseBody or, in the overload that takes headers, as a
    /// string.
    /// </summary>
    public interface IRestClient
    {
        RestResponse Get(Uri uri);

        RestResponse<TResponseBody> Post<TRequestBody, TResponseBody>(Uri uri, TRequestBody data)
            where TRequestBody : class
            where TResponseBody : class;

        /// <summary>
        /// Only this overload accepts request headers, and its response body comes back untyped as
        /// a string.
        /// </summary>
        RestResponse<string> Post<TRequestBody>(Uri uri, TRequestBody data, Dictionary<string, string> headers)
            where TRequestBody : class;
    }
}
