/*
 * Exposes the process-wide shared OE settings as key/value resources at path /oesettings on host
 * launcher and mirrors their changes to clients. Read, Create and Update map onto the
 * OeSharedSettingsAccessor singleton's DoesExist, Get and Set, and each resource id is the setting
 * key. Change and removal events from that singleton become POST and DELETE notifications sent
 * through the message broker. The constructor subscribes to those events and then registers the
 * repository.
 */
namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    using System;
    using System.ComponentModel.Composition;
    using System.Net;

    using Dalrotia.Acp;
    using Dalrotia.Acp.Messages;
    using Dalrotia.Acp.Messages.JsonApi;
    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.AcpMessageProvider;
    using Dalrotia.OE.WinCore.Interface;

    using EventArgs = System.EventArgs;

    [Export(typeof(IResourceRepository<OeSettingsData>))]
    public class OeSettingsRepository : BaseResourceRepository<OeSettingsData>
    {
        private const string OeSettingType = "oesettings";
        private readonly IGlobalResourceProvider globalResourceProvider;
        private readonly IAcpMessageBroker acpMessageBroker;

        [ImportingConstructor]
        public OeSettingsRepository(IGlobalResourceProvider globalResourceProvider, IAcpMessageBroker acpMessageBroker)
        {
            // The singleton holds these handlers, which keeps this repository referenced for as
            // long as the accessor lives.
            OeSharedSettingsAccessor.Instance.OeSharedSettingsChanged += this.OnOeSharedSettingsChanged;
            OeSharedSettingsAccessor.Instance.OeSharedSettingsRemoved += this.OnOeSharedSettingsRemoved;
            this.globalResourceProvider = globalResourceProvider;
            this.acpMessageBroker = acpMessageBroker;
            this.RegisterResourceRepository();
        }

        private void OnOeSharedSettingsRemoved(object sender, EventArgs<string> e)
        {
            this.acpMessageBroker.DispatchNotification(this.CreateDeleteNotification(e.Value));
        }

        private void OnOeSharedSettingsChanged(object sender, OeSharedSettingsChangedEventArgs args)
        {
            Notification notification = this.CreateNotification(args);
            this.acpMessageBroker.DispatchNotification(notification);
        }

        /// <summary>
        /// A removal is sent as DELETE to the item path with only an id and a type; the key Theme
        /// gives /oesettings/Theme.
        /// </summary>
        private Notification CreateDeleteNotification(string value)
        {
            var notification = Notification.Create(
                "DELETE",
                "/" + OeSettingType + "/" + value,
                "launcher",
                new SingleResourceDocument<OeSettingsData>
                    {
                        Data = new Resource<OeSettingsData>
                                   {
                                       Id = value,
                                       Type = OeSettingType
                                   }
                    });
            return notification;
        }

        /// <summary>
        /// Every change is sent as POST to the collection path, with the key as id and the new
        /// value in the attributes, whether or not the key existed before.
        /// </summary>
        private Notification CreateNotification(OeSharedSettingsChangedEventArgs args)
        {
            var notification = Notification.Create(
                "POST",
                "/" + OeSettingType,
                "launcher",
                new SingleResourceDocument<OeSettingsData>
                    {
                        Data = new Resource<OeSettingsData>
                                   {
                                       Id = args.Key,
                                       Type = OeSettingType,
                                       Attributes = new OeSettingsData { Value = args.Value }
                                   }
                    });
            return notification;
        }

        private void RegisterResourceRepository()
        {
            var resourceLocation = new ResourceLocation { Host = "launcher", Path = "/" + OeSettingType };
            this.globalResourceProvider.RegisterResourceRepository(this, resourceLocation);
        }

        public override Resource<OeSettingsData> Read(string id)
        {
            // An unknown key fails with NotFound before any value is read.
            this.CheckKeyNotExist(id);
            return this.GetResource(id);
        }

        public override Resource<OeSettingsData> Create(Resource<OeSettingsData> resource)
        {
            // An existing key fails with HttpStatusCode.Found, so Create never overwrites; the
            // response is read back from the store after Set.
            this.CheckKeyExist(resource.Id);
            OeSharedSettingsAccessor.Instance.Set(resource.Id, resource.Attributes.Value);
            return this.Read(resource.Id);
        }

        public override Resource<OeSettingsData> Update(string id, Resource<OeSettingsData> resource)
        {
            // Writes any key without an existence check, with one exception: while DefaultView
            // (any casing) is stored as spotlight (any casing), writes to it are skipped. For
            // example, if DefaultView holds Spotlight and a request sends grid, nothing is written
            // and the response still carries Spotlight. DoesExist is checked first, so Get is only
            // reached for a stored key.
            if (!(id.Equals("DefaultView", StringComparison.InvariantCultureIgnoreCase) && OeSharedSettingsAccessor.Instance.DoesExist(id) && OeSharedSettingsAccessor.Instance.Get(id).Equals("spotlight", StringComparison.InvariantCultureIgnoreCase)))
            {
                OeSharedSettingsAccessor.Instance.Set(id, resource.Attributes.Value);
            }
            return this.GetResource(id);
        }

        /// <summary>
        /// Builds the resource from the current stored value without checking that the key exists;
        /// callers check first where needed.
        /// </summary>
        private Resource<OeSettingsData> GetResource(string id)
        {
            return new Resource<OeSettingsData>
                {
                    Id = id,
                    Type = OeSettingType,
                    Attributes = new OeSettingsData { Value = OeSharedSettingsAccessor.Instance.Get(id) }
                };
        }

        private void CheckKeyNotExist(string id)
        {
            // Throws NotFound when the key is absent.
            if (!OeSharedSettingsAccessor.Instance.DoesExist(id))
            {
                throw new ResourceReadException(HttpStatusCode.NotFound, 
                    new Error { Title = "Key not found in OeSettings.", Detail = "The given key '" + id + "' was not found" });
            }
        }

        private void CheckKeyExist(string id)
        {
            // Throws when the key is already present, using status 302 Found.
            if (OeSharedSettingsAccessor.Instance.DoesExist(id))
            {
                throw new ResourceReadException(HttpStatusCode.Found,
                    new Error { Title = "Key already exist in OeSettings.", Detail = "The given key '" + id + "' can not be created." });
            }
        }
    }
}
