/*
 * Wraps three native analytics calls and turns each boolean result into 0 for success or -1 for
 * failure. NewEvent and Heartbeat pass a fixed first argument of 1 to the native API.
 */
using Dalrotia.Optimizer.Common.Native;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class MixpanelBackend : IMixpanelBackend
    {
        public int FlushEvents()
        {
            var success = ApiMixpanel.MixpanelV1FlushEvents();
            if (!success)
            {
                return -1;
            }

            return 0;
        }

        public int NewEvent(string name, string properties)
        {
            var success = ApiMixpanel.MixpanelV1NewEvent(1, name, properties);
            if (!success)
            {
                return -1;
            }

            return 0;
        }

        public int Heartbeat()
        {
            var success = ApiMixpanel.MixpanelV1Heartbeat(1);
            if (!success)
            {
                return -1;
            }

            return 0;
        }
    }
}
