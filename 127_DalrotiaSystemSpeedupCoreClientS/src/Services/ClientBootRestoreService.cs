/*
 * Each method passes its arguments and its own MethodInfo to the inherited SendRequest and returns
 * the response typed as requested.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using System;

namespace Dalrotia.SystemSpeedup.Core.Client.Services.Services
{
    public class ClientBootRestoreService : ClientBaseService, IBootRestoreServiceClient, IBootRestoreServiceBase
    {
        /// <summary>
        /// Gives the base class the host interface type, IBootRestoreServiceHost, rather than this
        /// client's own type.
        /// </summary>
        protected override Type HostServiceType
        {
            get
            {
                return typeof(IBootRestoreServiceHost);
            }
        }

        public ClientBootRestoreService(string hostServiceRegistrationName) : base(hostServiceRegistrationName) { }

        public DefaultResponse Restore(BootRestoreSnapshotArgs args)
        {
            // GetCurrentMethod yields Restore itself, so renaming this method or changing its
            // signature changes what SendRequest receives.
            return SendRequest<DefaultResponse>(args, System.Reflection.MethodInfo.GetCurrentMethod());
        }

        public BootRestoreGetSnapshotsResponse GetSnapshots()
        {
            return SendRequest<BootRestoreGetSnapshotsResponse>(System.Reflection.MethodInfo.GetCurrentMethod());
        }
    }
}
