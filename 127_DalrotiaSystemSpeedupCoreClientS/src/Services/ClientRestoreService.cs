/*
 * Forwards snapshot listing and restore requests to the host registered under the constructor's
 * name, returning each reply as the host gives it, with no state or background work.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Exception;
using System;
using System.Reflection;

namespace Dalrotia.SystemSpeedup.Core.Client.Services.Services
{
    public class ClientRestoreService : ClientBaseService, IRestoreServiceClient
    {
        protected override Type HostServiceType => typeof(IRestoreServiceHost);
        
        public ClientRestoreService(string hostServiceRegistrationName) : base(hostServiceRegistrationName) { }

        /// <summary>
        /// Returns the host's immediate reply, and no polling or event follows.
        /// </summary>
        public DefaultResponse Restore(RestoreSnapshotArgs args)
        {
            return SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
        }

        public RestoreGetSnapshotsResponse GetSnapshots(RestoreGetSnapshotsArgs args)
        {
            return SendRequest<RestoreGetSnapshotsResponse>(args, MethodBase.GetCurrentMethod());
        }
    }
}
