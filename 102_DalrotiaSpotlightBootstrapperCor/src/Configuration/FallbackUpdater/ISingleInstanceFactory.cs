/*
 * Creates ISingleInstance handles, and because the handle is IDisposable, the caller must dispose
 * each one.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.FallbackUpdater
{
    internal interface ISingleInstanceFactory
    {
        ISingleInstance Create();
    }
}
