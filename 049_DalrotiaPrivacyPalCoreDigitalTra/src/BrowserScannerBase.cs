/*
 * Succeeds only when the application call and then the session load both return true; && skips the
 * load if the first call fails.
 */
using Dalrotia.Optimizer.Common.Native;
using Dalrotia.PrivacyPal.Core.Contracts;

namespace Dalrotia.PrivacyPal.Core.DigitalTraces
{
    public class BrowserScannerBase : DigitalTracesCommandBase
    {
        protected override bool DoExecute(int sessionId)
        {
            return ApiCommon.CommonV1SetApplication(3) && ApiSession.SessionV1Load("PrivacyPal", sessionId);
        }
    }
}
