/*
 * The antivirus modes of the bootstrapper, numbered 0 to 2 in declared order.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    public enum AvMode
    {
        EndpointProtection,
        LegacyAv,
        Spotlight
    }
}
