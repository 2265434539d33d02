/*
 * Holds the service host's display name as a compile-time constant.
 */
namespace Dalrotia.OE.ServiceHost
{
    internal static class ServiceHostProductDefines
    {
        public const string ServiceHostName = "Dalrotia Service Host";
    }
}
