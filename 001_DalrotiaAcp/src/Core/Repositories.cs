/*
 * Defines the contract for resources served over ACP and the base classes that implement it. A
 * repository overrides only the operations it supports. The rest throw ResourceReadException with
 * status 405 and an Error that names the verb, and a Read that is not overridden falls back to
 * searching ReadAll. Changes are reported through the Created, Updated and Deleted events, raised
 * by the protected On methods with the resource id and type. Every exception here derives from
 * ResourceReadException, so one catch gets the status and error list for a response. The callback
 * variant reports the same errors through errorCallback instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Dalrotia.Acp.Messages.JsonApi;

namespace Dalrotia.Acp
{
    /// <summary>A resource served over ACP: GET reads (one by id or all by filter), POST creates, PUT updates, DELETE deletes.</summary>
    public interface IResourceRepository<T> where T : class
    {
        event EventHandler<CreatedEventArgs<T>> Created;

        event EventHandler<UpdatedEventArgs<T>> Updated;

        event EventHandler<DeletedEventArgs> Deleted;

        Resource<T> Create(Resource<T> resource);

        Resource<T> Read(string id);

        List<Resource<T>> ReadAll(string filter);

        Resource<T> Update(string id, Resource<T> resource);

        void Delete(string id);

        void DeleteAll(string filter);
    }

    /// <summary>
    /// Base of the repositories: every operation answers 405 until a repository overrides it, and
    /// OnCreated/OnUpdated/OnDeleted raise the events that the provider turns into notifications.
    /// </summary>
    public abstract class BaseResourceRepository<T> : IResourceRepository<T> where T : class
    {
        /// <summary>
        /// The events fire only when a derived repository calls the matching On method. The base
        /// operations never raise them.
        /// </summary>
        public event EventHandler<CreatedEventArgs<T>> Created;

        public event EventHandler<UpdatedEventArgs<T>> Updated;

        public event EventHandler<DeletedEventArgs> Deleted;

        public virtual Resource<T> Create(Resource<T> resource)
        {
            throw NotAllowed("POST");
        }

        public virtual Resource<T> Read(string id)
        {
            // Without its own Read, a repository serves one resource by looking it up in ReadAll.
            var found = ReadAll(string.Empty)?.FirstOrDefault(r => r.Id == id);
            // The empty filter asks ReadAll for everything. If ReadAll is not overridden, its 405
            // passes out of Read. A null list or no matching id gives 404. Ids are matched by
            // exact, case-sensitive string equality.
            if (found == null)
            {
                throw new ResourceReadException(HttpStatusCode.NotFound, new Error { Title = "Not found", Detail = "No resource with id " + id });
            }
            return found;
        }

        public virtual List<Resource<T>> ReadAll(string filter)
        {
            throw NotAllowed("GET");
        }

        public virtual Resource<T> Update(string id, Resource<T> resource)
        {
            throw NotAllowed("PUT");
        }

        public virtual void Delete(string id)
        {
            throw NotAllowed("DELETE");
        }

        public virtual void DeleteAll(string filter)
        {
            throw NotAllowed("DELETE");
        }

        protected virtual void OnCreated(CreatedEventArgs<T> e)
        {
            // With no subscribers this does nothing.
            Created?.Invoke(this, e);
        }

        protected virtual void OnUpdated(UpdatedEventArgs<T> e)
        {
            Updated?.Invoke(this, e);
        }

        protected virtual void OnDeleted(DeletedEventArgs e)
        {
            Deleted?.Invoke(this, e);
        }

        protected ResourceCreateException CreateResourceCreateException(HttpStatusCode statusCode, string title, string detail)
        {
            // Gives derived repositories a ResourceCreateException with a single error, ready to
            // throw or pass to a callback.
            return new ResourceCreateException(statusCode, new Error { Title = title, Detail = detail });
        }

        private static ResourceReadException NotAllowed(string verb)
        {
            // Every unsupported verb gets the same exception type, ResourceReadException with 405,
            // whatever the operation.
            return new ResourceReadException(HttpStatusCode.MethodNotAllowed, new Error { Title = "Method not allowed", Detail = verb + " is not supported by this resource." });
        }
    }

    /// <summary>A repository whose operations answer through callbacks.</summary>
    public interface IResourceRepositoryAsync<T> where T : class
    {
        void Create(Resource<T> resource, Action<Resource<T>> responseCallback, Action<Exception> errorCallback);

        void ReadAll(string filter, Action<List<Resource<T>>> responseCallback, Action<Exception> errorCallback);
    }

    public abstract class BaseResourceRepositoryAsync<T> : IResourceRepositoryAsync<T> where T : class
    {
        public virtual void Create(Resource<T> resource, Action<Resource<T>> responseCallback, Action<Exception> errorCallback)
        {
            // errorCallback is called right away on the caller's thread and responseCallback is
            // never called, so errorCallback must not be null.
            errorCallback(new ResourceReadException(HttpStatusCode.MethodNotAllowed, new Error { Title = "Method not allowed", Detail = "POST is not supported by this resource." }));
        }

        public virtual void ReadAll(string filter, Action<List<Resource<T>>> responseCallback, Action<Exception> errorCallback)
        {
            errorCallback(new ResourceReadException(HttpStatusCode.MethodNotAllowed, new Error { Title = "Method not allowed", Detail = "GET is not supported by this resource." }));
        }

        protected ResourceCreateException CreateResourceCreateException(HttpStatusCode statusCode, string title, string detail)
        {
            // Same one-error helper as the synchronous base, for passing to errorCallback.
            return new ResourceCreateException(statusCode, new Error { Title = title, Detail = detail });
        }
    }

    /// <summary>A repository that the substitute provider starts while it is registered and stops afterwards.</summary>
    public interface IStartStopable
    {
        void Start();

        void Stop();
    }

    public class CreatedEventArgs<T> : EventArgs
    {
        public CreatedEventArgs(T createdResource, string resourceId, string resourceType)
        {
            CreatedResource = createdResource;
            ResourceId = resourceId;
            ResourceType = resourceType;
        }

        /// <summary>
        /// T is the repository's attribute type, so this holds the attributes, not the Resource
        /// wrapper. Id and type travel separately.
        /// </summary>
        public T CreatedResource { get; private set; }

        public string ResourceId { get; private set; }

        public string ResourceType { get; private set; }
    }

    public class UpdatedEventArgs<T> : EventArgs
    {
        public UpdatedEventArgs(T updatedResource, string resourceId, string resourceType)
        {
            UpdatedResource = updatedResource;
            ResourceId = resourceId;
            ResourceType = resourceType;
        }

        public T UpdatedResource { get; private set; }

        public string ResourceId { get; private set; }

        public string ResourceType { get; private set; }
    }

    /// <summary>
    /// A delete carries no resource body, only its id and type.
    /// </summary>
    public class DeletedEventArgs : EventArgs
    {
        public DeletedEventArgs(string resourceId, string resourceType)
        {
            ResourceId = resourceId;
            ResourceType = resourceType;
        }

        public string ResourceId { get; private set; }

        public string ResourceType { get; private set; }
    }

    /// <summary>A failed read (or any failed operation) with the status and errors for the response.</summary>
    public class ResourceReadException : Exception
    {
        /// <summary>
        /// params lets callers list errors inline, and the array is passed on as a sequence.
        /// </summary>
        public ResourceReadException(HttpStatusCode statusCode, params Error[] errors)
            : this(statusCode, (IEnumerable<Error>)errors)
        {
        }

        public ResourceReadException(HttpStatusCode statusCode, IEnumerable<Error> errors)
            : base(string.Join("; ", (errors ?? Enumerable.Empty<Error>()).Select(e => e?.Title + ": " + e?.Detail)))
        {
            // The message joins each error as "Title: Detail" with "; ", e.g. "Not found: No
            // resource with id 7". A null errors sequence gives an empty message.
            StatusCode = statusCode;
            // Errors is never null, so callers can enumerate it without a check.
            Errors = errors?.ToList() ?? new List<Error>();
        }

        public HttpStatusCode StatusCode { get; private set; }

        public List<Error> Errors { get; private set; }
    }

    public class ResourceCreateException : ResourceReadException
    {
        /// <summary>
        /// This subclass and the update and delete variants add only their type, so catch blocks
        /// can tell the operations apart while reading status and errors from the base.
        /// </summary>
        public ResourceCreateException(HttpStatusCode statusCode, params Error[] errors) : base(statusCode, errors)
        {
        }

        public ResourceCreateException(HttpStatusCode statusCode, IEnumerable<Error> errors) : base(statusCode, errors)
        {
        }
    }

    // Thrown by the service host's repositories (061) for failed updates and deletes.
    public class ResourceUpdateException : ResourceReadException
    {
        public ResourceUpdateException(HttpStatusCode statusCode, params Error[] errors) : base(statusCode, errors)
        {
        }
    }

    public class ResourceDeleteException : ResourceReadException
    {
        /// <summary>
        /// As with the other variants, errors can only be passed here as a params array.
        /// </summary>
        public ResourceDeleteException(HttpStatusCode statusCode, params Error[] errors) : base(statusCode, errors)
        {
        }
    }
}
