/*
 * Finds the resource in a JSON:API document's included section that a relationship points to, by
 * turning the included data into a string and parsing it as typed resources.
 */
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Acp.Messages.JsonApi;
using ServiceStack.Text;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    public static class DocumentExtensions
    {
        public static Resource<T> GetIncludedResource<T>(this Document document, Relationship relationship)
        {
            if (document.Included == null)
            {
                return null;
            }
            // SingleOrDefault gives null when nothing matches, and throws when two included
            // resources share the relationship's type and id.
            return JsonSerializer
                .DeserializeFromString<IEnumerable<Resource<T>>>(document.Included.ToString())
                .SingleOrDefault(included => IsMatch(included, relationship));
        }

        private static bool IsMatch<T>(Resource<T> resource, Relationship relationship)
        {
            return resource.Type == relationship.Type &&
                   resource.Id == relationship.Id;
        }
    }
}
