/*
 * Names installer exit codes; the one member is Success, with value 0.
 */
namespace Dalrotia.OE.ServiceHost
{
    public enum AntivirusInstallerExitCodes
    {
        Success = 0
    }
}
