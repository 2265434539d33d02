/*
 * Client-side proxy for the desktop cleaner host that loads and saves extension settings. It
 * passes the args and the calling method's reflected MethodBase to the inherited SendRequest.
 */
using System;
using Microsoft.Practices.Unity;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Client.Services.Services
{
    public class DesktopCleanerService : ClientBaseService, IDesktopCleanerServiceClient
    {
        /// <summary>
        /// Names the host-side interface the base class targets.
        /// </summary>
        protected override Type HostServiceType
        {
            get { return typeof(IDesktopCleanerServiceHost); }
        }

        public DesktopCleanerLoadExtensionsResponse LoadExtensions(DesktopCleanerLoadExtensionsArgs args)
        {
            return SendRequest<DesktopCleanerLoadExtensionsResponse>(args, System.Reflection.MethodBase.GetCurrentMethod());
        }

        public DefaultResponse SaveExtensions(DesktopCleanerSaveExtensionsArgs args)
        {
            return SendRequest<DefaultResponse>(args, System.Reflection.MethodBase.GetCurrentMethod());
        }
    }
}
