/*
 * Turns a service deploy message for a given user SID into a DeployCommand.
 */
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost.Deploy
{
    public interface IDeployCommandConverter
    {
        DeployCommand Convert(ServiceDeployMessage serviceDeployMessage, string userSid);
    }
}
