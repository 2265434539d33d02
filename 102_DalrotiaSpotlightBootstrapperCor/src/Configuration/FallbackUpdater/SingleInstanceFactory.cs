/*
 * Returns a new SingleInstance on each call, so each install or uninstall run does its own mutex
 * check.
 */
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.FallbackUpdater
{
    [ExportEx(typeof(ISingleInstanceFactory))]
    internal class SingleInstanceFactory : ISingleInstanceFactory
    {
        public ISingleInstance Create()
        {
            return new SingleInstance();
        }
    }
}
