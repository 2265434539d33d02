/*
 * Answers requests for the "backend-cached" app-instances resource from a per-path cache of
 * "backend" GET responses, fetching through the message broker on a miss. The constructor
 * registers the request handler, which routes through ReadAll, and subscribes to the backend
 * resource so that any notification clears the cache. A lock plus a manual-reset event lets only
 * one backend fetch be outstanding at a time.
 */
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
using Dalrotia.Acp.Messages.JsonApi;
using System;
using System.Collections.Generic;
using System.Threading;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages;
using Dalrotia.OE.WinCore.Interface.AcpTypes;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
  public class CachedAppInstancesRepository : IDisposable
  {
    private readonly IAcpMessageBroker messageBroker;
    private readonly Dictionary<string, CollectionResponse<AppInstance>> responseCache = new Dictionary<string, CollectionResponse<AppInstance>>();
    private readonly ManualResetEvent requestInProgress;
    private readonly object requestLock = new object();
    private bool disposed;

    public CachedAppInstancesRepository(IAcpMessageBroker messageBroker)
    {
      this.messageBroker = messageBroker;
      // Start in Signaled state to allow requests
      requestInProgress = new ManualResetEvent(true);
      RegisterResource();
    }
    
    private void ReadAll(string path, CollectionResponseHandler<AppInstance> callback)
    {
      CollectionResponse<AppInstance> resp;
      bool found;
      lock (requestLock)
      {
        // Not allowing simultaneous requests
        requestInProgress.WaitOne();
        found = responseCache.TryGetValue(path, out resp);
        if (!found)
        {
          // Reset only on a miss, so later callers wait for this fetch and can then hit its cached
          // entry.
          requestInProgress.Reset();
        }
      }
      if (!found)
      {
        var request = Request.Create("GET", "backend", path);
        messageBroker.DispatchRequest<AppInstance>(request, response =>
        {
          if (response.Payload != null && response.Payload.Errors != null && response.Payload.Errors.Count == 0)
          {
            // Caching only if there are no errors
            responseCache.Add(path, response);
          }
          // Set whether or not the response was cached, releasing blocked callers before this
          // caller's callback runs.
          requestInProgress.Set();
          callback(response);
        });
      }
      else
      {
        callback(resp);
      }
    }

    private void RegisterResource()
    {
      var resourceLocation = new ResourceLocation {
        Host = "backend-cached",
        Path = "/v1/app-instances",
      };
      messageBroker.RegisterResource(resourceLocation, (CollectionRequestHandler<AppInstance>)(request =>
      {
        ReadAll(request.Path, response =>
        {
          // A cached response is the same object for every hit, so its Id is overwritten with each
          // new request's Id.
          response.Id = request.Id;
          this.messageBroker.HandleResponse(response);
        });
      }));
      messageBroker.CreateSubscription(new ResourceLocation
      {
        Host = "backend",
        Path = "/v1/app-instances"
      }, notification => responseCache.Clear());
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      // The flag makes every Dispose call after the first do nothing.
      if (!disposed)
      {
        if (disposing)
        {
          if (requestInProgress != null)
          {
            requestInProgress.Close();
          }
        }

        disposed = true;
      }
    }
  }
}
