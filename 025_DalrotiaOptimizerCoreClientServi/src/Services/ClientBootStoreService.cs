/*
 * Forwards boot store operations to the host through SendRequest with each method's arguments and
 * reflection info: listing, fetching and deleting items, and opening and closing an update. It
 * keeps no state between calls.
 */
using System;
using System.Reflection;
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.Core.Client.Services.Services
{
    public class ClientBootStoreService : ClientBaseService, IBootStoreServiceClient
    {
        /// <summary>
        /// Hands the registration name to the base class unchanged.
        /// </summary>
        public ClientBootStoreService(string hostServiceRegistrationName)
            :
            base(hostServiceRegistrationName)
        {
        }

        protected override Type HostServiceType
        {
            get { return typeof (IBootStoreServiceHost); }
        }

        public BootStoreGetItemsResponse GetItems(BootStoreGetClearItemsArgs args)
        {
            return SendRequest<BootStoreGetItemsResponse>(args, MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// GetItem and DeleteItem take the same argument type.
        /// </summary>
        public BootStoreItemResponse GetItem(BootStoreGetDeleteArgs args)
        {
            return SendRequest<BootStoreItemResponse>(args, MethodInfo.GetCurrentMethod());
        }

        public DefaultResponse DeleteItem(BootStoreGetDeleteArgs args)
        {
            return SendRequest<DefaultResponse>(args, MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// BeginUpdate and EndUpdate share one argument type, and this client does not track
        /// whether they are paired, so ordering is left to callers and the host.
        /// </summary>
        public DefaultResponse BeginUpdate(BootStoreBeginEndUpdateArgs args)
        {
            return SendRequest<DefaultResponse>(args, MethodInfo.GetCurrentMethod());
        }

        public DefaultResponse EndUpdate(BootStoreBeginEndUpdateArgs args)
        {
            return SendRequest<DefaultResponse>(args, MethodInfo.GetCurrentMethod());
        }
    }
}
