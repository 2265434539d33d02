/*
 * Exposes the backend device id as the launcher /device-information resource. Registration happens
 * in the constructor. Each read asks the device id provider synchronously and returns one resource
 * that carries the id both as its resource id and as an attribute. A provider failure becomes a
 * 500 read error instead of propagating as-is.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Net;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    [Export(typeof(IResourceRepository<DeviceInformationData>))]
    public class DeviceInformationRepository : BaseResourceRepository<DeviceInformationData>
    {
        private readonly IGlobalResourceProvider globalResourceProvider;
        private readonly IBackendDeviceIdProvider backendDeviceIdProvider;

        [ImportingConstructor]
        public DeviceInformationRepository(IGlobalResourceProvider globalResourceProvider, IBackendDeviceIdProvider backendDeviceIdProvider)
        {
            this.globalResourceProvider = globalResourceProvider;
            this.backendDeviceIdProvider = backendDeviceIdProvider;
            this.RegisterResourceRepository();
        }

        public override List<Resource<DeviceInformationData>> ReadAll(string filter)
        {
            // The filter is not used; every read returns exactly one resource, and the id is
            // fetched anew on each call rather than cached here.
            var deviceId = this.GetDeviceId();
            return new List<Resource<DeviceInformationData>>() { new Resource<DeviceInformationData>()
                                                                 {
                                                                     Id = deviceId,
                                                                     Type = "device-information",
                                                                     Attributes = new DeviceInformationData
                                                                     {
                                                                         DeviceId = deviceId
                                                                     }
                                                                 }
            };
        }

        private string GetDeviceId()
        {
            try
            {
                // Any exception from the provider is caught and turned into a
                // ResourceReadException with status 500, the title DeviceId not available and the
                // exception message as detail.
                return this.backendDeviceIdProvider.GetDeviceId();
            }
            catch (Exception e)
            {
                throw new ResourceReadException(HttpStatusCode.InternalServerError, new [] { new Error { Detail = e.Message, Title = "DeviceId not available." } });
            }
        }

        private void RegisterResourceRepository()
        {
            this.globalResourceProvider.RegisterResourceRepository<DeviceInformationData>(this, new ResourceLocation { Host = "launcher", Path = "/device-information" });
        }
    }
}
