/*
 * Keeps the connected peers in memory and serves them as a resource collection. Add and Remove
 * assign or drop ids and raise the base repository's created and deleted events. Delete looks an
 * endpoint up by id, closes it, then removes it, which raises the deleted event.
 */
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Acp.Messages.JsonApi;

namespace Dalrotia.Acp.Endpoints
{
    /// <summary>A connected peer (another process or channel) of this broker.</summary>
    public interface IEndpoint
    {
        string RemoteHost { get; }

        void Close();
    }

    public interface IEndpointRepository : IResourceRepository<IEndpoint>
    {
        void Add(IEndpoint endpoint);

        void Remove(IEndpoint endpoint);
    }

    /// <summary>The connected endpoints, served at /endpoints; DELETE closes one.</summary>
    public class EndpointRepository : BaseResourceRepository<IEndpoint>, IEndpointRepository
    {
        /// <summary>
        /// Keyed by id text; its lock also covers lastId.
        /// </summary>
        private readonly Dictionary<string, IEndpoint> endpoints = new Dictionary<string, IEndpoint>();
        private int lastId;

        public void Add(IEndpoint endpoint)
        {
            string id;
            lock (endpoints)
            {
                // Ids count up from "1" and are never reused after a removal.
                id = (++lastId).ToString();
                endpoints[id] = endpoint;
            }

            OnCreated(new CreatedEventArgs<IEndpoint>(endpoint, id, "endpoints"));
        }

        public void Remove(IEndpoint endpoint)
        {
            string id;
            lock (endpoints)
            {
                // Found by reference, not by equality; an endpoint not in the map returns without
                // an event.
                id = endpoints.FirstOrDefault(e => ReferenceEquals(e.Value, endpoint)).Key;
                if (id == null) return;
                endpoints.Remove(id);
            }

            OnDeleted(new DeletedEventArgs(id, "endpoints"));
        }

        public override List<Resource<IEndpoint>> ReadAll(string filter)
        {
            lock (endpoints)
            {
                return endpoints.Select(e => new Resource<IEndpoint> { Id = e.Key, Type = "endpoints", Attributes = e.Value }).ToList();
            }
        }

        public override void Delete(string id)
        {
            IEndpoint endpoint;
            lock (endpoints)
            {
                endpoints.TryGetValue(id, out endpoint);
            }

            if (endpoint == null)
            {
                // An unknown id becomes a 404 answer.
                throw new ResourceReadException(System.Net.HttpStatusCode.NotFound, new Error { Title = "Not found", Detail = "No endpoint " + id });
            }

            // Closed before removal; Remove finds it again by reference, so an endpoint already
            // removed meanwhile raises no second event.
            endpoint.Close();
            Remove(endpoint);
        }
    }
}
