/*
 * Wraps the native Mixpanel API and turns each call's boolean outcome into 0 for success or -1 for
 * failure.
 */
using Dalrotia.Optimizer.Common.Native;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Host.Services;
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.Core.Host.Services
{
    public class MixpanelBackend : IMixpanelBackend
    {
        /// <summary>
        /// Send (flush) current MP events
        /// </summary>
        /// <returns>result code</returns>
        public int FlushEvents()
        {
            if (!ApiMixpanel.MixpanelV1FlushEvents())
            {
                return -1;
            }

            return 0;
        }

        public int NewEvent(string name, string properties)
        {
            // The event is tagged with the Host cleaner id, passed as its integer value; name and
            // properties are forwarded as given.
            if (!ApiMixpanel.MixpanelV1NewEvent((int)CleanerName.Host, name, properties))
            {
                return -1;
            }

            return 0;
        }

        public int Heartbeat()
        {
            // Heartbeat uses the same Host id and the same 0/-1 mapping.
            if (!ApiMixpanel.MixpanelV1Heartbeat((int)CleanerName.Host))
            {
                return -1;
            }

            return 0;
        }
    }
}
