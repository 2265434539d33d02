/*
 * Forwards analytics event, flush and heartbeat calls to the ApiMixpanel native functions and
 * turns each boolean result into 0 for success or -1 for failure. NewEvent and Heartbeat pass a
 * fixed argument of 3.
 */
using Dalrotia.Optimizer.Common.Native;
using Dalrotia.PrivacyPal.Core.BackendInterfaces;

namespace Dalrotia.PrivacyPal.Core.Host.Backends
{
    public class MixpanelBackend : IMixpanelBackend
    {
        public int FlushEvents()
        {
            if (!ApiMixpanel.MixpanelV1FlushEvents())
                return -1;

            return 0;
        }

        public int NewEvent(string name, string properties)
        {
            if (!ApiMixpanel.MixpanelV1NewEvent(3, name, properties))
                return -1;

            return 0;
        }

        public int Heartbeat()
        {
            if (!ApiMixpanel.MixpanelV1Heartbeat(3))
                return -1;

            return 0;
        }
    }
}
