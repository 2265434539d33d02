/*
 * Contract for posting a single-resource JSON API document with a token to a path. The HTTP status
 * code goes to a callback.
 */
using System;
using System.Net;
using Dalrotia.Acp.Messages.JsonApi;

namespace Dalrotia.OE.Communicator.Interface
{
    public interface IHttpsMessageTarget
    {
        void PostDataAsync<T>(string token, string path, SingleResourceDocument<T> data, Action<HttpStatusCode> responseAction);
    }
}
