/*
 * Forwards boot restore calls to the host through the base class's SendRequest, passing any
 * arguments plus the method's own reflection info, and returns the typed response without keeping
 * state.
 */
using System;
using System.Reflection;
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.Core.Client.Services.Services
{
    public class ClientBootRestoreService : ClientBaseService, IBootRestoreServiceClient
    {
        /// <summary>
        /// Hands the registration name to the base class unchanged.
        /// </summary>
        public ClientBootRestoreService(string hostServiceRegistrationName)
            :
            base(hostServiceRegistrationName)
        {
        }

        protected override Type HostServiceType
        {
            get { return typeof (IBootRestoreServiceHost); }
        }

        public DefaultResponse Restore(BootRestoreSnapshotArgs args)
        {
            return SendRequest<DefaultResponse>(args, MethodInfo.GetCurrentMethod());
        }

        public BootRestoreGetSnapshotsResponse GetSnapshots()
        {
            return SendRequest<BootRestoreGetSnapshotsResponse>(MethodInfo.GetCurrentMethod());
        }
    }
}
