/*
 * Pairs Apply, which writes a registry footprint, with Remove, which erases it.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Common
{
    public interface IConnectClientFootprint
    {
        void Apply();
        void Remove();
    }
}
