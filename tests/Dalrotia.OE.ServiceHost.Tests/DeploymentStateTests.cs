/*
 * Checks that when a deployment completes as failed, the app instance synchronizer deletes the
 * backend app instance it holds for that service. The test seeds the synchronizer's private map of
 * synchronized instances by reflection and raises the completion event from a fake deployment
 * manager. A fake remote resource records delete calls and answers at once. Other fakes give a
 * fixed device id and a connected internet state.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.ServiceHost.Deploy;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
using Dalrotia.OE.WinCore.RemoteResources;
using Xunit;

namespace Dalrotia.OE.ServiceHost.Tests
{
    public class DeploymentStateTests
    {
        // App-instance sync: a deployment that fails ends with its backend app instance deleted; only an update keeps it.
        [Fact]
        public void FailedDeploymentDeletesTheBackendAppInstance()
        {
            var deployments = new FakeDeployments();
            var backend = new FakeAppInstances();
            // The synchronizer must subscribe to the fake manager's DeploymentCompleted when
            // constructed, since nothing else wires the event.
            var sync = new AppInstanceSynchronizer(null, backend, null, new FakeDeviceId(), null, new FakeConnection(), null, deployments, null);
            // Reflection reaches the private field synchronizedAppInstances. Renaming it, or
            // giving it a type with no Item indexer, breaks this test at run time rather than at
            // compile time.
            var instances = typeof(AppInstanceSynchronizer).GetField("synchronizedAppInstances", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sync);
            // Sets the entry for service id antivirus through the indexer, as if ai-1 had already
            // been synchronized in state pending.
            instances.GetType().GetProperty("Item").SetValue(instances, new Resource<AppInstance> { Id = "ai-1", Attributes = new AppInstance { State = "pending" } }, new object[] { "antivirus" });

            // The event is raised synchronously, and the fake delete answers at once, so the
            // delete has happened before the assertion runs.
            deployments.Complete(DeploymentCompletedStates.Failed, "antivirus");

            // Exactly one delete is expected, and it must be for the seeded id.
            Assert.Equal(new[] { "ai-1" }, backend.Deleted);
        }

        private class FakeDeployments : IDeploymentManager
        {
            public event EventHandler<DeploymentCompletedEventArgs> DeploymentCompleted;
            public event EventHandler<DeploymentSkippedEventArgs> DeploymentSkipped { add { } remove { } }
            public void Complete(DeploymentCompletedStates state, string id) => DeploymentCompleted?.Invoke(this, new DeploymentCompletedEventArgs(state, id));
            public void Deploy(ServiceDeployMessage deployMessage) { }
            public void Cancel(string serviceIdentifier) { }
        }

        /// <summary>The backend's app instances: keeps the ids it is asked to delete.</summary>
        private class FakeAppInstances : IRemoteResource<AppInstance>
        {
            /// <summary>
            /// Ids passed to DeleteAsync, in call order.
            /// </summary>
            public readonly List<string> Deleted = new List<string>();
            public event EventHandler<EventArgs<Resource<AppInstance>>> ResourceCreated { add { } remove { } }
            public event EventHandler<EventArgs<string>> ResourceDeleted { add { } remove { } }
            public event EventHandler<EventArgs<Resource<AppInstance>>> ResourceChanged { add { } remove { } }
            public event EventHandler<EventArgs<Resource<AppInstance>>> ResourceRelationshipsChanged { add { } remove { } }
            public string AdditionalGetRequestParameters { get; set; }
            public void CreateAsync(Resource<AppInstance> resource, Action<HttpStatusCode, Resource<AppInstance>> handler) { }
            /// <summary>
            /// Records the id and calls back at once with NoContent, so the caller's success path
            /// runs synchronously.
            /// </summary>
            public void DeleteAsync(string id, Action<HttpStatusCode> handler) { Deleted.Add(id); handler(HttpStatusCode.NoContent); }
            public void UpdateAsync(Resource<AppInstance> resource, Action<HttpStatusCode, Resource<AppInstance>> handler) { }
            public CollectionResourceDocument<AppInstance> GetAll() => null;
            public CollectionResourceDocument<AppInstance> GetAll(string filter) => null;
            public void GetAllAsync(CollectionResponseHandler<AppInstance> responseHandler) { }
            public Resource<AppInstance> Get(string id) => null;
        }

        private class FakeDeviceId : IBackendDeviceIdProvider
        {
            public event EventHandler<EventArgs> DeviceIdChanged { add { } remove { } }
            public string GetDeviceId() => "device";
            /// <summary>
            /// Calls the success callback synchronously with the same id that GetDeviceId returns.
            /// </summary>
            public void GetDeviceIdAsync(Action<string> successCallback, Action<Exception> errorCallback) => successCallback("device");
        }

        private class FakeConnection : IInternetConnectionMonitor
        {
            /// <summary>
            /// The events do nothing and the status is always Connected, so the synchronizer sees
            /// the device as online.
            /// </summary>
            public event EventHandler<StatusChangedEventArgs<InternetConnectionStatus>> StatusChanged { add { } remove { } }
            public InternetConnectionStatus LastKnownStatus => InternetConnectionStatus.Connected;
            public void InitializeAsync() { }
        }
    }
}
