/*
 * Sends three kinds of app event through the injected IAcpService and turns each send result into
 * a DefaultResponse: Success when the send returns true, FatalError otherwise. Unity sets
 * AcpService by property injection, so instances must come from the container before any method is
 * called. Heartbeat attaches a version, while AppOpen and FeatureUsed send only a name.
 */
using Dalrotia.Acp;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Core.Services.Interface.Arguments;
using Microsoft.Practices.Unity;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class HostAarrrEventService : HostBaseService, IAarrrEventServiceHost
    {

        [Dependency]
        public IAcpService AcpService { get; set; }

        public DefaultResponse Heartbeat()
        {
            // The version comes from the file holding the executing assembly, which is the
            // assembly containing this class.
            var fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            var fileVersion = fileVersionInfo.FileVersion;

            var seneded = AcpService.SendAppEvent("Heartbeat", null, new Dictionary<string, object>() { { "version", fileVersion } });

            return new DefaultResponse
            {
                Response = seneded ? EResponse.Success : EResponse.FatalError
            };
        }

        public DefaultResponse AppOpen()
        {
            var seneded = AcpService.SendAppEvent("AppOpen", "Main", null);

            return new DefaultResponse
            {
                Response = seneded ? EResponse.Success : EResponse.FatalError
            };
        }

        public DefaultResponse FeatureUsed(FeatureUsedArgs args)
        {
            // args must be non-null, because FeatureName is read directly from it.
            var seneded = AcpService.SendAppEvent("FeatureUsed", args.FeatureName, null);

            return new DefaultResponse
            {
                Response = seneded ? EResponse.Success : EResponse.FatalError
            };
        }

    }
}
