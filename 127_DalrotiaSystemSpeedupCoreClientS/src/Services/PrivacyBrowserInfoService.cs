/*
 * Client proxy for browser privacy info. GetBrowserInfo is a single pipe request, while
 * GetSelectedBrowsers keeps polling the host until its status stops being Working or a retry limit
 * is reached.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;
using System.Reflection;
using System.Threading;

namespace Dalrotia.SystemSpeedup.Core.Client.Services.Services
{
    public class PrivacyBrowserInfoService : ClientPipeServiceBase, IPrivacyBrowserInfoService
    {
        public override System.Type ServiceRegistrationType
        {
            get
            {
                return typeof(IPrivacyBrowserInfoService);
            }
        }

        public PrivacyBrowserGetResponse GetSelectedBrowsers()
        {
            var response = SendRequest(MethodBase.GetCurrentMethod()).CreateResponse<PrivacyBrowserGetResponse>();
            int retry = 0;
            // Polls every 250 ms; retry reaches 41 after the 41st repeat request, so the wait ends
            // after about 41 × 250 ms = 10.25 s of sleeping.
            while (response.Status == PrivacyBrowserGetInfoStatus.Working)
            {
                Thread.Sleep(250);
                response = SendRequest(MethodBase.GetCurrentMethod()).CreateResponse<PrivacyBrowserGetResponse>();
                ++retry;
                if (retry > 40)
                {
                    Log.Error(LogModule.PrivacyImport, "GetSelectedBrowsers: Wait timeout reached");
                    // On timeout the last response is returned as it is, so callers may still see
                    // status Working.
                    break;
                }
            }
            return response;
        }

        public PrivacyBrowserGetInfoResponse GetBrowserInfo(PrivacyBrowserGetInfoArgs args)
        {
            return SendRequest(args, MethodBase.GetCurrentMethod()).CreateResponse<PrivacyBrowserGetInfoResponse>();
        }
    }
}
