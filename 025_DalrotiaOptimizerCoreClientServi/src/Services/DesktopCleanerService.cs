/*
 * Forwards desktop cleaner extension settings to its host. LoadExtensions and SaveExtensions each
 * pass their args and the calling method to SendRequest and return the reply unchanged, with no
 * caching or checks on this side.
 */
using System;
using Dalrotia.Optimizer.Core.Services.Interface;
using System.Reflection;

namespace Dalrotia.Optimizer.Core.Client.Services.Services
{
    public class DesktopCleanerService : ClientBaseService, IDesktopCleanerServiceClient
    {
        protected override Type HostServiceType
        {
            get { return typeof(IDesktopCleanerServiceHost); }
        }

        public DesktopCleanerLoadExtensionsResponse LoadExtensions(DesktopCleanerLoadExtensionsArgs args)
        {
            return SendRequest<DesktopCleanerLoadExtensionsResponse>(args, MethodBase.GetCurrentMethod());
        }

        public DefaultResponse SaveExtensions(DesktopCleanerSaveExtensionsArgs args)
        {
            return SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
        }
    }
}
