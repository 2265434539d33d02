/*
 * Client-side proxy that forwards disk explorer calls for folder information and folder size to
 * the host service. Each method passes its argument object and its own reflected method to the
 * inherited SendRequest, typed to the response it expects.
 */
using System;
using Microsoft.Practices.Unity;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Client.Services.Services
{
    public class ClientDiskExplorerService : ClientBaseService, IDiskExplorerServiceClient
    {
        protected override Type HostServiceType
        {
            get { return typeof(IDiskExplorerServiceHost); }
        }

        public DiskExplorerFolderInfoResponse GetFolderInfo(DiskExplorerFolderInfoArgs args)
        {
            return SendRequest<DiskExplorerFolderInfoResponse>(args, System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Takes the same folder-info args as GetFolderInfo but expects a folder-size response.
        /// </summary>
        public DiskExplorerFolderSizeResponse GetStatus(DiskExplorerFolderInfoArgs args)
        {
            return SendRequest<DiskExplorerFolderSizeResponse>(args, System.Reflection.MethodBase.GetCurrentMethod());
        }
        public DefaultResponse RequestFolderSize(DiskExplorerFolderInfoArgs args)
        {
            return SendRequest<DefaultResponse>(args, System.Reflection.MethodBase.GetCurrentMethod());
        }
    }
}
