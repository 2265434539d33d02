/*
 * Two install states; Pending is the default value zero, Installing follows.
 */
namespace Dalrotia.OE.ServiceHost
{
    public enum InstallStatus
    {
        Pending,

        Installing,
    }
}
