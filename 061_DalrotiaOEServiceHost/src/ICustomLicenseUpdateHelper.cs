/*
 * License-update steps that each return a DeploymentResult: payload check, verification against an
 * AppInfo and preparation, plus command-line creation.
 */
using Dalrotia.OE.ServiceHost.Deploy;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public interface ICustomLicenseUpdateHelper
    {
        DeploymentResult CheckMessagePayload();
        DeploymentResult Verify(AppInfo appInfo);
        DeploymentResult Prepare();
        string CreateCommandLine();
    }
}
