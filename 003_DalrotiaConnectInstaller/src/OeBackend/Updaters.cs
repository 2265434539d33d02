/*
 * Pushes facts about this machine and the current user to the backend as JSON:API single-resource
 * documents. DeviceUpdater first asks the injected backend API which device the signed-in token
 * belongs to, then sends that id with the name, model and OS version from OsInfo. UserUpdater
 * needs no lookup because it addresses the user as "me", and it goes through the shared
 * BackendApi.Instance rather than an injected one.
 */
using System.Threading;
using System.Threading.Tasks;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.Connect.Installer.Extensions;
using Dalrotia.Connect.Installer.REST;
using Dalrotia.Connect.Installer.REST.Models;
using Dalrotia.Connect.Installer.REST.Paths.Backend.V2;

namespace Dalrotia.Connect.Installer.OeBackend
{
    /// <summary>Sends this Mac's name, model and OS version to the backend device of the signed-in token.</summary>
    public class DeviceUpdater : IDeviceUpdater
    {
        /// <summary>
        /// Supplies both the device id lookup and the device update, so the two calls in
        /// UpdateCurrentDeviceAsync go to the same backend.
        /// </summary>
        private readonly IBackendApi backendApi;

        public DeviceUpdater(IBackendApi backendApi)
        {
            this.backendApi = backendApi;
        }

        public async Task UpdateCurrentDeviceAsync()
        {
            // The id must be known before the document is built, because the update names the
            // resource by this id.
            var deviceId = await backendApi.GetCurrentDeviceIdAsync();
            // Only Name, Model and Others are filled; HardwareId, OS and Brand stay null in the
            // attributes.
            await backendApi.UpdateDeviceAsync(new SingleResourceDocument<Device>
            {
                Data = new Resource<Device>
                {
                    Id = deviceId,
                    Type = "devices",
                    Attributes = new Device
                    {
                        Name = OsInfo.ComputerName,
                        Model = OsInfo.MarketingModel,
                        Others = new DeviceOthers { OsVersion = OsInfo.OsVersion.ToString() }
                    }
                }
            });
        }
    }

    /// <summary>Sends the installer's language to the backend user of the signed-in token ("users/me").</summary>
    public class UserUpdater : IUserUpdater
    {
        public async Task UpdateCurrentUserAsync()
        {
            // The language comes from the UI culture of the calling thread, so running this on
            // another thread can send a different language.
            await BackendApi.Instance.UpdateAsync(new SingleResourceDocument<User>
            {
                Data = new Resource<User>
                {
                    Id = "me",
                    Type = "users",
                    Attributes = new User { Language = Thread.CurrentThread.CurrentUICulture.GetShortLanguageWithDash() }
                }
            }, Paths.Users);
        }
    }
}
