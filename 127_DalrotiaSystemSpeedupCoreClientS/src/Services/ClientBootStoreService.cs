/*
 * Holds thin client proxies. ClientBootStoreService forwards each boot-store call, with its
 * arguments, to the host registered under the name given to its constructor, and it returns the
 * host's reply unchanged. The three small classes below choose a cleaner host by registration
 * name, which they take from the matching CleanerName enum value as text.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Exception;
using System;
using System.Reflection;

namespace Dalrotia.SystemSpeedup.Core.Client.Services.Services
{
    public class ClientBootStoreService : ClientBaseService, IBootStoreServiceClient
    {
        // PROPERTIES:
        protected override Type HostServiceType => typeof(IBootStoreServiceHost);


        // CTOR:
        public ClientBootStoreService(string hostServiceRegistrationName) : base(hostServiceRegistrationName) { }


        // METHODS:
        public BootStoreGetItemsResponse GetItems(BootStoreGetClearItemsArgs args)
        {
            // Each method passes its own MethodBase from GetCurrentMethod, so renaming a method
            // changes what goes to SendRequest.
            return SendRequest<BootStoreGetItemsResponse>(args, MethodBase.GetCurrentMethod());
        }

        public BootStoreItemResponse GetItem(BootStoreGetDeleteArgs args)
        {
            return SendRequest<BootStoreItemResponse>(args, MethodBase.GetCurrentMethod());
        }

        public DefaultResponse DeleteItem(BootStoreGetDeleteArgs args)
        {
            return SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// BeginUpdate and EndUpdate share an argument type and are plain requests, and this class
        /// keeps no state between them.
        /// </summary>
        public DefaultResponse BeginUpdate(BootStoreBeginEndUpdateArgs args)
        {
            return SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
        }

        public DefaultResponse EndUpdate(BootStoreBeginEndUpdateArgs args)
        {
            return SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
        }
    }


    public class JunkItemsService : CleanerItemsServiceBase
    {
        /// <summary>
        /// Enum ToString yields the member name, for example "Junk", which becomes the host's
        /// registration name.
        /// </summary>
        protected override string HostServiceRegistrationName => CleanerName.Junk.ToString();
    }


    public class RegistryItemsService : CleanerItemsServiceBase
    {
        protected override string HostServiceRegistrationName => CleanerName.Registry.ToString();
    }


    public class PrivacyItemsService : CleanerItemsServiceBase
    {
        protected override string HostServiceRegistrationName => CleanerName.Privacy.ToString();
    }
}
