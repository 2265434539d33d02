/*
 * Serves the "launcher" "/devices" resource by forwarding calls to the backend "/v2/devices" and
 * "/v2/app-instances" endpoints through the synchronized requester. It converts between backend
 * Device resources and DeviceData. Create posts a device, then posts an app instance linking the
 * new device id to the first requested app id, and merges both replies. ReadAll fetches devices,
 * drops hidden and pending ones, then fetches app instances and attaches those related to each
 * device. Update sends a PUT for one device id. Reads are serialized by a lock; create and update
 * are not.
 */
using Dalrotia.Acp.Extensions;
using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Linq;

using Dalrotia.Acp;
using Dalrotia.Acp.Common;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.Acp.Resources.ConnectServices;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
	/// <summary>
	/// Device repository.
	/// </summary>
    [Export(typeof(IResourceRepository<DeviceData>))]
	public class DeviceRepository : BaseResourceRepository<DeviceData>
	{
		private const string DevicesResourcePath = "/devices";

		private readonly IGlobalResourceProvider globalResourceProvider;
		private readonly ISynchronizedAcpRequester synchronizedAcpRequester;
		private readonly IAppInstanceDataCreator appInstanceDataCreator;
		/// <summary>
		/// Shared by ReadAll calls so that only one combined device and app-instance fetch runs at
		/// a time.
		/// </summary>
		private readonly object readLock = new object();

		/// <summary>
		/// Initializes a new instance of the <see cref="T:Dalrotia.OE.ServiceHost.AcpMessageRepository.DeviceRepository"/> class.
		/// </summary>
		/// <param name="globalResourceProvider">Global resource provider.</param>
		/// <param name="synchronizedAcpRequester">Acp message sender for the backend.</param>
	    /// <param name="appInstanceDataCreator">AppInstance Data Creator.</param>
		[ImportingConstructor]
		public DeviceRepository(IGlobalResourceProvider globalResourceProvider, ISynchronizedAcpRequester synchronizedAcpRequester, IAppInstanceDataCreator appInstanceDataCreator)
		{
			this.globalResourceProvider = globalResourceProvider;
			this.synchronizedAcpRequester = synchronizedAcpRequester;
		    this.appInstanceDataCreator = appInstanceDataCreator;
			RegisterResource();
		}

		/// <summary>
		/// Create the specified resource.
		/// </summary>
		/// <returns>The create.</returns>
		/// <param name="resource">Resource.</param>
		public override Resource<DeviceData> Create(Resource<DeviceData> resource)
		{
			// Validation runs before any request, so a resource that fails it is not sent to the
			// backend.
			ValidateResource(resource);

			Response<Device> response = synchronizedAcpRequester.Request<Device>(CreateDeviceRequest(Method.POST, resource));

		    // The new device id is taken from the device reply. If that reply has no data, null is
		    // passed as the id and the app-instance request is still sent.
		    Response<AppInstance> appInstanceResponse = synchronizedAcpRequester.Request<AppInstance>(CreateAppInstanceRequest(resource, response.Payload?.Data?.Id));
			// The result carries the backend device id and attributes. Its InstanceData starts
			// empty from the DeviceData constructor, so it holds at most the one entry built from
			// the app-instance reply.
			return CreateResponseMessage(response.Payload?.Data, appInstanceResponse?.Payload?.Data);
		}

		private Resource<DeviceData> CreateResponseMessage(Resource<Device> deviceResponse, Resource<AppInstance> appInstanceResponse)
		{
		    Resource<DeviceData> resource = new Resource<DeviceData>
		    {
		        Attributes = new DeviceData(deviceResponse.Attributes),
		        Type = "devices",
		        Id = deviceResponse.Id
		    };

		    SetAppInstanceData(resource, appInstanceResponse);

		    return resource;
		}

		private Request<AppInstance> CreateAppInstanceRequest(Resource<DeviceData> resource, string deviceId)
		{
            Request<AppInstance> appInstanceRequest = Request.Create(Method.POST, "backend", "/v2/app-instances", CreateAppInstanceData(resource, deviceId));
            // The incoming Meta, which validation requires to be non-empty, travels on the
            // app-instance request rather than on the device request.
            appInstanceRequest.Payload.Meta = resource.Meta;
			return appInstanceRequest;
		}

        private Resource<AppInstance> CreateAppInstanceData(Resource<DeviceData> resource, string deviceId)
		{
            Resource<AppInstance> appInstance = new Resource<AppInstance>();
			appInstance.AddRelationship("device", new Relationship { Id = deviceId });
            // Only the first InstanceData entry's id becomes the app relationship. Validation
            // checks that this entry exists and has a non-empty id.
            appInstance.AddRelationship("app", new Relationship { Id = resource.Attributes.InstanceData.First().Id });
			
			return appInstance;
		}

		private Request<Device> CreateDeviceRequest(string httpMethod, Resource<DeviceData> resource)
		{
			return Request.Create(httpMethod, "backend", "/v2/devices", CreateDeviceFromDeviceData(resource));
		}

		private Resource<Device> CreateDeviceFromDeviceData(Resource<DeviceData> resource)
		{
			// Only type, os and hidden are sent. Name, alias, order, locked and instance data are
			// not part of the device body, and neither is an id.
			return new Resource<Device>
			{
				Type = "devices",
				Attributes = new Device
				{
					Type = resource.Attributes.Type,
					Os = resource.Attributes.Os,
					Hidden = resource.Attributes.Hidden
				}
			};
		}

		/// <summary>
		/// Order matters here: the non-empty check on InstanceData comes before the First() call
		/// that reads its id.
		/// </summary>
		private void ValidateResource(Resource<DeviceData> resource)
		{
			ArgumentValidator.Verify(resource.Attributes.Type,
				s => !string.IsNullOrEmpty(s),
				"Type", "The device type is missing.");

			ArgumentValidator.Verify(resource.Attributes.Os,
				s => !string.IsNullOrEmpty(s),
				"Os", "The os type is missing.");

			ArgumentValidator.Verify(resource.Attributes.InstanceData,
				instanceData => instanceData.Any(),
				"InstanceData", "There was no app instance data added.");

			ArgumentValidator.Verify(resource.Attributes.InstanceData.First(),
				instanceData => !string.IsNullOrEmpty(instanceData.Id),
				"InstanceData", "The id of the instance data is missing.");

			// Meta passes when its string form is non-empty.
			ArgumentValidator.Verify(resource.Meta,
				meta => !string.IsNullOrEmpty(meta.ToString()),
				"Meta", "No meta data was added to the message. Either email or sms data is needed.");
		}

		/// <summary>
		/// Reads all.
		/// </summary>
		/// <returns>The all.</returns>
		/// <param name="filter">Filter.</param>
		public override List<Resource<DeviceData>> ReadAll(string filter)
		{
			// The lock spans both backend calls made through SetAppInstanceDataToDevices, not only
			// the device fetch.
			lock (readLock)
			{
				CollectionResponse<Device> deviceResponse = synchronizedAcpRequester.RequestCollection<Device>(Request.Create(Method.GET, "backend", "/v2/devices"));
                return SetAppInstanceDataToDevices(deviceResponse);
			}
		}

		/// <summary>
		/// Update the specified id and data.
		/// </summary>
		/// <returns>The update.</returns>
		/// <param name="id">Identifier.</param>
		/// <param name="resource">Resource.</param>
		public override Resource<DeviceData> Update(string id, Resource<DeviceData> resource)
		{
			Request<Device> request = CreateDeviceRequest(Method.PUT, resource);
			// The id goes into the path, so id "d1" gives "/v2/devices/d1". The body itself
			// carries no id.
			request.Path += "/" + id;
            Response<Device> response = synchronizedAcpRequester.Request<Device>(request);

			// App instances are not fetched on update, so the returned InstanceData list is empty.
			return CreateDeviceDataFromDevice(response.Payload?.Data);
		}

		private List<Resource<DeviceData>> SetAppInstanceDataToDevices(CollectionResponse<Device> deviceResponse)
		{
            // A device is kept unless Hidden is true or State is "pending". A null Hidden counts
            // as visible.
            List<Resource<Device>> deviceResources = deviceResponse.Payload.Data.FindAll(d => !(d.Attributes.Hidden == true && d.Attributes.Hidden != null) && d.Attributes.State != "pending");
            List<Resource<DeviceData>> responseDevices = ConvertToMessageDeviceData(deviceResources);

            // All app instances are fetched once for the whole list, not once per device.
            CollectionResponse<AppInstance> appInstanceResponse = synchronizedAcpRequester.RequestCollection<AppInstance>(CreateAppInstanceRequest());
			// When the app-instance collection is null, the filtered devices are returned without
			// instance data.
			if (appInstanceResponse == null)
			{
				return responseDevices;
			}
            responseDevices.ForEach(resource =>
				{
				    UpdateAppInstanceInformation(resource, appInstanceResponse.Payload);
				});

		    return responseDevices;
		}

		private Request CreateAppInstanceRequest()
		{
			return Request.Create(Method.GET, "backend", "/v2/app-instances");
		}

        private void UpdateAppInstanceInformation(Resource<DeviceData> instanceResponse, CollectionResourceDocument<AppInstance> appInstances)
		{
            // An instance matches when its device relationship contains this device's id. An
            // instance linked to several devices is therefore attached to each of them.
            List<Resource<AppInstance>> appInstancesForDevice = GetAppInstancesForDevice(appInstances, instanceResponse.Id);
			if (!appInstancesForDevice.Any())
			{
				return;
			}

            foreach (Resource<AppInstance> ai in appInstancesForDevice)
		    {
                SetAppInstanceData(instanceResponse, ai);
		    }
		}

        void SetAppInstanceData(Resource<DeviceData> instanceResponse, Resource<AppInstance> appInstance)
        {
            AppInstanceData appInstanceData = appInstanceDataCreator.CreateResponseData(appInstance);
            // Null results from the creator are skipped, so InstanceData holds only entries the
            // creator produced.
            if (appInstanceData != null)
            {
                instanceResponse.Attributes.InstanceData.Add(appInstanceData);
            }
        }

	    private List<Resource<DeviceData>> ConvertToMessageDeviceData(IEnumerable<Resource<Device>> deviceResponse)
		{
            // Each device is mapped one to one, keeping the backend order and ids.
            return deviceResponse.Select(CreateDeviceDataFromDevice).ToList();
		}

		private Resource<DeviceData> CreateDeviceDataFromDevice(Resource<Device> data)
		{
			return new Resource<DeviceData>
			{
                Attributes = data.Attributes != null ? new DeviceData(data.Attributes) : null,
				Type = "devices",
				Id = data.Id
			};
		}

        private List<Resource<AppInstance>> GetAppInstancesForDevice(CollectionResourceDocument<AppInstance> appInstances, string deviceId)
		{
			return appInstances.Data.FindAll(ai =>
				{
					// If the relationships or their Data are null, the null-conditional chain
					// yields null and the instance is excluded.
					return ai.GetRelationships("device")?.Data?.Find(r => r.Id == deviceId) != null;
				});
		}

		private void RegisterResource()
		{
			ResourceLocation resourcePath = new ResourceLocation() { Host = "launcher", Path = DevicesResourcePath };
			globalResourceProvider.RegisterResourceRepository(this, resourcePath);
		}
	}
}
