using System;
using System.Net;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore.RemoteResources
{
    /// <summary>
    /// Access to a resource held remotely
    /// </summary>
    /// <typeparam name="T">The resource attribute type</typeparam>
    public interface IRemoteResource<T>
    {
        /// <summary>
        /// Raised when a resource was created
        /// </summary>
        event EventHandler<EventArgs<Resource<T>>> ResourceCreated;

        /// <summary>
        /// Raised when a resource was deleted, carries the id
        /// </summary>
        event EventHandler<EventArgs<string>> ResourceDeleted;

        /// <summary>
        /// Raised when a resource was changed
        /// </summary>
        event EventHandler<EventArgs<Resource<T>>> ResourceChanged;

        /// <summary>
        /// Raised when the relationships of a resource were changed
        /// </summary>
        event EventHandler<EventArgs<Resource<T>>> ResourceRelationshipsChanged;

        /// <summary>
        /// Additional parameters appended to get requests
        /// </summary>
        string AdditionalGetRequestParameters { get; set; }

        /// <summary>
        /// Creates a resource asynchronously
        /// </summary>
        /// <param name="resource">The resource to create</param>
        /// <param name="handler">Called with the result</param>
        void CreateAsync(Resource<T> resource, Action<HttpStatusCode, Resource<T>> handler);

        /// <summary>
        /// Deletes a resource asynchronously
        /// </summary>
        /// <param name="id">The resource id</param>
        /// <param name="handler">Called with the result</param>
        void DeleteAsync(string id, Action<HttpStatusCode> handler);

        /// <summary>
        /// Updates a resource asynchronously
        /// </summary>
        /// <param name="resource">The resource to update</param>
        /// <param name="handler">Called with the result</param>
        void UpdateAsync(Resource<T> resource, Action<HttpStatusCode, Resource<T>> handler);

        /// <summary>
        /// Gets all resources
        /// </summary>
        /// <returns>The collection document</returns>
        CollectionResourceDocument<T> GetAll();

        /// <summary>
        /// Gets all resources matching the filter
        /// </summary>
        /// <param name="filter">The filter</param>
        /// <returns>The collection document</returns>
        CollectionResourceDocument<T> GetAll(string filter);

        /// <summary>
        /// Gets all resources asynchronously
        /// </summary>
        /// <param name="responseHandler">Called with the result</param>
        void GetAllAsync(CollectionResponseHandler<T> responseHandler);

        /// <summary>
        /// Gets a single resource
        /// </summary>
        /// <param name="id">The resource id</param>
        /// <returns>The resource</returns>
        Resource<T> Get(string id);
    }
}
