/*
 * Thin forwarders to the disk explorer host: each method passes its DiskExplorerFolderInfoArgs and
 * the calling method to SendRequest and returns the typed reply unchanged.
 */
using Dalrotia.Optimizer.Core.Services.Interface;
using System.Reflection;
using System;

namespace Dalrotia.Optimizer.Core.Client.Services.Services
{
    public class ClientDiskExplorerService : ClientBaseService, IDiskExplorerServiceClient
    {
        protected override Type HostServiceType
        {
            get
            {
                return typeof(IDiskExplorerServiceHost);
            }
        }

        public DiskExplorerFolderInfoResponse GetFolderInfo(DiskExplorerFolderInfoArgs args)
        {
            return SendRequest<DiskExplorerFolderInfoResponse>(args, MethodBase.GetCurrentMethod());
        }

        public DiskExplorerFolderSizeResponse GetStatus(DiskExplorerFolderInfoArgs args)
        {
            return SendRequest<DiskExplorerFolderSizeResponse>(args, MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Nothing here links this call to GetStatus or polls for it; a caller wanting the size
        /// must call GetStatus with the same kind of args itself.
        /// </summary>
        public DefaultResponse RequestFolderSize(DiskExplorerFolderInfoArgs args)
        {
            return SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
        }
    }
}
