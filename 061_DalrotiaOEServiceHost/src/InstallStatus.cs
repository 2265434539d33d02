/*
 * Two states for an install: still pending, or installing now.
 */
namespace Dalrotia.OE.ServiceHost
{
    public enum InstallStatus
    {
        Pending,
        Installing
    }
}
