/*
 * A license update is either Pending (0) or Running (1).
 */
namespace Dalrotia.OE.ServiceHost
{
    public enum LicenseUpdateState
    {
        Pending,
        Running
    }
}
