/*
 * Exit codes of the antivirus installer; zero, the only value defined, means success.
 */
namespace Dalrotia.OE.ServiceHost
{
    public enum AntivirusInstallerExitCodes
    {
        Success = 0
    }
}
