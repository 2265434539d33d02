/*
 * Targets the Junk cleaner on the host; all requests, waits and events come from
 * CleanerItemsServiceBase.
 */
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.Core.Client.Services.Services
{
    public class JunkItemsService : CleanerItemsServiceBase
    {
        protected override string HostServiceRegistrationName
        {
            get { return CleanerName.Junk.ToString(); }
        }
    }
}
