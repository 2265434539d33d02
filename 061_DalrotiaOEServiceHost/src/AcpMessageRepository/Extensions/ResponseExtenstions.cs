/*
 * Resolves resources linked through a named relationship. It reads the relationship identifiers
 * from a single response, or from every item of a collection response, keeps those whose Type
 * equals the given type, and fetches each by id through the remote resource. The sequence is lazy,
 * so Get runs only during enumeration and again on each enumeration. A duplicate id is fetched
 * once per occurrence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.WinCore.RemoteResources;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository.Extensions
{
    public static class ResponseExtenstions
    {
        public static IEnumerable<Resource<T>> GetRelatedResources<T, TV>(this Response<TV> response, string relatedResourceName, string type, IRemoteResource<T> remoteResource)
        {
            return response.Payload.Data
                .GetRelationships(relatedResourceName)
                .Data
                .Where(d => d.Type == type)
                .Select(relationship => remoteResource.Get(relationship.Id));
        }

        public static IEnumerable<Resource<T>> GetRelatedResources<T, TV>(this CollectionResponse<TV> response, string relatedResourceName, string type, IRemoteResource<T> remoteResource)
        {
            return
                response.Payload.Data.SelectMany(resource => resource.GetRelationships(relatedResourceName).Data)
                    .Where(d => d.Type == type)
                    .Select(relationship => remoteResource.Get(relationship.Id));
        }
    }
}
