// PrivacyPal's launcher pipe client (Core.CommonUtils.Launcher is missing from the first commit). The
// launcher client of GameBooster's CommonUtils (part 010) is the same class and serves here; AmeClient was declared
// nowhere: the launcher's app-status report (AME) is a host service, so this is a plain stand-in that logs.
global using Dalrotia.GameBooster.Core.CommonUtils.Launcher;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.PrivacyPal.Core.CommonUtils.Launcher
{
    public class AmeClient
    {
        public AmeClient(ISimpleNamedPipeClient pipe)
        {
        }

        public void SendAppStatus(string serial)
        {
            Log.Info(LogModule.PrivacyPalServiceMain, "AME status: " + (string.IsNullOrEmpty(serial) ? "no licence" : "licensed"));
        }
    }
}
